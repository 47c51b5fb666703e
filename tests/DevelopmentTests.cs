/*
 * Tests development log channels. Three channel classes are declared by attribute name with an
 * optional color and enabled through SetEnabledChannels in console-and-file or file-only mode. A
 * CSV capture is opened, switched or stopped with SetCaptureCsvFile, and channels not enabled log
 * nowhere.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Red colors the console prefix and fills the CSV Color column. Quiet has no color and shows
	/// as grey or gray.
	/// </summary>
	[DevelopmentChannel("Loud", Color = "red")] public class LoudChannel : DevelopmentBase<LoudChannel> { }
	[DevelopmentChannel("Quiet")] public class QuietChannel : DevelopmentBase<QuietChannel> { }
	[DevelopmentChannel("Off")] public class OffChannel : DevelopmentBase<OffChannel> { }

	public class DevelopmentTests : EngineTest
	{
		[Fact]
		public void ChannelsLogToTheConsoleOrOnlyToTheCsvCapture()
		{
			var console = new List<string>();
			Application.LogCallback listen = (text, stack, type) => { lock (console) console.Add(text); };
			Application.logMessageReceived += listen;
			var csv = Path.Combine(DataPath, "logs", "capture.csv");
			try
			{
				DevelopmentBase.SetEnabledChannels(new[]
				{
					new DevelopmentChannelSetting { name = "Loud", mode = DevelopmentChannelModes.ConsoleAndFile },
					new DevelopmentChannelSetting { name = "Quiet", mode = DevelopmentChannelModes.File },
				}, null, true);
				DevelopmentBase.SetCaptureCsvFile(csv);
				LoudChannel.Log("first");
				QuietChannel.Log("hidden");
				OffChannel.Log("nowhere");
				// The pause separates the two Loud lines in time before the second one is logged.
				System.Threading.Thread.Sleep(300);
				LoudChannel.LogWarning("second");

				Assert.Contains("<b>[<color=red>Loud</color>]</b> first", console);
				Assert.DoesNotContain(console, l => l.Contains("hidden") || l.Contains("nowhere"));
				string text = "";
				// Polls the CSV up to 50 times, 50 ms apart, until the last line appears.
				for (int i = 0; i < 50 && !text.Contains("second"); i++) { System.Threading.Thread.Sleep(50); text = ReadShared(csv); }
				Assert.StartsWith("Time,Thread,Channel,Color,Severity,Message,StackTrace", text);
				Assert.Contains(",Loud,red,Log,first,", text);
				// gray is replaced so either spelling passes.
				Assert.Contains(",Quiet,grey,Log,hidden", text.Replace("gray", "grey"));
				Assert.Contains(",Loud,red,Warning,second,", text);
				Assert.DoesNotContain("nowhere", text);
			}
			finally
			{
				Application.logMessageReceived -= listen;
				DevelopmentBase.SetEnabledChannels(new DevelopmentChannelSetting[0], null);
			}
		}

		[Fact]
		public void CsvCaptureStopsWithEveryLineLoggedAndMovesToAnotherFile()
		{
			var first = Path.Combine(DataPath, "logs", "first.csv");
			var second = Path.Combine(DataPath, "logs", "second.csv");
			try
			{
				DevelopmentBase.SetEnabledChannels(new[]
				{
					new DevelopmentChannelSetting { name = "Loud", mode = DevelopmentChannelModes.ConsoleAndFile },
					new DevelopmentChannelSetting { name = "Quiet", mode = DevelopmentChannelModes.File },
				}, null, true);
				DevelopmentBase.SetCaptureCsvFile(first);
				LoudChannel.Log("one");
				QuietChannel.Log("two");
				DevelopmentBase.SetCaptureCsvFile(second);
				LoudChannel.Log("three");
				// An empty path stops capture, so "four" lands in neither file.
				DevelopmentBase.SetCaptureCsvFile("");
				LoudChannel.Log("four");

				// Read at once with no polling: switching or stopping the capture is expected to
				// have written out every earlier line.
				string before = ReadShared(first), after = ReadShared(second);
				Assert.Contains(",Loud,red,Log,one,", before);
				Assert.Contains(",Log,two", before);
				Assert.DoesNotContain("three", before);
				Assert.Contains(",Loud,red,Log,three,", after);
				Assert.DoesNotContain("four", after);
			}
			finally
			{
				DevelopmentBase.SetEnabledChannels(new DevelopmentChannelSetting[0], null);
				// Null clears the capture file after the test.
				DevelopmentBase.SetCaptureCsvFile(null);
			}
		}

		static string ReadShared(string path)
		{
			if (!File.Exists(path)) return "";
			// FileShare.ReadWrite allows reading while the logger still holds the file open for
			// writing.
			using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) return new StreamReader(s).ReadToEnd();
		}
	}
}
