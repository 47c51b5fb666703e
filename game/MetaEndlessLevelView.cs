/*
 * Toggles two object groups by whether the viewed match-3 level is endless. With no level, the
 * disable group shows and the enable group hides.
 */
using AM.MetaSystem;
using UnityEngine;
using Utils;

public class MetaEndlessLevelView : MetaView<MetaMatch3Level>
{
#pragma warning disable 649
	
	[SerializeField]
	private GameObject[] m_endlessLevelEnable;
	[SerializeField]
	private GameObject[] m_endlessLevelDisable;

#pragma warning restore 649

	protected override void OnObjectChanged()
	{
		MetaMatch3Level level = GetObject();
		
		if (level == null)
		{
			Helpers.SetActive(m_endlessLevelEnable, false);
			Helpers.SetActive(m_endlessLevelDisable, true);
			return;
		}
		
		Helpers.SetActive(m_endlessLevelEnable, level.IsEndlessLevel);
		Helpers.SetActive(m_endlessLevelDisable, !level.IsEndlessLevel);
	}
}
