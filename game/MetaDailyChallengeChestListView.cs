/*
 * Presents the daily challenge's current variant as a name key, a text material and an icon, and
 * wires a button that opens the challenge info window. Nothing is updated while there is no object
 * or no current variant.
 */
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.SceneSystem;
using AM.WindowSystem;
using MetaModel;
using TMPro;
using UnityEngine;

public class MetaDailyChallengeChestListView : MetaView<MetaDailyChallenge>
{
	[SerializeField] private LocaleText m_currentVariantName;
	[SerializeField] private LazyImage m_currentVariantIcon;
	[SerializeField] private UnityEngine.UI.Button m_interactButton;

	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();
		var obj = GetObject();
		if (obj == null || obj.CurrentVariant == null)
			return;

		if (m_currentVariantName != null)
		{
			// The variant's name is set as a locale key, not as display text.
			m_currentVariantName.key = obj.CurrentVariant.DisplayName;

			TextMeshProUGUI textMeshPro = m_currentVariantName.GetComponent<TextMeshProUGUI>();
			if (textMeshPro)
			{
				textMeshPro.fontSharedMaterial = obj.CurrentVariant.m_material;
			}
		}

		if (m_currentVariantIcon != null)
			m_currentVariantIcon.sprite = obj.CurrentVariant.Icon;

		// Listeners are cleared before one is added, so repeated object changes leave a single
		// OnInteract handler.
		m_interactButton?.onClick?.RemoveAllListeners();
		m_interactButton?.onClick?.AddListener(OnInteract);
	}
	
	private void OnInteract()
	{
		var windowManager = WindowManager.Instance;
		windowManager.OpenWindow<MetaWindow_DailyChallengeInfo>();
	}
}
