/*
 * Opens the match-3 level whose number is typed into an InputField: the text is parsed, then a
 * coroutine waits for MetaManager to initialize and explores the first MetaMatch3Level with that
 * number; non-numeric text or an unknown number does nothing.
 */
using System.Collections;
using System.Linq;
using AM.MetaSystem;
using UnityEngine;
using UnityEngine.UI;

public class M3_LevelSelect : MonoBehaviour
{
	[SerializeField] private InputField m_inputField;

	void Awake()
	{
		m_inputField = GetComponent<InputField>();
	}

	public void ExploreLevel(int number)
	{
		StartCoroutine(ExploreLevelCoroutine(number));
	}

	public IEnumerator ExploreLevelCoroutine(int number)
	{
		yield return AM.Singleton<MetaManager>.WaitUntilInitialized();

		var level = Meta.Instance.FindObjects<MetaMatch3Level>()
						.FirstOrDefault(l => l.Number == number);
		if (level != null)
		{
			level.Explore();
		}
	}

	public void ExploreLevelFromInput()
	{
		if (m_inputField == null)
			return;

		int level;
		if (!int.TryParse(m_inputField.text, out level))
			return;
		ExploreLevel(level);
	}
}
