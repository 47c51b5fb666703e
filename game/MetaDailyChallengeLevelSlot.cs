/*
 * Marks one numbered slot of a challenge's level progression as inactive, active, just done with
 * animation, or done, by enabling one of four state objects.
 */
using AM;
using UnityEngine;

public class MetaDailyChallengeLevelSlot : MonoBehaviour
{
	[SerializeField] private int m_slotNumber;

	[Space]
	[SerializeField] private GameObject m_inactiveState;
	[SerializeField] private GameObject m_activeState;
	[SerializeField] private GameObject m_doneState;
	[SerializeField] private GameObject m_doneWithAnimState;

	/// <summary>
	/// All states start hidden until SetState is called.
	/// </summary>
	private void Awake()
	{
		Utils.Helpers.SetActive(m_inactiveState, false);
		Utils.Helpers.SetActive(m_activeState, false);
		Utils.Helpers.SetActive(m_doneState, false);
		Utils.Helpers.SetActive(m_doneWithAnimState, false);
	}

	public void SetState(int currentLevel, bool animate = false)
	{
		Utils.Helpers.SetActive(m_inactiveState, false);
		Utils.Helpers.SetActive(m_activeState, false);
		Utils.Helpers.SetActive(m_doneState, false);
		Utils.Helpers.SetActive(m_doneWithAnimState, false);
		
		// For slot 2, level 1 shows inactive and level 2 shows active. Level 3 shows
		// done-with-animation when animate is set and that object exists. Level 3 otherwise, or
		// any later level, shows done.
		if (currentLevel < m_slotNumber)
		{
			Utils.Helpers.SetActive(m_inactiveState, true);
		}
		else if (currentLevel == m_slotNumber)
		{
			Utils.Helpers.SetActive(m_activeState, true);
		}
		else if (currentLevel == m_slotNumber + 1 && animate && m_doneWithAnimState)
		{
			Utils.Helpers.SetActive(m_doneWithAnimState, true);
		}
		else
		{
			Utils.Helpers.SetActive(m_doneState, true);
		}
	}
}
