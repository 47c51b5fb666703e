/*
 * Writes an old game's meta save to disk, either as the binary file the legacy reader looks for or
 * as legacy entries in the game's own gzip save, then starts the meta and checks what the readers
 * made of it. WriteSparkSave lays out the binary file, and Launch resets the engine so the Sync
 * scene is rebuilt and reads whatever files are there. The tests cover converted values and names,
 * a damaged file, and legacy tool counts queued for conversion.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using AM.Android;
using AM.MetaSystem;
using MetaModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
	/// <summary>Saves the old game left on a device, read when the meta starts.</summary>
	public class BackendLegacySaveTests : BackendTestBase
	{
		/// <summary>The old game's meta save: "mdjn", version 1, the compressed flag, the JSON's length, a digest, the LZ4 block, "_end_mdjn".</summary>
		void WriteSparkSave(JObject entities)
		{
			var time = JObject.Parse("{\"year\": 2020, \"month\": 5, \"day\": 1, \"hour\": 10, \"minute\": 0, \"second\": 0}");
			var save = new JObject(new JProperty("time", time), new JProperty("entities", entities));
			// Every category is written, empty where a test gives none, so each test lists only
			// the entries it checks.
			foreach (var category in new[] { "CSagaMetaLevel", "CVillageMetaQuest", "CVillageMetaDecorationQuest", "CVillageMetaHatchQuest", "CVillageMetaDecoration",
				"CSagaMetaLevelPowerUp", "CSagaMetaEntryPowerUp", "CVillageMetaDragonSkin", "CSagaMetaEnergy", "CSagaMetaCurrency", "CSagaMetaPlayer", "CVillageMetaDragon" })
				if (entities[category] == null) entities.Add(category, new JObject());
			var json = Encoding.UTF8.GetBytes(save.ToString());
			// MaximumOutputSize is the worst case for this input; Encode returns the bytes it
			// actually used, and only those are written.
			var block = new byte[K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(json.Length)];
			var blockLength = K4os.Compression.LZ4.LZ4Codec.Encode(json, 0, json.Length, block, 0, block.Length);
			var payload = block.Take(blockLength).ToArray();
			Directory.CreateDirectory(Path.Combine(Platform.HiddenPersistentDataPath, "metasave"));
			using (var writer = new BinaryWriter(File.Create(Path.Combine(Platform.HiddenPersistentDataPath, "metasave", "metasave.bin"))))
			{
				// Write(char[]) uses BinaryWriter's default UTF-8 encoding with no length prefix,
				// so "mdjn" goes out as four bytes, unlike Write(string).
				writer.Write("mdjn".ToCharArray());
				writer.Write(1);
				writer.Write((byte)1);
				// json.Length is the size before compression, and payload.Length below is the size
				// of the LZ4 block.
				writer.Write(json.Length);
				writer.Write(new byte[20]);
				writer.Write(payload.Length);
				writer.Write(payload);
				writer.Write("_end_mdjn".ToCharArray());
			}
		}

		/// <summary>The game starts on this device, with the saves it finds.</summary>
		static void Launch()
		{
			// Resetting rebuilds the Sync scene, whose save readers then read the files now on
			// disk.
			UnityEngine.EngineLoop.Reset();
			StartMeta();
		}

		static T Get<T>(string metaID) where T : MetaObject { return (T)Meta.Instance.FindObject(metaID); }

		/// <summary>Coins, flames, lives, a power-up, a won level, a finished quest and a dragon's name, under old ids the reader maps to the shipped objects: all arrive on the first start; the second, the old file gone, finds them in the game's own save.</summary>
		[Fact]
		public void LegacySave_IsReadAndConverted_TakingTheFirstPlayerEntryWithAName_AndTheGamesNextSaveKeepsIt()
		{
			WriteSparkSave(JObject.Parse(@"{
				""CSagaMetaPlayer"": { ""guest"": { }, ""player"": { ""Text!Name"": ""Ann"" } },
				""CSagaMetaCurrency"": { ""4b04b72b-7134-4ce3-a7c6-2b95c295ea6d"": { ""Count!Quantity"": 1234 }, ""2e32f382-5216-4081-ba81-7af74399ee25"": { ""Count!Quantity"": 7 } },
				""CSagaMetaEnergy"": { ""c3cdc32e-6347-4d13-8c0d-3583c4ebdf34"": { ""Count"": 3 } },
				""CSagaMetaLevelPowerUp"": { ""6bc56116-26e3-4153-86ef-374dfe3f6b03"": { ""Count"": 4 } },
				""CSagaMetaLevel"": { ""f5d90ea6-8a21-4312-8a0f-065648583b9c"": { ""Finished!Finishable"": true } },
				""CVillageMetaQuest"": { ""c131faac-efd2-486c-905a-d00c22fbc9f0"": { ""Finished!Finishable"": true } },
				""CVillageMetaDragon"": { ""e5577ace-d4f3-4dc3-b1fb-7b13efde4725"": { ""Text!Name"": ""Puff"" } }
			}"));
			// The first pass reads the old file. The requested save and the frame that follows
			// write the game's own save before the old file is deleted, so the second pass can
			// only get these values from that save.
			for (var start = 0; start < 2; start++)
			{
				Launch();
				Assert.Equal("Ann", MetaPreferences.Instance.ObjectName);
				// The expected counts follow the order of the ids they are read from.
				Assert.Equal(new[] { 1234, 7, 3, 4 }, new[] { "Res_Coins", "Res_Flames", "Res_Lives", "PU_BombAndLine" }.Select(id => Get<MetaResource>(id).Count));
				Assert.True(Get<MetaMatch3Level>("L_00001").Finished);
				Assert.Equal(MetaQuest.QuestState.Finished, Get<MetaQuest>("Quest_CleanFountain").State);
				Assert.Equal("Puff", Get<MetaNPCDragon>("Dragon_Painter").ObjectName);
				Meta.Instance.RequestSave();
				UnityEngine.EngineLoop.RunFrames(1);
				File.Delete(Path.Combine(Platform.HiddenPersistentDataPath, "metasave", "metasave.bin"));
			}
		}

		[Fact]
		public void LegacySave_KeepsNamesBeyondASCII()
		{
			// Names outside ASCII must survive both the UTF-8 JSON and the LZ4 round trip.
			WriteSparkSave(JObject.Parse(@"{
				""CSagaMetaPlayer"": { ""player"": { ""Text!Name"": ""Zoë"" } },
				""CVillageMetaDragon"": { ""e5577ace-d4f3-4dc3-b1fb-7b13efde4725"": { ""Text!Name"": ""Дракон"" } }
			}"));
			Launch();
			Assert.Equal("Zoë", MetaPreferences.Instance.ObjectName);
			Assert.Equal("Дракон", Get<MetaNPCDragon>("Dragon_Painter").ObjectName);
		}

		[Fact]
		public void DamagedLegacySave_StartsANewGame()
		{
			WriteSparkSave(JObject.Parse(@"{ ""CSagaMetaPlayer"": { ""player"": { ""Text!Name"": ""Ann"" } } }"));
			var path = Path.Combine(Platform.HiddenPersistentDataPath, "metasave", "metasave.bin");
			var bytes = File.ReadAllBytes(path);
			// Removes the three bytes just before the nine-byte "_end_mdjn" marker, which cuts the
			// end off the LZ4 block while the marker stays in place; a 100-byte file keeps bytes
			// 0–87 and 91–99.
			File.WriteAllBytes(path, bytes.Take(bytes.Length - 12).Concat(bytes.Skip(bytes.Length - 9)).ToArray());
			Launch();
			// No player name means nothing came from the damaged file and the meta started a new
			// game.
			Assert.False(MetaPreferences.Instance.HasPlayerName);
		}

		[Fact]
		public void LegacyTools_InASave_AreQueuedForConversion_UnlessLockedWithTwoOrFewer()
		{
			// The game's own save is gzip-compressed JSON at the current save path.
			Directory.CreateDirectory(Path.GetDirectoryName(MetaLocalSaveWriter.SaveFileCurrentPath));
			using (var writer = new StreamWriter(new GZipStream(File.Create(MetaLocalSaveWriter.SaveFileCurrentPath), CompressionMode.Compress)))
				writer.Write(@"{ ""data"": {
					""PU_DestroyColumn"": { ""locked"": true, ""count"": 2 },
					""PU_DestroyRow"": { ""locked"": true, ""count"": 3 },
					""PU_Shuffle"": { ""count"": 1 } } }");
			Launch();
			// Locked with 2 is not queued (-1), locked with 3 keeps 3, and unlocked with 1 keeps
			// 1.
			Assert.Equal(-1, MetaPreferences.Instance.ReadLegacyKey("PU_DestroyColumn"));
			Assert.Equal(3, MetaPreferences.Instance.ReadLegacyKey("PU_DestroyRow"));
			Assert.Equal(1, MetaPreferences.Instance.ReadLegacyKey("PU_Shuffle"));
		}
	}
}
