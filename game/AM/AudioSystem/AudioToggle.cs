/*
 * Plays one sound when the Toggle on the same object turns on, and another when it turns off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AM.AudioSystem {
	[RequireComponent(typeof(Toggle))]
	public class AudioToggle : MonoBehaviour {
		[SerializeField] private AudioSample m_SampleToggleOn;
		[SerializeField] private AudioSample m_SampleToggleOff;

		private Toggle m_Target;

		protected virtual void OnEnable() {
			// Fetched again on each enable, so the listener goes on the Toggle present at that
			// time.
			m_Target = GetComponent<Toggle>();

			if (m_Target) {
				m_Target.onValueChanged.AddListener(OnClick);
			}
		}

		protected virtual void OnDisable() {
			if (m_Target) {
				m_Target.onValueChanged.RemoveListener(OnClick);
			}

			// Cleared so a later disable does not remove the listener twice.
			m_Target = null;
		}

		/// <summary>
		/// Receives the Toggle's new value: true plays the on sample, false plays the off sample.
		/// </summary>
		protected virtual void OnClick(bool toggle) {
			if (toggle) {
				AudioManager.PlayOnce(m_SampleToggleOn);
			}
			else {
				AudioManager.PlayOnce(m_SampleToggleOff);
			}
		}
	}
}
