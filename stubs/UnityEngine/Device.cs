// Stand-in for Unity's device and platform information: SystemInfo (values of this machine, or plain fixed ones for the
// graphics device), QualitySettings (plain values), TouchScreenKeyboard (no keyboard here: Open gives one that is done
// at once) and Ping. A Ping really pings only loopback addresses (127.x.x.x, ::1, localhost) where the start and tests
// point the game; any other address fails without sending anything, since this machine has no other network.
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

	public static class SystemInfo
	{
		public const string unsupportedIdentifier = "n/a";
		static string s_deviceId;

		/// <summary>
		/// A new random value each run, made at first read, unlike Unity, which gives an identifier
		/// that stays the same for the device across runs.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return s_deviceId ?? (s_deviceId = Guid.NewGuid().ToString("N")); } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "Standalone"; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		/// <summary>
		/// Fixed at Linux whatever the host runs, unlike Unity, which reports the family of the
		/// real operating system.
		/// </summary>
		public static OperatingSystemFamily operatingSystemFamily { get { return OperatingSystemFamily.Linux; } }
		public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		/// <summary>
		/// Always 0, unlike Unity, which gives the processor's clock speed in MHz.
		/// </summary>
		public static int processorFrequency { get { return 0; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static int graphicsMemorySize { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
		public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
		public static int graphicsShaderLevel { get { return 50; } }
		public static bool graphicsMultiThreaded { get { return false; } }
		public static int maxTextureSize { get { return 16384; } }
		public static bool supportsVibration { get { return false; } }
		public static bool supportsAccelerometer { get { return false; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsLocationService { get { return false; } }
		/// <summary>
		/// Says yes to every format, as does the render texture check below, unlike Unity, which
		/// asks the graphics device.
		/// </summary>
		public static bool SupportsTextureFormat(TextureFormat format) { return true; }
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int asyncUploadTimeSlice { get; set; } = 2;
		public static int asyncUploadBufferSize { get; set; } = 16;
		public static bool asyncUploadPersistentBuffer { get; set; } = true;
		public static int antiAliasing { get; set; }
		public static int masterTextureLimit { get; set; }
		public static int pixelLightCount { get; set; } = 4;
		public static float lodBias { get; set; } = 1f;
		public static string[] names { get; } = { "Default" };
		static int s_level;
		public static int GetQualityLevel() { return s_level; }
		/// <summary>
		/// Only stores the index, ignoring applyExpensiveChanges and changing no other setting,
		/// unlike Unity, which switches the quality settings to the chosen level's values.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { s_level = index; }
	}

	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, NintendoNetworkAccount, Social, Search, DecimalPad, OneTimeCode }

	/// <summary>There is no on-screen keyboard here: an opened keyboard is done at once with its text unchanged.</summary>
	public class TouchScreenKeyboard
	{
		public enum Status { Visible, Done, Canceled, LostFocus }

		public static bool isSupported { get { return false; } }
		public static bool visible { get { return false; } }
		public static bool hideInput { get; set; }
		public static Rect area { get { return new Rect(0, 0, 0, 0); } }

		public string text { get; set; }
		public bool active { get; set; }
		public Status status { get; private set; } = Status.Done;
		public bool done { get { return status == Status.Done; } }
		public bool wasCanceled { get { return status == Status.Canceled; } }
		public int characterLimit { get; set; }
		public TouchScreenKeyboardType type { get; private set; }

		TouchScreenKeyboard(string text, TouchScreenKeyboardType type) { this.text = text; this.type = type; }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
		{
			return new TouchScreenKeyboard(text ?? "", keyboardType) { characterLimit = characterLimit };
		}
	}

	public sealed class Ping
	{
		volatile bool m_done;
		volatile int m_time = -1;

		public Ping(string address)
		{
			ip = address;
			if (!IsLoopback(address)) { m_done = true; return; }
			Task.Run(async () =>
			{
				try
				{
					var watch = Stopwatch.StartNew();
					using (var ping = new System.Net.NetworkInformation.Ping())
					{
						var reply = await ping.SendPingAsync(address == "localhost" ? "127.0.0.1" : address, 2000);
						// A reply took some time: the round trip in whole milliseconds, rounded up.
						if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) m_time = Math.Max(1, (int)Math.Ceiling(watch.Elapsed.TotalMilliseconds));
					}
				}
				catch (Exception) { m_time = -1; }
				m_done = true;
			});
		}

		static bool IsLoopback(string address)
		{
			if (address == "localhost") return true;
			return IPAddress.TryParse(address, out var ip) && IPAddress.IsLoopback(ip);
		}

		public string ip { get; }
		public bool isDone { get { return m_done; } }
		/// <summary>The round trip in milliseconds; -1 until done, or if it failed.</summary>
		public int time { get { return m_done ? m_time : -1; } }
		public void DestroyPing() { }
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}
