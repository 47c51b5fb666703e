/*
 * Plays the HUD coin and moves effects after a won level that ends in a final cascade. When the
 * game finishes, it seeds the coin count from the level path rewards, shows the coin counter and
 * the final popup, and subscribes to the cascade events. Each destroyed special orb adds a bonus
 * coin, which is counted at once or after a coin flies to the counter. Each converted move lowers
 * MovesLeft and sends an effect from the moves label to the orb. Skipping the cascade freezes
 * these values and recomputes the label from the stored rewards.
 */
using AM;
using AM.AudioSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using TMPro;
using Utils;
using System.Collections;
using M3_Utils;

[RequireComponent(typeof(MetaMatch3LevelView))]
public class M3_HudSfx : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI m_movesLabel;
	[SerializeField] TextMeshProUGUI m_coinsLabel;
	[SerializeField] GameObject m_coinObject;
	[SerializeField] GameObject m_coinFlightFX;
	[SerializeField] AudioSample m_coinFlightSound;
	[SerializeField] GameObject m_finalCrushFX;
	[SerializeField] AudioSample m_finalCrushSound;
	[Header("Final Text")]
	[SerializeField] M3_TextPopup m_finalPopup;

	MetaMatch3LevelView m_levelView;
	int m_coinCount;
	bool m_freezeValues;

	MetaLevelPathView LevelPathView => m_levelView.LevelPathView;

	IEnumerator Start()
	{
		m_levelView = GetComponent<MetaMatch3LevelView>();

		// Subscribing waits until M3_EventSystem reports Initialized, and OnDestroy checks the
		// same flag before unsubscribing.
		yield return UniTask.WaitUntil(() => M3_EventSystem.Initialized).ToCoroutine();

		M3_EventSystem.OnGameFinished += M3GameFinished;
	}

	void OnDestroy()
	{
		if (M3_EventSystem.Initialized)
		{
			M3_EventSystem.OnGameFinished -= M3GameFinished;
			// These three handlers are attached only in M3GameFinished, yet they are removed here
			// in every case.
			M3_EventSystem.OnSpecialOrbBeforeDestroy -= SpecialOrbDestroyed;
			M3_EventSystem.OnConvertMoveToSpecialOrb -= ConvertMoveToSpecialOrb;
			M3_EventSystem.OnFinalCascadeSkip -= FreezeValues;
		}
	}

	private void M3GameFinished(bool win, bool finalCascade)
	{
		// Only a win that ends in a final cascade plays these effects.
		if (!win || !finalCascade)
		{
			return;
		}

		MetaLevelPath levelPath = LevelPathView.GetObject();
		// For example, CoinsReward 50 plus BonusCoinsReward 0 gives a starting count of 50.
		m_coinCount = levelPath.CoinsReward + levelPath.BonusCoinsReward;
		DelayedUpdateCoinsLabel();

		M3_EventSystem.OnSpecialOrbBeforeDestroy += SpecialOrbDestroyed;
		M3_EventSystem.OnConvertMoveToSpecialOrb += ConvertMoveToSpecialOrb;
		M3_EventSystem.OnFinalCascadeSkip += FreezeValues;

		if (m_coinObject != null)
		{
			// Delayed 3.4 s, then scaled to 1 over 0.5 s.
			m_coinObject.transform.DOScale(1, 0.5f).SetDelay(0.1f + 3.3f);
		}
		if (m_coinsLabel != null)
		{
			m_coinsLabel.transform.DOScale(1, 0.5f).SetDelay(0.1f + 3.3f);
		}
		if (m_finalPopup != null)
		{
			StartCoroutine(m_finalPopup.PlayTextPopup());
		}
	}

	void FreezeValues()
	{
		m_freezeValues = true;
		DelayedUpdateCoinsLabel();
	}

	void SpecialOrbDestroyed(M3_SpecialOrb orb)
	{
		MetaLevelPath levelPath = LevelPathView.GetObject();
		// After a freeze the reward stays fixed, but the coin flight below still plays.
		if (!m_freezeValues)
		{
			levelPath.BonusCoinsReward++;
		}

		if (m_coinObject)
		{
			// With a counter object, the count rises only when the flying coin lands; without one,
			// it rises at once.
			StartCoroutine(SpecialOrbDestroyedCoroutine(orb.Position));
		}
		else if (!m_freezeValues)
		{
			m_coinCount++;
			UpdateCoinsLabel();
		}
	}

	IEnumerator SpecialOrbDestroyedCoroutine(Vector2 startPos)
	{
		GameObject flightFX = Instantiate(m_coinFlightFX, m_coinObject.transform);
		flightFX.transform.position = startPos;
		Image coin = flightFX.GetComponentInChildren<Image>();
		Utils.Helpers.SetActive(flightFX, true);
		Vector2 distance = (Vector2)m_coinObject.transform.position - startPos;
		// A random vertical detour of 100 units runs out and back over 1 s through the yoyo loop.
		// It is blended with the 1 s straight move, so the path arcs but still ends on the
		// counter.
		Vector2 upMove = new Vector2(0, Rand.uniform > 0.5 ? 100f : -100f);

		flightFX.SetParticlesActive(true);
		M3_LowPriorityAudio.TryPlayOnce(m_coinFlightSound);
		// Flips the coin upside down and back once, for a spinning look.
		coin.transform.DOScaleY(-1, 0.5f).SetLoops(2, LoopType.Yoyo);
		flightFX.transform.DOBlendableMoveBy(upMove, 0.5f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);

		yield return flightFX.transform.DOBlendableMoveBy(distance, 1f).SetEase(Ease.InCubic).WaitForCompletion();

		if (!m_freezeValues)
		{
			m_coinCount++;
			UpdateCoinsLabel();
		}
		// The coin hides on arrival, and its particles get another 0.5 s before the object is
		// destroyed.
		Utils.Helpers.SetActive(coin.gameObject, false);

		yield return new WaitForSeconds(0.5f);
		flightFX.DestroySelf();
	}

	void ConvertMoveToSpecialOrb(System.Func<float, Vector2> getSpecialOrbPosition)
	{
		if (!m_freezeValues)
		{
			// MovesLeft on the level model drops by one for each converted move until the values
			// freeze.
			MetaMatch3Level level = m_levelView.GetObject();
			level.MovesLeft--;
		}

		float scale = 1;
		Vector2 endPos = getSpecialOrbPosition(scale);
		if (m_movesLabel)
		{
			StartCoroutine(ConvertMoveToSpecialOrbCoroutine(endPos));
		}
	}

	IEnumerator ConvertMoveToSpecialOrbCoroutine(Vector2 endPos)
	{
		GameObject flightFX = Instantiate(m_finalCrushFX, m_movesLabel.transform);
		Utils.Helpers.SetActive(flightFX, true);
		// Measured from the moves label to the orb, so the blended move ends on the orb while the
		// same ±100 detour is applied along the way.
		Vector2 distance = (Vector2)endPos - (Vector2)m_movesLabel.transform.position;
		Vector2 upMove = new Vector2(0, Rand.uniform > 0.5 ? 100f : -100f);

		flightFX.SetParticlesActive(true);
		M3_LowPriorityAudio.TryPlayOnce(m_finalCrushSound);
		flightFX.transform.DOBlendableMoveBy(upMove, 0.5f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);

		yield return flightFX.transform.DOBlendableMoveBy(distance, 1f).SetEase(Ease.InCubic).WaitForCompletion();

		yield return new WaitForSeconds(0.5f);
		flightFX.DestroySelf();
	}

	public void UpdateCoinsLabel()
	{
		// The label is written only while a level path exists.
		if (LevelPathView.GetObject() != null)
		{
			Utils.Helpers.SetText(m_coinsLabel, m_coinCount.ToString());
		}
	}

	void DelayedUpdateCoinsLabel()
	{
		StartCoroutine(DelayedUpdateCoinsLabelCoroutine());
	}

	IEnumerator DelayedUpdateCoinsLabelCoroutine()
	{
		// Runs a frame later and overwrites m_coinCount with the stored rewards, so after a freeze
		// the label shows CoinsReward plus BonusCoinsReward, not the running count.
		yield return null;
		var levelPath = LevelPathView.GetObject();
		if (levelPath != null)
		{
			m_coinCount = levelPath.CoinsReward + levelPath.BonusCoinsReward;
			Utils.Helpers.SetText(m_coinsLabel, m_coinCount.ToString());
		}
	}
}
