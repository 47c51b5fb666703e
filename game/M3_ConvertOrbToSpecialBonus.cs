/*
 * Fills a progress meter as special orbs are destroyed and, once it is full, launches a new
 * special orb onto the board. Each destroy event adds progress scaled by a per-turn combo boost.
 * Each board-quiet event resets the combo count, and if progress has reached 1 it empties the
 * meter and spawns the chosen special type. Subscriptions start only once the event system is
 * ready and the level allows these orbs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using PowerUp = M3_ConvertOrbToSpecialBonus.ProgressUnityEvent;
using UniRx.Async;

public class M3_ConvertOrbToSpecialBonus : MonoBehaviour
{
	public class ProgressUnityEvent : UnityEvent<float>
	{
	}

	[SerializeField]
	private System.Collections.Generic.List<float> m_comboBoost = new System.Collections.Generic.List<float>() { 1f, 1.5f };

	[SerializeField]
	private float m_progressForOneSpecialOrbDestroyed = 0.2f;

	[SerializeField]
	private float bonusOrbFlyTime = 1.2f;

	[SerializeField]
	private float bonusOrbSpawnTime = 0.3f;

	public PowerUp OnProgressChange = new PowerUp();
	public UnityEvent OnConvertOrbToSpecial;

	public M3_SpecialOrbType[] convertTypes = new M3_SpecialOrbType[]
		{
			M3_SpecialOrbType.Bomb,
			M3_SpecialOrbType.Line_Horizontal,
			M3_SpecialOrbType.Line_Vertical
		};

	public M3_SpecialOrbType nextSpecialType { get; private set; }
	public Transform bonusOrbSpawnPoint;

	private float m_progress;

	private int m_removedSpecialsInTurnCount;

	/// <summary>
	/// Capped at 1, and listeners hear only real changes, so progress past full is dropped and
	/// repeated sets stay silent.
	/// </summary>
	private float Progress
	{
		get
		{
			return m_progress;
		}
		set
		{
			value = System.Math.Min(value, 1f);

			if (value != m_progress)
			{
				m_progress = value;
				OnProgressChange.Invoke(m_progress);
			}
		}
	}

	void Awake()
	{
		// Chosen here so nextSpecialType is set before anything reads it or the first conversion
		// runs.
		SelectNextSpecialBonusType();
	}

	private IEnumerator Start()
	{
		// wait manualy before M3_EventSystem is initialized, if not it issues null reference error on Android

		System.Func<bool> initCheck = () => M3_EventSystem.Initialized;
		yield return UniTask.WaitUntil(initCheck, PlayerLoopTiming.Update).ToCoroutine();

		MetaMatch3Level meta = MetaMatch3Level.CurrentLevel;
		// A null level still subscribes; only an explicit disallow skips it.
		if (meta != null && !meta.AllowDragonSpecialOrbs)
		{
			yield break;
		}

		M3_EventSystem.OnBoardQuiet += BoardQuiet;
		M3_EventSystem.OnSpecialOrbBeforeDestroy += SpecialOrbBeforeDestroy;
	}

	void OnDestroy()
	{
		if (M3_EventSystem.Initialized)
		{
			M3_EventSystem.OnBoardQuiet -= BoardQuiet;
			M3_EventSystem.OnSpecialOrbBeforeDestroy -= SpecialOrbBeforeDestroy;
		}
	}

	private void SpecialOrbBeforeDestroy(M3_SpecialOrb special)
	{
		if (M3_Board.HasGameEnded)
		{
			return;
		}

		float comboBoost = 1f;
		if (m_comboBoost != null)
		{
			// With defaults 0.2 and {1, 1.5}, the first special in a turn adds 0.2 and later ones
			// add 0.3 each, since counts past the list reuse its last entry.
			comboBoost = m_removedSpecialsInTurnCount < m_comboBoost.Count ? m_comboBoost[m_removedSpecialsInTurnCount] : m_comboBoost[m_comboBoost.Count - 1];
		}

		Progress += m_progressForOneSpecialOrbDestroyed * comboBoost;
		m_removedSpecialsInTurnCount++;
	}

	private void BoardQuiet()
	{
		if (M3_Board.HasGameEnded)
		{
			return;
		}

		m_removedSpecialsInTurnCount = 0;

		if (Progress < 1f)
		{
			return;
		}

		Progress = 0f;

		ConvertOrbToSpecial();
	}

	private void ConvertOrbToSpecial()
	{
		StartCoroutine(M3_Board.Instance.CreateSpecialOrbOnBoard(nextSpecialType, bonusOrbSpawnPoint.position, bonusOrbFlyTime, bonusOrbSpawnTime));

		SelectNextSpecialBonusType();

		OnConvertOrbToSpecial.Invoke();
	}

	private void SelectNextSpecialBonusType()
	{
		nextSpecialType = convertTypes[AM.Rand.UniformRangeInt(0, convertTypes.Length)];
	}
}
