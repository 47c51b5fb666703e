using TMPro;

using UnityEngine;

namespace AM.LocaleSystem
{
	/// <summary>
	/// Shows a LocaleString on the TextMesh Pro text of its GameObject, and again each time the
	/// language changes while it is enabled (and when it is enabled again).
	/// </summary>
	public class LocaleText : MonoBehaviour
	{
		[SerializeField]
		private LocaleString m_key;

		private TMP_Text m_label;

		public LocaleString key
		{
			get { return m_key; }
			set
			{
				m_key = value;
				Refresh();
			}
		}

		/// <summary>
		/// The LocaleString's text (before TextMesh Pro reads its rich-text tags).
		/// </summary>
		public string text
		{
			get { return m_key != null ? m_key.text : string.Empty; }
		}

		private void OnEnable()
		{
			LocaleSystem.EarlyInstance.LocaleChanged += Refresh;
			Refresh();
		}

		private void OnDisable()
		{
			// On quit or restart the LocaleSystem may be gone already; it is not created again here.
			if (LocaleSystem.Instantiated) LocaleSystem.EarlyInstance.LocaleChanged -= Refresh;
		}

		private void Refresh()
		{
			if (m_label == null) m_label = GetComponent<TMP_Text>();
			if (m_label != null) m_label.text = m_key != null ? m_key.Resolve() : string.Empty;
		}
	}
}
