/*
 * Routes log calls through per-channel classes, each a subclass of DevelopmentBase<T> whose static
 * state comes from its DevelopmentChannelAttribute. For each channel, the settings array given to
 * SetEnabledChannels decides whether a message is dropped, written to the Unity console, or
 * captured only to file. SetCaptureCsvFile starts capture: console messages reach a shared
 * DevelopmentBufferedLog through Unity's threaded log callback, file-only messages are added to it
 * directly, and a background thread drains it into a CSV file. The writer parses the colored
 * console prefix back into channel and color, and falls back to stack-trace remappings.
 * SetEnabledChannels must run before SetCaptureCsvFile, which copies s_remappings.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using System;

using ThreadStart = System.Threading.ThreadStart;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using ArgumentNullException = System.ArgumentNullException;

using MineNix.Internal;

/// <summary>
/// The global channel: its empty name gives the console tag "global", and it takes its mode from
/// the settings entry named "".
/// </summary>
[DevelopmentChannel("", Color = "grey")]
public class Development : DevelopmentBase<Development>
{
}

/// <summary>
/// Holds state shared by every channel: the settings, remappings, option bits and the capture
/// buffer, clock and writer thread.
/// </summary>
[DebuggerNonUserCode, DebuggerStepThrough]
public class DevelopmentBase
{
	/// <summary>
	/// Receives already formatted trace text on the thread that logged it.
	/// </summary>
	public static event Action<string> OnTraceLogged;

	/// <summary>
	/// Notify a trace.
	/// </summary>
	protected static void NotifyTrace(string formatString, params object[] args)
	{
		if (OnTraceLogged != null)
		{
			OnTraceLogged(string.Format(formatString, args));
		}
	}

	protected static bool s_isApplicationPlaying = Application.isPlaying;
	protected static bool s_hideChannelDescriptors = false;
	/// <summary>
	/// Bit mask tested by DoIfEnabled and DoIfDisabled; it stays 0 unless DEVELOPMENT is defined,
	/// because calls to the setter are otherwise removed.
	/// </summary>
	protected static ulong s_developmentOptions = 0;
	/// <summary>
	/// Channels compare this reference to their cached one, so a new array must be passed for modes
	/// to be recomputed; editing the same array in place is not noticed.
	/// </summary>
	protected static DevelopmentChannelSetting[] s_settings;

	/// <summary>
	/// Pairs of stack-trace prefix and channel name, used by the writer for entries whose channel
	/// could not be read from the message.
	/// </summary>
	static List<KeyValuePair<string, string>> s_remappings;

	static Stopwatch s_time;
	static DevelopmentBufferedLog s_bufferedLog;
	static Thread s_logOutputThread;

	[Conditional("DEVELOPMENT")]
	public static void SetDevelopmentOptions(ulong options) { s_developmentOptions = options; }

	/// <summary>
	/// With the default raw = false the prefix is hidden from the object-message overloads; a null
	/// remapping becomes an empty list.
	/// </summary>
	public static void SetEnabledChannels(DevelopmentChannelSetting[] settings, List<KeyValuePair<string, string>> remapping, bool raw = false)
	{
		if (settings == null) throw new ArgumentNullException("settings");
		s_settings = settings;
		s_remappings = remapping ?? new List<KeyValuePair<string, string>>();
		s_hideChannelDescriptors = !raw;
	}

	[Conditional("DEVELOPMENT_LOG")]
	public static void SetCaptureCsvFile(string path, string separator = ",")
	{
		// Stop thread logging if already active
		if (s_logOutputThread != null)
		{
			// The callback is unhooked first; clearing the field tells the writer to stop, and
			// joining it waits until it has written what is buffered and closed the file.
			Application.logMessageReceivedThreaded -= DebugLogMessageCallback;
			Thread logOutputThread = s_logOutputThread;
			s_logOutputThread = null;
			logOutputThread.Join();
			// Dropping the buffer makes file-only messages stop queuing until a new capture
			// starts.
			s_bufferedLog = null;
		}

		if (string.IsNullOrEmpty(path))
		{
			// An empty path only stops the running capture.
			return;
		}

		// Make sure directory has been created
		string dir = Path.GetDirectoryName(Path.GetFullPath(path));
		if (!Directory.Exists(dir))
		{
			Directory.CreateDirectory(dir);
		}

		// A snapshot, so later SetEnabledChannels calls do not change the running writer's
		// mapping; ToList throws if no remappings were ever set.
		List<KeyValuePair<string, string>> remappings = s_remappings.ToList();

		// Start a thread that will read all data from DevelopmentBufferedLog and write it into a file on-disk
		// DevelopmentBufferedLog will accumulate messages until the thread flushes it, so we can avoid blocking the main thread
		// as waiting on IO.
		s_logOutputThread = new Thread(() =>
		{
			try
			{
				using (StreamWriter stream = File.CreateText(path))
				{
					stream.AutoFlush = true;
					// The header lists seven names, but the stack trace is written one frame per
					// column after the message.
					stream.WriteLine("Time{0}Thread{0}Channel{0}Color{0}Severity{0}Message{0}StackTrace", separator);

					List<DevelopmentBufferedLog.Entry> entries = new List<DevelopmentBufferedLog.Entry>();

					// Polls for new entries while this is the capture's thread; once stopped, it
					// writes what is left and ends at the first empty wait.
					while (s_bufferedLog.Flush(entries, 100) || s_logOutputThread == Thread.CurrentThread)
					{
						for (int i = 0; i < entries.Count; i++)
						{
							var entry = entries[i];
							if (entry.channel == null)
							{
								// Only entries from the Unity callback arrive without a channel,
								// so their prefix is parsed here.
								GetChannelFromUnityMessage(entry.message, out entry.channel, out entry.message, out entry.color);
							}
							if (entry.channel == null && !string.IsNullOrEmpty(entry.stackTrace))
							{
								// There is no break, so the last matching pair wins: with
								// ("Game.AI", "ai") then ("Game.AI.Path", "path"), a trace
								// starting "Game.AI.PathFinder" ends as "path".
								for (int j = 0; j < remappings.Count; j++)
								{
									if (entry.stackTrace.StartsWith(remappings[j].Key))
									{
										entry.channel = remappings[j].Value;
									}
								}
							}

							// Format the stack trace to remove all noise
							int start;
							string[] stack = SanitizeStackTrace(entry.stackTrace, out start);

							// A null or empty channel is written as "none", as for file-only
							// messages of the global channel, whose console messages parse as
							// "global".
							stream.WriteLine("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}",
								separator, new TimeSpan(entry.ticks), entry.threadId,
								string.IsNullOrEmpty(entry.channel) ? "none" : entry.channel, entry.color, entry.severity,
								EscapeCSV(entry.message), string.Join(separator, stack, start, stack.Length - start)
							);
						}
						// The list is reused for every flush.
						entries.Clear();
					}
				}
			}
			catch (ThreadAbortException) { }
			catch (Exception ex)
			{
				// Any other failure, such as the file not opening, ends capture and is reported to
				// the Unity log.
				Debug.LogException(ex);
			}
			finally
			{
				// Once the writer is gone, clearing the buffer stops the callback and
				// AddNonLoggedMessage from queuing.
				s_bufferedLog = null;
			}
		});
		// Both are set before Start so the thread's first Flush finds the buffer; entry ticks
		// count from this moment.
		s_time = Stopwatch.StartNew();
		s_bufferedLog = new DevelopmentBufferedLog(10);
		// A background thread, so the endless writer does not keep the process alive on quit.
		s_logOutputThread.IsBackground = true;
		s_logOutputThread.Start();
		// Hooked last, once the buffer exists.
		Application.logMessageReceivedThreaded += DebugLogMessageCallback;
	}

	[Conditional("DEVELOPMENT")]
	public static void Do(Action action)
	{
		action();
	}

	[Conditional("DEVELOPMENT")]
	public static void DoIfEnabled(ulong option, Action action)
	{
		// Every bit of option must be set: with options 0b0110, option 0b0010 runs and 0b0011 does
		// not; option 0 always runs.
		if ((s_developmentOptions & option) == option)
		{
			action();
		}
	}

	[Conditional("DEVELOPMENT")]
	public static void DoIfDisabled(ulong option, Action action)
	{
		// Runs when any bit of option is missing, so option 0 never runs.
		if ((s_developmentOptions & option) != option)
		{
			action();
		}
	}

	/// <summary>
	/// Queues a message for the CSV without touching the console, and does nothing while no capture
	/// runs. The object-message overloads pass a null format with the message as the only
	/// parameter.
	/// </summary>
	protected static void AddNonLoggedMessage(string channel, string color, LogType type, Object context, string format, params object[] messageParams)
	{
		var logger = s_bufferedLog;
		if (logger == null) return;

		string msg = string.Empty;

		if (string.IsNullOrEmpty(format))
		{
			// A null object message is recorded as the text "null".
			msg = "null";
			if (messageParams.Length > 0 && messageParams[0] != null)
			{
				msg = messageParams[0].ToString();
			}
		}
		else
		{
			msg = string.Format(format, messageParams);
		}

		// The stack trace taken here includes the logging frames, which SanitizeStackTrace later
		// skips.
		logger.Add(type, s_time.ElapsedTicks, msg, StackTraceUtility.ExtractStackTrace(), channel, -1, Thread.CurrentThread.ManagedThreadId, color);
	}

	static void DebugLogMessageCallback(string condition, string stackTrace, LogType type)
	{
		// Read once into a local, so a concurrent stop cannot null it between the check and the
		// Add.
		var logger = s_bufferedLog;
		if (logger != null) logger.Add(type, s_time.ElapsedTicks, condition, stackTrace, null, 0, Thread.CurrentThread.ManagedThreadId, null);
	}

	/// <summary>
	/// Parses "&lt;b&gt;[&lt;color=grey&gt;global&lt;/color&gt;]&lt;/b&gt; hi" into color "grey",
	/// channel "global" and message "hi"; text without that prefix keeps a null channel and its
	/// full text.
	/// </summary>
	static void GetChannelFromUnityMessage(string msg, out string channel, out string message, out string color)
	{
		channel = null;
		message = msg;
		color = "";

		// Try to get the channel from message (by comparing string)
		if (msg.StartsWith("<b>[<color="))
		{
			int colorStart = msg.IndexOf('>', "<b>[<color=".Length);
			if (colorStart > 0)
			{
				color = msg.Substring("<b>[<color=".Length, colorStart - "<b>[<color=".Length);
				colorStart++; // Skip '>'
				int contentStart = msg.IndexOf('<', colorStart);
				if (contentStart > 0)
				{
					channel = msg.Substring(colorStart, contentStart - colorStart);
					int messageStart = msg.IndexOf("</color>]</b> ", contentStart);
					// The message is trimmed only when the closing tags follow the name directly;
					// otherwise channel and color are kept but the full text stays as the message.
					if (messageStart == contentStart)
					{
						message = msg.Substring(messageStart + "</color>]</b> ".Length);
					}
				}
			}
		}
		else
		{
			channel = null;
		}
	}

	/// <summary>
	/// Skips leading frames from the logging code and escapes the rest; start is the first kept
	/// frame, and if every frame is skipped, start equals the length and no frames are written.
	/// </summary>
	protected static string[] SanitizeStackTrace(string stackTrace, out int start)
	{
		string[] stack = stackTrace.Split(new[] {'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);

		int i = 0;
		while (i < stack.Length)
		{
			if (!stack[i].StartsWith("DevelopmentBase") && !stack[i].StartsWith("DevelopmentExtensions") && !stack[i].StartsWith("UnityEngine.Debug")) break;
			i++;
		}

		for (int j = i; j < stack.Length; j++)
		{
			stack[j] = EscapeCSV(stack[j]);
		}

		start = i;
		return stack;
	}

	/// <summary>
	/// For example, a"b,c followed by a newline and d becomes "a""b,c ;d" in quotes; text without
	/// commas, quotes or line breaks is returned unchanged.
	/// </summary>
	static string EscapeCSV(string str)
	{
		if (str.Contains(",") || str.Contains("\"") || str.Contains("\r") || str.Contains("\n"))
		{
			str = str.Replace("\"", "\"\"");
			str = str.Replace("\r", "").Replace("\n", " ;");

			return string.Format("\"{0}\"", str);
		}
		else
		{
			return str;
		}
	}
}

/// <summary>
/// Each closed generic type has its own static fields, so each T is a separate channel with its own
/// name, prefix and cached mode.
/// </summary>
[DebuggerNonUserCode, DebuggerStepThrough]
public abstract class DevelopmentBase<T> : DevelopmentBase
{
	static string ChannelName;
	static string ChannelPrefix;
	static string ChannelColor;
	static string s_formatWithPrefix = "{0}";
	static string FormatWithPrefix
	{
		// Hidden descriptors give a bare "{0}", so the parser finds no channel and the writer
		// relies on remappings.
		get { return s_hideChannelDescriptors ? "{0}" : s_formatWithPrefix; }
		set { s_formatWithPrefix = value; }
	}

	static DevelopmentChannelSetting[] s_prevEnabledChannels = null;
	static DevelopmentChannelModes s_mode = DevelopmentChannelModes.Disabled;

	/// <summary>
	/// Throws when T lacks DevelopmentChannelAttribute (inherited ones count), so the first use of
	/// such a type fails with a TypeInitializationException.
	/// </summary>
	static DevelopmentBase()
	{
		ChannelName = string.Empty;
		ChannelPrefix = string.Empty;
		ChannelColor = string.Empty;

		var attribute = typeof(T).GetCustomAttributes(typeof(DevelopmentChannelAttribute), true).FirstOrDefault() as DevelopmentChannelAttribute;
		if (attribute != null)
		{
			SetPrefixAndName(attribute.Name, attribute.Color);
		}
		else
		{
			throw new InvalidOperationException("Need to provide DebugLogPrefixAttribute");
		}
	}

	static void SetPrefixAndName(string name, string color)
	{
		ChannelName = name;
		// For example, name "AI" with no color gives the prefix "<b>[<color=gray>AI</color>]</b>
		// ".
		ChannelColor = string.IsNullOrEmpty(color) ? "gray" : color;
		var tagName = name;
		if (string.IsNullOrEmpty(name)) tagName = "global";
		var colorName = "<color=" + ChannelColor + ">" + tagName + "</color>";
		ChannelPrefix = "<b>[" + colorName + "]</b> ";
		FormatWithPrefix = ChannelPrefix + "{0}";
	}

	/// <summary>
	/// Unlike FormatWithPrefix, this prepends the prefix whatever raw was set to.
	/// </summary>
	static string AddPrefixToFormat(string format) { return (ChannelPrefix.Length > 0) ? (ChannelPrefix + format) : format; }

	/// <summary>
	/// Returns true only when the caller should write to the console; File mode queues the message
	/// directly and returns false, and every other mode drops it.
	/// </summary>
	static bool HandleLog(LogType severity, Object context, string format, params object[] messageParams)
	{
		DevelopmentChannelModes mode = Mode;

		// If console function is active, return true (signifying to use standard conditional)
		if (mode == DevelopmentChannelModes.ConsoleAndFile || mode == DevelopmentChannelModes.TraceConsoleAndFile)
		{
			return true;
		}
		// If file only, we can capture it in the background.
		else if (mode == DevelopmentChannelModes.File)
		{
			AddNonLoggedMessage(ChannelName, ChannelColor, severity, context, format, messageParams);
		}

		return false;
	}

	public static bool IsLogEnabled
	{
		get
		{
			return Mode != DevelopmentChannelModes.Disabled;
		}
	}

	static DevelopmentChannelModes Mode
	{
		get
		{
			// Check if settings have been updated
			DevelopmentChannelSetting[] settings = DevelopmentBase.s_settings;
			// A reference comparison: before any SetEnabledChannels both are null, the loop is
			// skipped and the mode stays Disabled. The first setting whose name matches wins.
			if (s_prevEnabledChannels != settings)
			{
				var mode = DevelopmentChannelModes.Disabled;
				s_prevEnabledChannels = settings;
				for (int i = 0; i < settings.Length; i++)
				{
					if (settings[i].name == ChannelName)
					{
						mode = settings[i].mode;
						break;
					}
				}
				s_mode = mode;
				return mode;
			}

			return s_mode;
		}
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void Log(object message)
	{
		// Calls to the DEVELOPMENT_LOG overloads are removed from builds without that symbol.
		if (!HandleLog(LogType.Log, null, null, message))
		{
			return;
		}

		Debug.LogFormat(FormatWithPrefix, message);
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void Log(object message, Object context)
	{
		if (!HandleLog(LogType.Log, context, null, message))
		{
			return;
		}

		Debug.LogFormat(context, FormatWithPrefix, message);
	}

	/// <summary>
	/// LogTrace, LogError and LogException have no Conditional attribute, so calls to them stay in
	/// every build.
	/// </summary>
	[DebuggerHidden]
	public static void LogTrace(object message)
	{
		// If channel has tracing enabled, notify the trace as well.
		if ((Mode & DevelopmentChannelModes.Trace) > 0)
		{
			NotifyTrace("{0}", message);
		}

		if (!HandleLog(LogType.Log, null, null, message))
		{
			return;
		}

		Debug.LogFormat(FormatWithPrefix, message);
	}

	[DebuggerHidden]
	public static void LogTrace(object message, Object context)
	{
		// If channel has tracing enabled, notify the trace as well.
		if ((Mode & DevelopmentChannelModes.Trace) > 0)
		{
			NotifyTrace("{0}", message);
		}

		if (!HandleLog(LogType.Log, context, null, message))
		{
			return;
		}

		Debug.LogFormat(context, FormatWithPrefix, message);
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void LogWarning(object message)
	{
		if (!HandleLog(LogType.Warning, null, null, message))
		{
			return;
		}

		Debug.LogWarningFormat(FormatWithPrefix, message);
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void LogWarning(object message, Object context)
	{
		if (!HandleLog(LogType.Warning, context, null, message))
		{
			return;
		}

		Debug.LogWarningFormat(context, FormatWithPrefix, message);
	}

	[DebuggerHidden]
	public static void LogError(object message)
	{
		if (!HandleLog(LogType.Error, null, null, message))
		{
			return;
		}

		Debug.LogErrorFormat(FormatWithPrefix, message);
	}

	[DebuggerHidden]
	public static void LogError(object message, Object context)
	{
		if (!HandleLog(LogType.Error, context, null, message))
		{
			return;
		}

		Debug.LogErrorFormat(context, FormatWithPrefix, message);
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void LogFormat(string format, params object[] args)
	{
		if (!HandleLog(LogType.Log, null, format, args))
		{
			return;
		}

		Debug.LogFormat(AddPrefixToFormat(format), args);
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void LogFormatIf(bool condition, string format, params object[] args)
	{
		// The condition is checked before the channel mode is looked up.
		if (!condition) return;
		if (!HandleLog(LogType.Log, null, format, args))
		{
			return;
		}

		Debug.LogFormat(AddPrefixToFormat(format), args);
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void LogFormatIf(bool condition, Object context, string format, params object[] args)
	{
		if (!condition) return;
		if (!HandleLog(LogType.Log, context, format, args))
		{
			return;
		}

		Debug.LogFormat(context, AddPrefixToFormat(format), args);
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void LogFormat(Object context, string format, params object[] args)
	{
		if (!HandleLog(LogType.Log, context, format, args))
		{
			return;
		}

		Debug.LogFormat(context, AddPrefixToFormat(format), args);
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void LogWarningFormat(string format, params object[] args)
	{
		if (!HandleLog(LogType.Warning, null, format, args))
		{
			return;
		}

		Debug.LogWarningFormat(AddPrefixToFormat(format), args);
	}

	[Conditional("DEVELOPMENT_LOG")]
	[DebuggerHidden]
	public static void LogWarningFormat(Object context, string format, params object[] args)
	{
		if (!HandleLog(LogType.Warning, context, format, args))
		{
			return;
		}

		Debug.LogWarningFormat(context, AddPrefixToFormat(format), args);
	}

	[DebuggerHidden]
	public static void LogTraceFormat(string format, params object[] args)
	{
		// If channel has tracing enabled, notify the trace as well.
		if ((Mode & DevelopmentChannelModes.Trace) > 0)
		{
			NotifyTrace(format, args);
		}

		if (!HandleLog(LogType.Log, null, format, args))
		{
			return;
		}

		Debug.LogFormat(AddPrefixToFormat(format), args);
	}

	[DebuggerHidden]
	public static void LogTraceFormat(Object context, string format, params object[] args)
	{
		// If channel has tracing enabled, notify the trace as well.
		if ((Mode & DevelopmentChannelModes.Trace) > 0)
		{
			NotifyTrace(format, args);
		}

		if (!HandleLog(LogType.Log, context, format, args))
		{
			return;
		}
		Debug.LogFormat(context, AddPrefixToFormat(format), args);
	}

	[DebuggerHidden]
	public static void LogErrorFormat(string format, params object[] args)
	{
		if (!HandleLog(LogType.Error, null, format, args))
		{
			return;
		}

		Debug.LogErrorFormat(AddPrefixToFormat(format), args);
	}

	[DebuggerHidden]
	public static void LogErrorFormat(Object context, string format, params object[] args)
	{
		if (!HandleLog(LogType.Error, context, format, args))
		{
			return;
		}

		Debug.LogErrorFormat(context, AddPrefixToFormat(format), args);
	}

	/// <summary>
	/// Bypasses the channel mode and prefix entirely.
	/// </summary>
	[DebuggerHidden]
	public static void LogException(System.Exception exception)
	{
		Debug.LogException(exception);
	}

	[DebuggerHidden]
	public static void LogException(System.Exception exception, Object context)
	{
		Debug.LogException(exception, context);
	}
}

/// <summary>
/// Name is matched exactly against DevelopmentChannelSetting.name; an empty Color becomes gray.
/// </summary>
public class DevelopmentChannelAttribute : Attribute
{
	public DevelopmentChannelAttribute(string name)
	{
		Name = name;
	}

	public string Name { get; private set; }
	public string Color { get; set; }
}

/// <summary>
/// One entry of the array given to SetEnabledChannels, giving the mode for the channel with this
/// exact name.
/// </summary>
[Serializable]
public class DevelopmentChannelSetting
{
	public string name;
	public DevelopmentChannelModes mode;

	public override string ToString() { return "(" + name + ", " + mode + ")"; }
}
