using UnityEngine;
using M3_Utils;
using MetaModel;

/// <summary>
/// Tuning constants for the adaptive goal-colour help; read only by M3_ColorController, which adds
/// the goal alternative end scaled by the resulting factor.
/// </summary>
public class M3_CheatBalanceData
{
	public float m_ExtraMovesHelpFactor = 0.5f;

	// Minimal data for help statiation
	public float m_RatioDifferenceStartHelp = 0.1f;
	public float m_RatioDifferenceMaxHelp = 0.2f;

	public float m_MinHandicapRatio = 0.15f;
	public float m_MaxHandicapRatio = 0.22f;

	// Cheat level help - make it easier to win on some levels by adding color balance
	public float m_MinHelpRatio = 0.18f;
	public float m_MaxHelpRatio = 0.25f;		// Max ratio to give help
}
