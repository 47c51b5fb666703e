/*
 * Holds tunable settings for one sound effect or music track, and picks a random clip and pitch
 * for each play.
 */
using System.Linq;
using UnityEngine;

namespace AM.AudioSystem {
	public class AudioSample : ScriptableObject {
		[SerializeField, Range(0f, 1f)] private float m_Volume = 1f;
		[SerializeField] private bool m_Mute;
		[SerializeField] private bool m_Loop;
		[SerializeField] private AudioClip[] m_Sources;
		[SerializeField] private float m_CoolDownTime;
		[SerializeField] private float m_MinPitch = .95f;
		[SerializeField] private float m_MaxPitch = 1.05f;

		public float Volume => m_Volume;
		public bool IsMuted => m_Mute;
		public bool IsLooped => m_Loop;
		public float CooldownTime => m_CoolDownTime;
		public AudioClip[] Clips => m_Sources;

		/// <summary>
		/// Skips null slots and sorts by a random key to choose a clip at random; returns null if
		/// no clip is set.
		/// </summary>
		public AudioClip PickClip() => m_Sources.Where((s) => s != null)
		                                        .OrderBy((s) => Rand.uniform)
		                                        .FirstOrDefault();

		/// <summary>
		/// Mathf.Lerp clamps its third argument to 0..1, so with the default 0.95..1.05 range a
		/// value of 0.5 gives pitch 1.0.
		/// </summary>
		public float PickPitch() => Mathf.Lerp(m_MinPitch, m_MaxPitch, Rand.uniform);
	}
}
