/*
 * Tests the save system's archives. Each ISavable reads and writes its fields through one
 * Serialize method, used both to save and to load. Objects round-trip through a gzip file that
 * carries an archive version, and GameObject references go through a resolver as string keys.
 * Multi-archives send one top-level key to a part archive picked by a selector and join it back on
 * load. The tests also check that plain JSON and a missing file fail to load, and how the JSON
 * loading archive walks keys and array items by index.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using AM.SaveSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SaveSystemTests : EngineTest
	{
		class Item : ISavable
		{
			public string Name; public int Count;
			/// <summary>
			/// The non-short-circuit &amp; visits every field even after one fails, and the result
			/// is true only if all of them succeeded.
			/// </summary>
			public bool Serialize(IArchive archive) { return archive.Serialize("name", ref Name) & archive.Serialize("count", ref Count); }
		}
		class Save : ISavable
		{
			/// <summary>
			/// Owner is a GameObject, so it is saved as the resolver's key for it, not as the
			/// object. Played checks that a TimeSpan round-trips.
			/// </summary>
			public int Level; public List<Item> Items = new List<Item>(); public Dictionary<string, int> Scores = new Dictionary<string, int>(); public GameObject Owner; public System.TimeSpan Played;
			public bool Serialize(IArchive archive)
			{
				return archive.Serialize("level", ref Level) & archive.Serialize("items", ref Items) & archive.Serialize("scores", ref Scores)
					& archive.Serialize("owner", ref Owner) & archive.Serialize("played", ref Played);
			}
		}
		/// <summary>
		/// Maps keys to objects both ways. An unknown key throws from the dictionary indexer, while
		/// an unregistered object gives a null key after a linear scan.
		/// </summary>
		class Resolver : IReferenceResolver
		{
			public readonly Dictionary<string, object> Objects = new Dictionary<string, object>();
			public object KeyToReference(string key) { return Objects[key]; }
			public string ReferenceToKey(object obj) { foreach (var p in Objects) if (p.Value == obj) return p.Key; return null; }
		}

		/// <summary>
		/// The fixed values checked after every load: level 7, items flame:3 and gem:12, score 3000
		/// under level_1, and 90 minutes played.
		/// </summary>
		static Save Sample(GameObject owner)
		{
			var s = new Save { Level = 7, Owner = owner, Played = System.TimeSpan.FromMinutes(90) };
			s.Items.Add(new Item { Name = "flame", Count = 3 });
			s.Items.Add(new Item { Name = "gem", Count = 12 });
			s.Scores["level_1"] = 3000;
			return s;
		}

		[Fact]
		public void SavableRoundTripsThroughAGzipFileWithVersionAndReferences()
		{
			var resolver = new Resolver();
			var owner = new GameObject("player");
			resolver.Objects["player"] = owner;
			// A new Guid folder keeps runs apart. The folder does not exist yet, so the Save below
			// must create it for its assert to pass.
			var path = Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid() + "/save.json.gz");

			Assert.True(Sample(owner).Save(path, new ArchiveVersion(1, 2, 3), resolver));
			string json;
			// Decompressing the file by hand shows that it is gzip-wrapped JSON holding the
			// version entry and the owner's key "player".
			using (var gz = new GZipStream(File.OpenRead(path), CompressionMode.Decompress)) json = new StreamReader(gz).ReadToEnd();
			Assert.Contains("\"_archive_version\"", json);
			Assert.Contains("\"player\"", json);

			var loaded = new Save();
			Assert.True(loaded.Load(path, resolver));
			Assert.Equal(7, loaded.Level);
			Assert.Equal(new[] { "flame:3", "gem:12" }, loaded.Items.ConvertAll(i => i.Name + ":" + i.Count));
			Assert.Equal(3000, loaded.Scores["level_1"]);
			// The same resolver turns "player" back into the very GameObject that was saved.
			Assert.Same(owner, loaded.Owner);
			Assert.Equal(System.TimeSpan.FromMinutes(90), loaded.Played);
		}

		[Fact]
		public void LoadOfPlainJsonOrAMissingFileFails()
		{
			// Uncompressed JSON in a stream and a path with no file both make Load return false
			// instead of throwing.
			var plain = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("{\"level\":1}"));
			Assert.False(new Save().Load(plain));
			Assert.False(new Save().Load(Path.Combine(Path.GetTempPath(), "no-such-save.gz")));
		}

		class Profile : ISavable
		{
			public int Level; public Dictionary<string, Item> Bag = new Dictionary<string, Item>();
			public bool Serialize(IArchive archive) { return archive.Serialize("level", ref Level) & archive.Serialize("bag", ref Bag); }
		}

		/// <summary>The top-level key named split goes to a part archive of its own.</summary>
		class SplitSaving : ISavingArchiveSelector
		{
			public readonly StringWriter Root = new StringWriter(), Items = new StringWriter();
			public SavingArchive RootArchive, ItemsArchive;
			readonly string m_split;
			public SplitSaving(ArchiveVersion v, string split = "bag") { m_split = split; RootArchive = new JsonNetSavingArchive(Root, v); ItemsArchive = new JsonNetSavingArchive(Items, v); }
			public SavingArchive GetRootSavingArchive() { return RootArchive; }
			/// <summary>
			/// Only a key set of exactly one key, equal to the split name, gets the part archive;
			/// any other set gets null.
			/// </summary>
			public SavingArchive GetSavingArchiveForKeys(IReadOnlyCollection<string> keys) { return keys.Count == 1 && new List<string>(keys)[0] == m_split ? ItemsArchive : null; }
			public void Dispose() { RootArchive.Dispose(); ItemsArchive.Dispose(); }
		}
		class SplitLoading : ILoadingArchiveSelector
		{
			readonly LoadingArchive m_root; readonly LoadingArchive[] m_items; readonly string m_split;
			// The part archive is read as written: its entries are the split object's entries.
			public SplitLoading(string root, string items, string split = "bag")
			{
				m_split = split;
				m_root = new JsonNetLoadingArchive(new StringReader(root));
				m_items = new LoadingArchive[] { new JsonNetLoadingArchive(new StringReader(items)) };
			}
			public LoadingArchive GetRootLoadingArchive() { return m_root; }
			public IReadOnlyCollection<LoadingArchive> GetSubLoadingArchivesForKeys(IReadOnlyCollection<string> keys) { return keys.Count == 1 && new List<string>(keys)[0] == m_split ? m_items : null; }
			public void Dispose() { }
		}

		[Fact]
		public void JsonArchiveKeysAndItemsByIndexEndWithNonePastTheLast()
		{
			var archive = new JsonNetLoadingArchive(new StringReader("{\"a\": 1, \"b\": 2}"), new ArchiveVersion(1, 0, 0));
			var keys = new List<string>();
			// InternalKey by index gives "a" at 0, "b" at 1, and TokenType.None at 2, which ends
			// the loop.
			for (int i = 0; archive.InternalKey(i, out var key) != TokenType.None; i++) keys.Add(key);
			Assert.Equal(new[] { "a", "b" }, keys);

			archive = new JsonNetLoadingArchive(new StringReader("{\"a\": [3, 4]}"), new ArchiveVersion(1, 0, 0));
			// The archive enters key "a" first, so that InternalIndex walks its array. Indexes 0
			// and 1 give items and index 2 gives None, so the count is 2.
			archive.InternalKey("a");
			int items = 0;
			while (archive.InternalIndex(items) != TokenType.None) items++;
			Assert.Equal(2, items);
		}

		[Fact]
		public void MultiArchivesSplitAnObjectKeyIntoItsOwnArchiveAndJoinItOnLoad()
		{
			var selector = new SplitSaving(new ArchiveVersion(1, 0, 0));
			var profile = new Profile { Level = 7 };
			profile.Bag["gem"] = new Item { Name = "gem", Count = 12 };
			Assert.True(profile.Save(new MultiSavingArchive(selector, new ArchiveVersion(1, 0, 0))));
			// Both archives are disposed before the writers' text is read.
			selector.Dispose();
			Assert.Contains("gem", selector.Items.ToString());
			// The bag's entry appears only in the part archive's text, not in the root's.
			Assert.DoesNotContain("gem", selector.Root.ToString());

			var loaded = new Profile();
			Assert.True(new MultiLoadingArchive(new SplitLoading(selector.Root.ToString(), selector.Items.ToString())).Load(loaded));
			Assert.Equal(7, loaded.Level);
			Assert.Equal(12, loaded.Bag["gem"].Count);
		}

		[Fact]
		public void MultiArchivesRoundTripAListAndASplitNumberMap()
		{
			var resolver = new Resolver();
			var owner = new GameObject("player");
			resolver.Objects["player"] = owner;
			var selector = new SplitSaving(new ArchiveVersion(1, 0, 0), "scores");
			using (var archive = new MultiSavingArchive(selector, new ArchiveVersion(1, 0, 0), resolver))
				Assert.True(Sample(owner).Save(archive));
			// The part archive holds only the split map's entries, with no version entry or
			// wrapper around them.
			Assert.Equal("{\"level_1\":3000}", selector.Items.ToString());

			var loaded = new Save();
			// The resolver has to be passed on loading too, so that the owner's key in the root
			// archive resolves back to the object.
			using (var archive = new MultiLoadingArchive(new SplitLoading(selector.Root.ToString(), selector.Items.ToString(), "scores"), resolver))
				Assert.True(loaded.Load(archive));
			Assert.Equal(7, loaded.Level);
			Assert.Equal(new[] { "flame:3", "gem:12" }, loaded.Items.ConvertAll(i => i.Name + ":" + i.Count));
			Assert.Equal(3000, loaded.Scores["level_1"]);
			Assert.Same(owner, loaded.Owner);
		}
	}
}
