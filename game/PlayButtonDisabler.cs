using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Script disables play/next buttons on main menu if all levels finished
/// </summary>
public class PlayButtonDisabler : MonoBehaviour
{
	[SerializeField] private GameObject m_playButton;
	[SerializeField] private GameObject m_disabledPlayButton;

	public IEnumerator Start()
	{
		// Waits frame by frame until the main path exists; if it never appears, the buttons are
		// never switched.
		while (MetaLevelPath.MainPath == null)
		{
			yield return null;
		}

		var mainLevelPath = MetaLevelPath.MainPath;

		if (mainLevelPath != null)
		{
			// Exactly one of the two buttons is active: the disabled one only when the path is
			// finished.
			Helpers.SetActive(m_playButton, !mainLevelPath.IsFinished);
			Helpers.SetActive(m_disabledPlayButton, mainLevelPath.IsFinished);
		}
	}
}
