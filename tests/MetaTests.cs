/*
 * Exercises the meta system on a small data set written to a temporary resources folder: two Gem
 * assets (ruby with 5, opal with 0) and a Vault whose key is ruby and whose price is 8.
 * MetaTestBase writes the JSON, points UNITY_RESOURCES_PATH at it and registers a builder for the
 * "Start" scene that assembles the bucket, save reader, save writer and MetaManager. Each test
 * calls StartMeta to wait for initialization, then looks objects up by MetaID with Find. The tests
 * cover when property changes reach dependencies, listeners and views, loading from a relative
 * assets path, container and paging updates, computed properties and the time manager's day
 * change. Dispose restores the environment variable and clears Resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AM.MetaSystem;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>Game data as the meta model declares it: an asset field, saved state, properties set through PropertySetter.</summary>
	public class Gem : MetaObject
	{
		/// <summary>
		/// Read from the JSON asset; MetaAwake copies it into m_count, which is why ruby's Count
		/// starts at 5 and opal's at 0.
		/// </summary>
		[SerializeField] private int m_initialCount;
		[MetaData] private int m_count;
		[MetaData(true)] private bool m_locked = true;

		public int Count { get => m_count; set => PropertySetter(ref m_count, value); }
		public bool Locked { get => m_locked; set => PropertySetter(ref m_locked, value, MetaTestBase.Locked); }

		protected void MetaAwake() { m_count = m_initialCount; }
	}

	/// <summary>Opens once its key gem reaches the price: a property computed from another object.</summary>
	public class Vault : MetaObject
	{
		[SerializeField] private Gem m_key;
		[SerializeField] private int m_price;
		private bool m_open;

		/// <summary>
		/// Recomputes the vault's state from its key gem. With m_price 8 from vault.json, a ruby
		/// Count of 7 gives false and a Count of 8 or 12 gives true.
		/// </summary>
		public bool Open => EvaluateDependent(ref m_open, () => m_key.Count >= m_price);

		/// <summary>
		/// Links Open to the key gem's Count, so a change to ruby.Count re-evaluates Open.
		/// ComputedProperty_IsToldOnlyWhenItsValueChanges depends on this link.
		/// </summary>
		protected void MetaStart() { RegisterDependent(MetaTestBase.Open, m_key, MetaTestBase.Count); }
	}

	public class CountView : MetaView<Gem>
	{
		public string Shown;
		/// <summary>
		/// Reads Count through GetProperty. The first test shows that Shown keeps its old text
		/// until a frame has run after the change.
		/// </summary>
		protected override void OnChanged() { Shown = GetProperty(MetaTestBase.Count).ToString(); }
	}

	/// <summary>A view that names no type.</summary>
	public class NameView : MetaView
	{
	}

	/// <summary>Start scene holding the MetaManager as the game's does: a resources bucket, the local save reader and writer; data as JSON assets.</summary>
	public abstract class MetaTestBase : EngineTest
	{
		public static readonly MetaProperty<int> Count = new MetaProperty<int>("Count");
		public static readonly MetaProperty<bool> Locked = new MetaProperty<bool>("Locked");
		public static readonly MetaProperty<bool> Open = new MetaProperty<bool>("Open");

		/// <summary>
		/// Captured when the test object is built, so Dispose can put back whatever value the
		/// variable had before.
		/// </summary>
		readonly string m_previousResources = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");

		protected MetaTestBase()
		{
			// The file names ruby, opal and vault are the MetaIDs that Find looks up.
			var folder = Path.Combine(DataPath, "Resources", "Meta");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "ruby.json"), "{\"$type\": \"Game.Tests.Gem\", \"m_initialCount\": 5}");
			File.WriteAllText(Path.Combine(folder, "opal.json"), "{\"$type\": \"Game.Tests.Gem\", \"m_initialCount\": 0}");
			// "$resource": "Meta/ruby" names the ruby asset relative to the Resources folder, so
			// the vault's m_key is the same Gem that Find<Gem>("ruby") returns.
			File.WriteAllText(Path.Combine(folder, "vault.json"), "{\"$type\": \"Game.Tests.Vault\", \"m_key\": {\"$resource\": \"Meta/ruby\"}, \"m_price\": 8}");
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Path.Combine(DataPath, "Resources"));
			Resources.Clear();
			SceneManager.SetBuildScenes("Start");
			SceneManager.SetSceneBuilder("Start", BuildStartScene);
			EngineLoop.Reset();
		}

		static void BuildStartScene()
		{
			var go = new GameObject("Meta");
			// The object stays inactive while its components are added and the bucket's path is
			// set, so the components' Unity start-up callbacks run only at the SetActive(true)
			// below, with m_resourcesPath already filled in.
			go.SetActive(false);
			// m_resourcesPath is a private serialized field, so it is set by overwriting the
			// component from JSON.
			JsonUtility.FromJsonOverwrite("{\"m_resourcesPath\": \"Assets/Game/Resources/Meta\"}", go.AddComponent<MetaResourcesBucket>());
			go.AddComponent<MetaLocalSaveReader>();
			go.AddComponent<MetaLocalSaveWriter>();
			go.AddComponent<MetaManager>();
			go.SetActive(true);
		}

		protected static MetaManager StartMeta()
		{
			// Fails the test if MetaManager does not report Initialized within the frames that
			// RunUntil runs.
			Assert.True(RunUntil(() => MetaManager.Initialized));
			return MetaManager.Instance;
		}

		protected static T Find<T>(string metaID) where T : MetaObject
		{
			// Single throws if no object, or more than one, has that MetaID.
			return MetaManager.Instance.FindObjects<T>().Single(o => o.MetaID == metaID);
		}

		public override void Dispose()
		{
			SceneManager.SetSceneBuilder("Start", null);
			base.Dispose();
			Resources.Clear();
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_previousResources);
		}
	}

	public class MetaTests : MetaTestBase
	{
		[Fact]
		public void PropertySet_RunsDependenciesAtOnce_ListenersAndBoundViewsAtTheFrameEnd()
		{
			StartMeta();
			var ruby = Find<Gem>("ruby");
			var view = new GameObject("ruby view").AddComponent<CountView>();
			// SetObject accepts a Gem because CountView is a MetaView<Gem>. One frame then passes
			// before the view shows the count of 5.
			Assert.True(view.SetObject(ruby));
			EngineLoop.RunFrames(1);
			Assert.Equal("5", view.Shown);

			var seen = new List<string>();
			// Dependencies run inside the setter with both values available: setting 9 records
			// "dependency 5>9" at once. The listener and the bound view run only after the next
			// frame.
			MetaDispatcher.AddObjectPropertyDependency(ruby, Count, () => seen.Add("dependency " + MetaDispatcher.DependencyValueBefore + ">" + MetaDispatcher.DependencyValueAfter));
			MetaDispatcher.AddObjectPropertyListener(ruby, Count, () => seen.Add("listener"));
			ruby.Count = 9;
			Assert.Equal(new[] { "dependency 5>9" }, seen);
			Assert.Equal("5", view.Shown);

			EngineLoop.RunFrames(1);
			Assert.Equal(new[] { "dependency 5>9", "listener" }, seen);
			Assert.Equal("9", view.Shown);
		}

		[Fact]
		public void MetaData_LoadsFromAnAssetsPathGivenRelative()
		{
			// Clears the resources path so that only UNITY_ASSETS_PATH, given relative to the
			// current directory, can lead to the data. The Reset restarts loading, and a Count of
			// 5 shows ruby.json was read.
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
			Environment.SetEnvironmentVariable("UNITY_ASSETS_PATH", Path.GetRelativePath(Environment.CurrentDirectory, DataPath));
			EngineLoop.Reset();
			StartMeta();
			Assert.Equal(5, Find<Gem>("ruby").Count);
		}

		[Fact]
		public void Containers_FollowAddsAndRemoves_WithTheFirstViewThatAcceptsEachObject()
		{
			StartMeta();
			Gem ruby = Find<Gem>("ruby"), opal = Find<Gem>("opal");
			var vault = Find<Vault>("vault");
			var list = NewContainer("list", 0);
			list.Assign(new MetaObject[] { ruby, vault });
			// Each object gets the first prefab whose view accepts it. The Gem ruby takes
			// CountView, and the Vault falls through to NameView.
			Assert.Equal(new[] { typeof(CountView), typeof(NameView) }, list.Contents.Select(c => c.GetComponent<MetaView>().GetType()));

			list.Add(opal);
			list.Remove(ruby);
			// Add appends and Remove drops ruby in place, leaving vault then opal. A child count
			// of 2 shows ruby's view object was removed too.
			Assert.Equal(new MetaObject[] { vault, opal }, list.Contents.Select(c => c.GetObject()));
			Assert.Equal(2, list.transform.childCount);

			// With a page size of 2, three objects make two pages. The second page holds only
			// vault, so removing vault leaves one page showing opal and ruby.
			var pages = NewContainer("pages", 2).GetComponent<MetaPagedContainer>();
			pages.Assign(new MetaObject[] { opal, ruby, vault });
			pages.NextPage();
			Assert.Equal(new MetaObject[] { vault }, pages.GetComponent<MetaContainer>().Contents.Select(c => c.GetObject()));
			pages.Remove(vault);
			Assert.Equal(1, pages.PagesCount);
			Assert.Equal(new MetaObject[] { opal, ruby }, pages.GetComponent<MetaContainer>().Contents.Select(c => c.GetObject()));
		}

		[Fact]
		public void ComputedProperty_IsToldOnlyWhenItsValueChanges()
		{
			StartMeta();
			var ruby = Find<Gem>("ruby");
			var vault = Find<Vault>("vault");
			var told = new List<object>();
			MetaDispatcher.AddObjectPropertyDependency(vault, Open, () => told.Add(MetaDispatcher.DependencyValueAfter));

			// 7 is below the price of 8, so Open stays false and the dependency is not called.
			ruby.Count = 7;
			Assert.Empty(told);
			// 8 turns Open true and reports it once. 12 keeps it true, so the list still holds a
			// single true.
			ruby.Count = 8;
			ruby.Count = 12;
			Assert.Equal(new object[] { true }, told);
			Assert.True(vault.Open);
		}

		[Fact]
		public void CheatOffsetPastMidnight_TellsTheLocalDayChange()
		{
			// Runs without StartMeta and uses only the time manager.
			var time = MetaTimeManager.Instance;
			var today = time.localNow.Date;
			var previousDays = new List<DateTime>();
			time.LocalDayChanged().Subscribe(previousDays.Add);

			// A full day of offset moves the local date forward by one. After a frame,
			// LocalDayChanged has emitted the previous date, today, and localNow shows tomorrow.
			time.cheatOffset = TimeSpan.FromDays(1);
			EngineLoop.RunFrames(1);
			Assert.Equal(new[] { today }, previousDays);
			Assert.Equal(today.AddDays(1), time.localNow.Date);
		}

		/// <summary>A container whose prefabs are a gem view, then a view of any object; with a page size, paged too.</summary>
		static MetaContainer NewContainer(string name, int pageSize)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			// m_prefabs is private, so it is set by reflection. Its order matters: CountView comes
			// first so Gems take it, and NameView catches any other object.
			var container = go.AddComponent<MetaContainer>();
			typeof(MetaContainer).GetField("m_prefabs", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(container, new[] { Prefab<CountView>(), Prefab<NameView>() });
			if (pageSize > 0)
				JsonUtility.FromJsonOverwrite("{\"m_pageSize\": " + pageSize + "}", go.AddComponent<MetaPagedContainer>());
			go.SetActive(true);
			return container;
		}

		static MetaContext Prefab<T>() where T : MetaView
		{
			var prefab = new GameObject(typeof(T).Name);
			prefab.SetActive(false);
			prefab.AddComponent<T>();
			// Returns the MetaContext that the prefab object holds after T has been added.
			return prefab.GetComponent<MetaContext>();
		}
	}
}
