/*
 * Tests cover the local save: the save file is gzip-compressed JSON with a separate hash file, and
 * a soft restart loads values back into new objects. A save whose content was rewritten without
 * its hash is not used, and the earlier value comes back. A save requested while auto-save is
 * suspended is not written until the restart.
 */
using System.IO;
using System.IO.Compression;
using AM;
using AM.MetaSystem;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MetaSaveTests : MetaTestBase
	{
		[Fact]
		public void Save_IsGzipJsonWithItsHash_AndARestartLoadsItBack()
		{
			var meta = StartMeta();
			var ruby = Find<Gem>("ruby");
			ruby.Count = 11;
			ruby.Locked = false;
			meta.RequestSave();
			// One frame lets the requested save be written.
			EngineLoop.RunFrames(1);

			var save = ReadSave(MetaLocalSaveWriter.SaveFileCurrentPath);
			// The JSON keeps each object under "data" by its ID, and each field by its own name.
			Assert.Equal(11, (int)save["data"]["ruby"]["m_count"]);
			using (var file = File.OpenRead(MetaLocalSaveWriter.SaveFileCurrentPath))
				Assert.Equal(MetaLocalSaveWriter.CalculateHash(file), File.ReadAllText(MetaLocalSaveWriter.SaveFileCurrentHashPath));

			Restart();
			var loaded = Find<Gem>("ruby");
			// The restart makes a new object, so the values come from the save and not from
			// memory.
			Assert.NotSame(ruby, loaded);
			Assert.Equal(11, loaded.Count);
			Assert.False(loaded.Locked);
			Assert.True(Find<Vault>("vault").Open);
		}

		[Fact]
		public void TamperedSave_IsRejected_AndTheBackupLoaded()
		{
			var meta = StartMeta();
			Find<Gem>("ruby").Count = 11;
			Assert.True(meta.ForceSave());

			var save = ReadSave(MetaLocalSaveWriter.SaveFileCurrentPath);
			save["data"]["ruby"]["m_count"] = 999;
			using (var file = File.Create(MetaLocalSaveWriter.SaveFileCurrentPath))
			using (var writer = new StreamWriter(new GZipStream(file, CompressionMode.Compress)))
				writer.Write(save.ToString());

			Restart();
			// The rejected save is not loaded; the count is still the 11 saved before.
			Assert.Equal(11, Find<Gem>("ruby").Count);
		}

		[Fact]
		public void RequestedSave_WaitsWhileAutoSaveIsSuspended_AndIsWrittenBeforeARestart()
		{
			var meta = StartMeta();
			meta.SuspendAutoSave = true;
			Find<Gem>("opal").Count = 3;
			meta.RequestSave();
			EngineLoop.RunFrames(3);
			// After three frames with auto-save suspended, the save file still does not exist.
			Assert.False(File.Exists(MetaLocalSaveWriter.SaveFileCurrentPath));

			Restart();
			// The restart writes the pending save and then loads it.
			Assert.Equal(3, Find<Gem>("opal").Count);
		}

		static JObject ReadSave(string path)
		{
			// The save is decompressed before parsing, since the file is gzip.
			using (var reader = new StreamReader(new GZipStream(File.OpenRead(path), CompressionMode.Decompress)))
				return JObject.Parse(reader.ReadToEnd());
		}

		static void Restart()
		{
			App.Restart("test", RestartMode.Soft);
			// This restart waits only for the restart to end and MetaManager to initialize.
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.None && MetaManager.Initialized));
		}
	}
}
