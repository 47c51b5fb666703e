/*
 * A component that registers music with a priority with AudioManager while it is enabled.
 */
using System;
using UnityEngine;

namespace AM.AudioSystem {
	public class AudioScene : MonoBehaviour, IComparable<AudioScene> {
		[SerializeField] private int         m_Priority;
		[SerializeField] private AudioSample m_Music;

		public int         Priority => m_Priority;
		public AudioSample Music    => m_Music;

		/// <summary>
		/// Each enable adds the scene and each disable removes it again.
		/// </summary>
		protected virtual void OnEnable() => AudioManager.AddScene(this);

		protected virtual void OnDisable() => AudioManager.RemScene(this);

		/// <inheritdoc />
		public int CompareTo(AudioScene other) => m_Priority.CompareTo(other.m_Priority);
	}
}
