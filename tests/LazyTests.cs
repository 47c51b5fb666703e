using System;
using System.IO;
using AM.LazySystem;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LazyTests : EngineTest
	{
		sealed class Listener : ILazyListener
		{
			public int Calls;
			public Action Then;
			public void OnLazyLoaded(LazyObject.Handle handle) { Calls++; Then?.Invoke(); }
		}

		readonly string m_resources;
		readonly string m_previousResources = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");

		public LazyTests()
		{
			m_resources = Path.Combine(DataPath, "Resources");
			Directory.CreateDirectory(m_resources);
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_resources);
			Resources.Clear();
			File.WriteAllText(Path.Combine(m_resources, "resourcesLoader.json"), "{\"$type\": \"AM.LazySystem.LazyResourcesLoader\"}");
		}

		public override void Dispose()
		{
			Resources.Clear();
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_previousResources);
			base.Dispose();
		}

		/// <summary>A lazy prefab asset as the project holds it: a path under a Resources folder and the resources loader.</summary>
		LazyPrefab LazyPrefabAt(string name, string path)
		{
			File.WriteAllText(Path.Combine(m_resources, name + ".json"),
				"{\"$type\": \"AM.LazySystem.LazyPrefab\", \"m_path\": \"" + path + "\", \"m_loader\": {\"$resource\": \"resourcesLoader\"}}");
			return Resources.Load<LazyPrefab>(name);
		}

		[Fact]
		public void AssetsLoadOnFirstAcquireAndUnloadAfterTheLastRelease()
		{
			var archer = new GameObject("archer");
			var tower = new GameObject("tower");
			Resources.Add("Units/archer", archer);
			Resources.Add("Units/tower", tower);
			var lazyArcher = LazyPrefabAt("archerPrefab", "Assets/Game/Resources/Units/archer.prefab");
			var lazyTower = LazyPrefabAt("towerPrefab", "Assets/Game/Resources/Units/tower.prefab");
			Assert.Equal(LazyAvailability.Available, lazyArcher.Availability);

			var listener = new Listener();
			LazyPrefab.Handle first = null, second = null;
			lazyArcher.Acquire(ref first, listener);
			lazyArcher.Acquire(ref second);
			Assert.Same(first, second);
			Assert.Equal(LazyState.Loading, lazyArcher.State);
			Assert.True(RunUntil(() => first.Done));
			Assert.Same(archer, first.Asset);
			Assert.Equal(1, listener.Calls);

			var set = new LazyHandleSet<GameObject>();
			set.BeginBatch();
			set.Acquire(lazyArcher);
			set.AcquireRange(new LazyAsset<GameObject>[] { lazyArcher, lazyTower });
			set.EndBatch();
			Assert.False(set.Loaded);
			Assert.True(RunUntil(() => set.Loaded));
			Assert.Same(tower, set[lazyTower]);

			var held = first;
			lazyArcher.Release(ref first);
			lazyArcher.Release(ref second);
			set.Release(lazyArcher);
			set.Release(lazyTower);
			Assert.Equal(LazyState.Loaded, lazyArcher.State);
			Assert.Equal(LazyState.Unloaded, lazyTower.State);
			set.Release(lazyArcher);
			Assert.Equal(LazyState.Unloaded, lazyArcher.State);
			Assert.Null(held.Lazy);

			lazyArcher.Acquire(ref first);
			Assert.NotSame(held, first);
			Assert.True(RunUntil(() => first.Done));
			Assert.Same(archer, first.Asset);
		}

		[Fact]
		public void MissingResourceEndsTheHandleWithAnError()
		{
			var lazy = LazyPrefabAt("ghostPrefab", "Assets/Game/Resources/Units/ghost.prefab");
			var set = new LazyHandleSet<GameObject>();
			set.Acquire(lazy);
			var listener = new Listener();
			LazyPrefab.Handle handle = null;
			lazy.Acquire(ref handle, listener);

			Assert.True(RunUntil(() => handle.Done, 100));
			Assert.NotNull(handle.Error);
			Assert.Null(handle.Asset);
			Assert.Equal(LazyState.Error, lazy.State);
			Assert.Equal(1, listener.Calls);
			Assert.True(set.Loaded);
		}

		[Fact]
		public void AListenerReleasingOnLoad_LeavesTheNextListenerCalled()
		{
			Resources.Add("Units/knight", new GameObject("knight"));
			var lazy = LazyPrefabAt("knightPrefab", "Assets/Game/Resources/Units/knight.prefab");
			LazyPrefab.Handle first = null, second = null;
			var releasing = new Listener();
			var next = new Listener();
			releasing.Then = () => lazy.Release(ref first, releasing);
			lazy.Acquire(ref first, releasing);
			lazy.Acquire(ref second, next);

			Assert.True(RunUntil(() => second.Done));
			Assert.Equal(1, releasing.Calls);
			Assert.Equal(1, next.Calls);
		}

		[Fact]
		public void ReleaseWhileLoadingDropsTheLateResult()
		{
			Resources.Add("Units/mage", new GameObject("mage"));
			var lazy = LazyPrefabAt("magePrefab", "Assets/Game/Resources/Units/mage.prefab");
			var listener = new Listener();
			LazyPrefab.Handle handle = null;
			lazy.Acquire(ref handle, listener);
			var held = handle;
			lazy.Release(ref handle, listener);

			EngineLoop.RunFrames(5);
			Assert.False(held.Done);
			Assert.Equal(0, listener.Calls);
			Assert.Equal(LazyState.Unloaded, lazy.State);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		[Fact]
		public void ASetLeftToTheCollectorReleasesItsAssetsOnTheFrameLoop()
		{
			Resources.Add("Units/scout", new GameObject("scout"));
			var lazy = LazyPrefabAt("scoutPrefab", "Assets/Game/Resources/Units/scout.prefab");
			AcquireInASetLeftBehind(lazy);
			Observable.NextFrame().Subscribe(_ => { }); // UniRx's dispatcher, running in the game from its start

			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.Equal(LazyState.Loaded, lazy.State);
			Assert.True(RunUntil(() => lazy.State == LazyState.Unloaded, 10));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void AcquireInASetLeftBehind(LazyPrefab lazy)
		{
			var set = new LazyHandleSet<GameObject>();
			set.Acquire(lazy);
			Assert.True(RunUntil(() => set.Loaded));
		}
	}
}
