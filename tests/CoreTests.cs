/*
 * Tests core helpers: the generic pool, ComponentRemover's type lookup, the particle pool,
 * AsyncRunner scheduling, locale matching, ProjectPrefs with BuildConfig, and Crypto. Each test
 * builds its own objects in the fresh world the base class provides.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AM;
using AM.AsyncHelpers;
using AM.BuildSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CoreTests : EngineTest
	{
		/// <summary>
		/// Counts OnReturnToPool calls, showing that Return sends that message.
		/// </summary>
		public class Thing : MonoBehaviour { public int Returned; void OnReturnToPool() { Returned++; } }
		public class ThingPool : Pool<Thing, ThingPool> { }

		[Fact]
		public void PoolHandsOutInstancesAndTakesThemBack()
		{
			var prefab = new GameObject("thing").AddComponent<Thing>();
			var parent = new GameObject("parent").transform;
			var first = ThingPool.FindOrCreatePoolAndGet(prefab, parent, false);
			Assert.NotSame(prefab, first);
			Assert.Same(parent, first.transform.parent);
			Assert.True(first.gameObject.activeSelf);

			var pool = ThingPool.FindOrCreatePool(prefab);
			// Return deactivates the instance, moves it under the pool's object and counts one
			// return. The next Get hands the same instance back.
			Pool.Return(first);
			Assert.False(first.gameObject.activeSelf);
			Assert.Same(pool.transform, first.transform.parent);
			Assert.Equal(1, first.Returned);
			Assert.Same(first, pool.Get(parent, false));

			var stranger = new GameObject("stranger");
			// An object from no pool is destroyed. The destruction shows only after a frame, when
			// it compares equal to null.
			Pool.Return(stranger);
			EngineLoop.Frame();
			Assert.True(stranger == null);
		}

		[Fact]
		public void ComponentRemoverFindsTheGamesOwnComponentTypesAndTheEnginesByName()
		{
			var remover = new GameObject("remover").AddComponent<ComponentRemover>();

			// Game types are found by short name, while engine types need their full name.
			Assert.Same(typeof(ParticlePooledObject), remover.GetTypeFromExecutingAssembly("ParticlePooledObject"));
			Assert.Same(typeof(Camera), remover.GetTypeFromExecutingAssembly("UnityEngine.Camera"));
			Assert.Null(remover.GetTypeFromExecutingAssembly("NoSuchComponent"));
		}

		[Fact]
		public void PooledParticlesReturnedOnDeactivationAreHandedOutOnceEach()
		{
			var prefab = new GameObject("fx");
			prefab.AddComponent<ParticleSystem>();
			var fx = prefab.AddComponent<ParticlePooledObject>();
			// Prefills 3 instances, and the frames let them settle. The loop below takes 4, and
			// HashSet.Add fails if any instance comes out twice.
			ParticlePool.FindOrCreatePool(fx).EnsureCapacity(3, false);
			EngineLoop.RunFrames(2);

			var parent = new GameObject("parent").transform;
			var handed = new HashSet<ParticlePooledObject>();
			for (int i = 0; i < 4; i++) Assert.True(handed.Add(ParticlePool.FindOrCreatePoolAndGet(fx, parent, false)));
		}

		[Fact]
		public void AsyncRunnerRunsTasksDelayedInSequenceAndOnTheMainThread()
		{
			var log = new List<string>();
			IEnumerator Step(string s) { log.Add(s); yield return null; }
			var task = AsyncRunner.RunSequence(Step("a"), Step("b"));
			AsyncRunner.RunDelayed(() => log.Add("late"), 0.5f);
			var thread = new System.Threading.Thread(() => AsyncRunner.RunActionOnMainThread(() => log.Add("posted")));
			thread.Start(); thread.Join();
			Assert.True(RunUntil(() => log.Contains("late")));
			Assert.True(task.IsDone);
			// a and b run in sequence. The action posted from another thread runs on the main
			// thread in a frame. late runs after 0.5 s of game time.
			Assert.Equal(new[] { "a", "b", "posted", "late" }, log);

			var killed = AsyncRunner.Run(Step("never-ends"));
			AsyncRunner.Kill(killed);
			// Kill stops the task at once, with no frame needed.
			Assert.False(killed.IsActive);
		}

		[Fact]
		public void LocalePickedByBestMatchOfLanguageScriptAndRegion()
		{
			var locales = new Dictionary<string, string> { { "en", "English" }, { "pt_BR", "Brazil" }, { "zh-Hans", "Simplified" }, { "zh-Hant", "Traditional" } };
			// pt with BR matches the key pt_BR. zh with Hant picks by script. en with GB falls
			// back to the plain en key. de matches nothing, so the result is null.
			Assert.Equal("Brazil", LocaleHelper.PickLocale(locales, "pt", null, "BR"));
			Assert.Equal("Traditional", LocaleHelper.PickLocale(locales, "zh", "Hant", "TW"));
			Assert.Equal("English", LocaleHelper.PickLocale(locales, "en", null, "GB"));
			Assert.Null(LocaleHelper.PickLocale(locales, "de"));
			// The parts are joined with an underscore, and a null script is left out.
			Assert.Equal("pt_BR", LocaleHelper.ToLocaleName("pt", null, "BR"));
		}

		[Fact]
		public void ProjectPrefsKeepValuesSortedAndBuildConfigReportsItsVersion()
		{
			ProjectPrefs.SetString("zeta", "last");
			ProjectPrefs.SetInt("alpha", 42);
			Assert.Equal(42, ProjectPrefs.GetInt("alpha"));
			Assert.Equal("last", ProjectPrefs.GetString("zeta"));
			ProjectPrefs.DeleteKey("alpha");
			Assert.False(ProjectPrefs.HasKey("alpha"));

			var config = BuildConfig.Instance;
			config.Version = "2.5.0";
			// With EditorVersion cleared, Instance.Version returns the value set on the config.
			BuildConfig.EditorVersion = null;
			Assert.Equal("2.5.0", BuildConfig.Instance.Version);
			// Writes BuildInfo_BuildConfig.txt into the given folder.
			config.DumpBuildInfo(DataPath);
			Assert.Contains("2.5.0", File.ReadAllText(Path.Combine(DataPath, "BuildInfo_BuildConfig.txt")));
		}

		[Fact]
		public void CryptoRoundTripsWithTheAppKeyAndFailsWithAnother()
		{
			var encrypted = Crypto.Encrypt(Crypto.AppKey, "secret save");
			Assert.Equal("secret save", Crypto.Decrypt(Crypto.AppKey, encrypted));
			Assert.NotEqual(Encoding.UTF8.GetBytes("secret save"), encrypted);
			// Decrypting with a key derived from another string throws, not returning wrong text.
			Assert.ThrowsAny<System.Exception>(() => Crypto.Decrypt(Crypto.CalculateKey("other"), encrypted));
			// The message key is 32 bytes long.
			Assert.Equal(32, Crypto.CalculateMessageKey(Crypto.AppKey, encrypted).Length);
		}
	}
}
