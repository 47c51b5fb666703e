/*
 * Builds audio samples, scenes and buttons with their private fields filled by reflection, then
 * plays them through AudioManager's pool of AudioSources and inspects those sources frame by
 * frame. The tests cover playback from buttons and handles, music that follows the
 * highest-priority scene, music held and released, the mute settings and their persistence, how
 * sources are given out when the pool is full, cooldown between plays, and handles that outlive
 * the manager.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AM.AudioSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class AudioTests : EngineTest
	{
		/// <summary>
		/// Fills a private instance field by name, the way a serialized inspector value would be; a
		/// name GetField cannot find gives null, and the SetValue call then throws.
		/// </summary>
		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		static AudioSample Sample(string name, float seconds, bool loop = false, float cooldown = 0f)
		{
			var sample = ScriptableObject.CreateInstance<AudioSample>();
			// One channel at 1000 samples a second means seconds*1000 samples last that many
			// seconds: 0.5 gives 500 samples.
			Set(sample, "m_Sources", new[] { AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false) });
			Set(sample, "m_Loop", loop);
			Set(sample, "m_CoolDownTime", cooldown);
			return sample;
		}

		static AudioScene Scene(int priority, AudioSample music)
		{
			var go = new GameObject("scene " + priority);
			// The priority and music are set while the object is inactive, so they are in place
			// when the scene is enabled.
			go.SetActive(false);
			var scene = go.AddComponent<AudioScene>();
			Set(scene, "m_Priority", priority);
			Set(scene, "m_Music", music);
			go.SetActive(true);
			return scene;
		}

		static AudioSource SourceOf(AudioSample sample)
		{
			// Single throws unless exactly one of the manager's sources holds the sample's first
			// clip.
			return AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.clip == sample.Clips[0]);
		}

		[Fact]
		public void SamplesPlayFromButtonsAndHandlesAndMusicFollowsTheTopScene()
		{
			var click = Sample("click", 0.5f);
			var button = new GameObject("button").AddComponent<AudioButton>();
			Set(button, "m_Sample", click);
			button.GetComponent<Button>().onClick.Invoke();
			Assert.True(SourceOf(click).isPlaying);
			EngineLoop.RunFrames(20);
			// By now the half-second click has run out and its source has stopped.
			Assert.False(SourceOf(click).isPlaying);

			var handle = AudioManager.Play(Sample("shot", 1f));
			Assert.True(handle.IsPlaying);
			handle.Pause();
			// The paused handle stays silent across 40 frames, and Resume makes it play again.
			EngineLoop.RunFrames(40);
			Assert.False(handle.IsPlaying);
			handle.Resume();
			Assert.True(handle.IsPlaying);
			handle.Stop();
			// Stop leaves the handle invalid, not just silent.
			Assert.False(handle.IsValid);

			var calm = Sample("calm", 2f, loop: true);
			var battle = Sample("battle", 2f, loop: true);
			Scene(0, calm);
			var top = Scene(5, battle);
			// Priority 5 beats 0, so battle plays; disabling that scene hands the music back to
			// calm.
			Assert.True(SourceOf(battle).isPlaying);
			top.enabled = false;
			Assert.True(SourceOf(calm).isPlaying);
			EngineLoop.RunFrames(90);
			// Calm loops, so it is still playing after 90 frames.
			Assert.True(SourceOf(calm).isPlaying);
		}

		[Fact]
		public void HeldMusicSwitchesOnlyOnRelease()
		{
			var calm = Sample("calm", 2f, loop: true);
			var battle = Sample("battle", 2f, loop: true);
			Scene(0, calm);
			// The music stays on calm while held; the finally block releases the hold even if the
			// assert fails, and the release switches the music to battle.
			AudioManager.HoldMusic = true;
			try
			{
				Scene(5, battle);
				Assert.True(SourceOf(calm).isPlaying);
			}
			finally { AudioManager.HoldMusic = false; }
			Assert.True(SourceOf(battle).isPlaying);
		}

		[Fact]
		public void SettingsMuteWhatPlaysAndPersist()
		{
			var music = Sample("music", 2f, loop: true);
			Scene(0, music);
			AudioManager.MusicAllowed = false;
			AudioManager.SoundAllowed = false;
			Assert.True(SourceOf(music).mute);
			AudioManager.PlayOnce(Sample("click", 0.5f));
			Assert.True(AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.clip != null && s.clip.name == "click").mute);

			// Reload re-reads the stored prefs, so a false MusicAllowed afterwards shows that the
			// setting was persisted.
			PlayerPrefs.Reload();
			Assert.False(AudioManager.MusicAllowed);
			AudioManager.MusicAllowed = true;
			Assert.False(SourceOf(music).mute);
		}

		[Fact]
		public void SourcesAttachedToHandlesAreNeverTakenAndDetachedOnesAreReused()
		{
			// Sixteen looping handles take every source in the pool, so a seventeenth Play returns
			// null.
			var handles = Enumerable.Range(0, 16).Select(i => AudioManager.Play(Sample("loop" + i, 1f, loop: true))).ToList();
			Assert.All(handles, h => Assert.NotNull(h));
			Assert.False(AudioManager.HasFreeAudioSource);
			Assert.Null(AudioManager.Play(Sample("refused", 1f)));

			handles[0].Stop();
			// The stopped handle's source is free only after a frame has run.
			EngineLoop.Frame();
			handles[0] = AudioManager.Play(Sample("late", 1f, loop: true));
			handles[0].Detach();
			// handles[1] started before the late sample, so its source is the oldest of the
			// detached ones.
			var oldest = handles[1].Source;
			handles[1].Detach();
			Assert.False(AudioManager.HasFreeAudioSource);
			var once = Sample("once", 1f, loop: true);
			// With no free source, PlayOnce takes the oldest detached source and leaves the
			// sources of attached handles alone.
			AudioManager.PlayOnce(once);
			Assert.Same(oldest, SourceOf(once));
			EngineLoop.RunFrames(40);
			// PlayOnce plays the looping sample only once, while the attached handles[2] keeps
			// playing.
			Assert.False(SourceOf(once).isPlaying);
			Assert.True(handles[2].IsPlaying);
		}

		[Fact]
		public void SampleCoolsDownBetweenPlays()
		{
			var sample = Sample("ding", 0.1f, cooldown: 0.5f);
			var first = AudioManager.Play(sample);
			Assert.NotNull(first);
			first.Detach();
			// A play within the half-second cooldown returns null, even though the earlier
			// playback was detached.
			Assert.Null(AudioManager.Play(sample));
			EngineLoop.RunFrames(16);
			Assert.NotNull(AudioManager.Play(sample));
		}

		/// <summary>
		/// NoInlining keeps the returned handle inside this call, so once the call returns nothing
		/// holds it and the GC can finalize it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void PlayAndForget(AudioSample sample) { AudioManager.Play(sample); }

		[Fact]
		public void HandlesLeftAttachedAreInvalidatedWhenTheManagerGoesSoTheirFinalizerDoesNotThrow()
		{
			var kept = AudioManager.Play(Sample("kept", 1f));
			PlayAndForget(Sample("forgotten", 1f));
			// Reset tears the manager down while both handles are still attached.
			EngineLoop.Reset();
			Assert.False(kept.IsValid);
			// Forces the forgotten handle's finalizer to run now, so a throw in it would surface
			// during this test.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}
}
