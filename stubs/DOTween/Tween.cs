// Stand-in for DOTween's tweens (DG.Tweening.Tween, Tweener, TweenCallback): driven from the frame loop by a hidden
// MonoBehaviour; a tween moves linearly over its duration (game time, or unscaled time once SetUpdate(true)), reaches
// its end value, and is then done. Complete() jumps it to its end at once.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback<in T>(T value);

	public abstract class Tween
	{
		internal float m_duration;
		internal float m_elapsed;
		internal bool m_independentUpdate;
		internal bool m_done;

		internal Tween(float duration) { m_duration = duration; DOTweenDriver.Add(this); }

		/// <summary>Applies the tween at a position from 0 (start) to 1 (end).</summary>
		internal abstract void Apply(float position);

		internal void Advance(float deltaTime)
		{
			if (m_done) return;
			m_elapsed += deltaTime;
			if (m_elapsed >= m_duration) { Complete(true); return; }
			Apply(m_elapsed / m_duration);
		}

		public void Complete(bool withCallbacks)
		{
			if (m_done) return;
			m_done = true;
			m_elapsed = m_duration;
			Apply(1f);
		}
	}

	public class Tweener : Tween
	{
		readonly float m_from, m_to;
		readonly TweenCallback<float> m_onUpdate;

		internal Tweener(float from, float to, float duration, TweenCallback<float> onUpdate) : base(duration)
		{
			m_from = from; m_to = to; m_onUpdate = onUpdate;
		}

		internal override void Apply(float position) { m_onUpdate?.Invoke(m_from + (m_to - m_from) * position); }
	}

	/// <summary>The hidden object that runs the tweens each frame.</summary>
	internal sealed class DOTweenDriver : MonoBehaviour
	{
		static DOTweenDriver s_driver;
		static readonly List<Tween> s_tweens = new List<Tween>();

		internal static void Add(Tween tween)
		{
			if (!s_driver)
			{
				// A new world (or the first tween): tweens of the old one are gone with their driver.
				s_tweens.Clear();
				var go = new GameObject("[DOTween]");
				DontDestroyOnLoad(go);
				s_driver = go.AddComponent<DOTweenDriver>();
			}
			s_tweens.Add(tween);
		}

		private void Update()
		{
			foreach (var tween in s_tweens.ToArray())
				tween.Advance(tween.m_independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
			s_tweens.RemoveAll(t => t.m_done);
		}
	}
}
