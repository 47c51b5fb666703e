using System;
using System.Collections.Generic;
using System.Linq;
using M3_Utils;
using MetaModel;
using UnityEngine;

/// <summary>
/// Picks the colour of each new orb from a weight list that blends start and end weights by move
/// progress, then adds majority and goal weights.
/// </summary>
public class M3_ColorController
{
	private M3_BalanceWeights m_colorBalance;
	private M3_BalanceWeights m_majorityBalance;
	private M3_BalanceWeights m_goalsBalance;

	private List<float> m_currentBalance;

	private M3_CheatBalanceData m_cheatData = new M3_CheatBalanceData();
	MetaMatch3Level m_level;

	public M3_ColorController(MetaMatch3Level level) {
		m_level = level;
	}

	/// <summary>
	/// The colour balance must load, since every later weight list is indexed by colour and sized
	/// from it.
	/// </summary>
	public void Init(M3_LevelLoader loader)
	{
		loader.GetColorBalance(out m_colorBalance.Start, out m_colorBalance.End, out m_colorBalance.AlternativeEnd);
		if (m_colorBalance.Start == null || m_colorBalance.End == null)
		{
			Debug.LogError("Could not find color balance, app will crash soon..");
			return;
		}

		loader.GetMajorityBalance(out m_majorityBalance.Start, out m_majorityBalance.End, out m_majorityBalance.AlternativeEnd);
		// With no majority data, a zeroed copy of the colour balance keeps the indexing below
		// valid and adds nothing.
		if (!m_majorityBalance.Initialized)
		{
			m_majorityBalance = m_colorBalance;
			m_majorityBalance.FillAllLists(0f);
		}

		loader.GetGoalsBalance(out m_goalsBalance.Start, out m_goalsBalance.End, out m_goalsBalance.AlternativeEnd);

		m_currentBalance = new List<float>(m_colorBalance.Start);
	}

	private void UpdateBalance()
	{
		// Progress runs from 0 on the first move to 1 when no moves are left; with 20 moves and 15
		// left it is 0.25.
		float progress = (float)(m_level.MovesCount - m_level.MovesLeft) / m_level.MovesCount;

		for (int i = 0; i < m_currentBalance.Count; i++)
		{
			m_currentBalance[i] = m_colorBalance.Start[i] * (1f - progress) + m_colorBalance.End[i] * progress;
		}

		// Colours present on the board, most frequent first, so majority weight i goes to the i-th
		// most common colour.
		IEnumerable<int> colorsOnBoard = M3_Board.Instance.GetFieldList()
			.Where(f => f.Orb != null && f.Orb.Color.IsSpecifiedColor())
			.GroupBy(f => f.Orb.Color, f => f.Orb.Color)
			.OrderByDescending(group => group.Count())
			.Select(group => group.Key);

		if (colorsOnBoard.Count() < m_currentBalance.Count)
		{
			// Missing colours are appended from the fixed range 0 to 5, so at least six colours
			// are listed for ElementAt below.
			colorsOnBoard = colorsOnBoard.Concat(Enumerable.Range(0, 6)).Distinct();
		}

		for (int i = 0; i < m_currentBalance.Count; i++)
		{
			m_currentBalance[colorsOnBoard.ElementAt(i)] +=
				m_majorityBalance.Start[i] * (1f - progress) + m_majorityBalance.End[i] * progress;
		}

		float sum = 0f;
		for (int i = 0; i < m_currentBalance.Count; i++)
		{
			// Goal weight applies only to colours whose task still needs repetitions; task types
			// are offset by one from colour indices.
			if (m_goalsBalance.Initialized && m_level.GetTaskRepetitionCount((MetaMatch3TaskType)(1 + i)) > 0)
			{
				m_currentBalance[i] +=
					m_goalsBalance.Start[i] * (1f - progress) + m_goalsBalance.End[i] * progress;
				if (m_goalsBalance.AlternativeEndActive)
				{
					m_currentBalance[i] += m_goalsBalance.AlternativeEnd[i] * GetCheatBalanceFactor(i);
				}
				// Help or handicap can push a weight below zero, so it is floored before summing.
				m_currentBalance[i] = Mathf.Max(0, m_currentBalance[i]);
			}
			sum += m_currentBalance[i];
		}

		// Normalises the weights to sum to 1 for the roulette pick in PickOrbColor.
		m_currentBalance = m_currentBalance.ConvertAll<float>(f =>  f = f / sum);
	}

	/// <summary>
	/// During the final crush the weights are skipped and every colour is equally likely.
	/// </summary>
	public int PickOrbColor(bool finalCrushStageActive)
	{
		if (finalCrushStageActive)
		{
			return M3_Board.Instance.RandomController.rand.UniformRangeInt(0, m_currentBalance.Count);
		}
		UpdateBalance();

		float rand = M3_Board.Instance.RandomController.rand.uniform;

		int result;
		// Roulette selection over the normalised weights; if rounding leaves rand above zero,
		// result ends at the last colour.
		for (result = 0; result < m_currentBalance.Count - 1; result++)
		{
			rand -= m_currentBalance[result];
			if (rand <= 0)
			{
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Returns a signed factor: positive helps a goal colour that lags behind move progress,
	/// negative holds back one that is ahead.
	/// </summary>
	private float GetCheatBalanceFactor(int color)
	{
		int movesCount = m_level.MovesCount;
		int movesLeft = m_level.MovesLeft;
		int initialCount = m_level.GetTaskInitialCount((MetaMatch3TaskType)(1 + color));
		int repetitionCount = m_level.GetTaskRepetitionCount((MetaMatch3TaskType)(1 + color));

		float result = 0f;

		float movePercent = (float)(movesCount - movesLeft) / movesCount;

		// One orb per move is the expected collection rate; with 30 orbs and 15 moves this is 2.
		float minOrbCountOnBoard = (float)initialCount / movesCount * 1f;
		// Share of the reachable goal already collected; 1 or more means the goal is done early,
		// giving a full handicap.
		float orbsPercent = (float)(initialCount - repetitionCount) / (initialCount - minOrbCountOnBoard);

		if (orbsPercent >= 1f)
		{
			result = -1f;
		}
		else if (orbsPercent <= 0f)
		{
			// Nothing collected yet: help grows with moves spent, up to 10 on the last move.
			result = movePercent * 10;
		}
		else
		{
			// Relative lag of orb progress behind move progress; 0.5 moves against 0.4 orbs gives
			// 0.25.
			float eval = movePercent / orbsPercent - 1f;

			// The help threshold shrinks as moves run out, so help starts sooner late in the
			// level.
			result = CalcFactorFromEval(eval, 
				m_cheatData.m_RatioDifferenceStartHelp * (1f - movePercent), 
				m_cheatData.m_RatioDifferenceMaxHelp);
		}

		float cap = GetCapFactor(result, color,
			m_cheatData.m_MinHandicapRatio,
			m_cheatData.m_MaxHandicapRatio,
			m_cheatData.m_MinHelpRatio,
			m_cheatData.m_MaxHelpRatio);

		float cheatFactor = result * cap;

		Debug.LogFormat("HELP_{0} {1}   #FACTOR {2}  #CAP {3} #MP {4} #OP {5}", color + 1, cheatFactor, result, cap, movePercent, orbsPercent);
		return cheatFactor;
	}

	/// <summary>
	/// Maps eval linearly from 0 at minEvalHelp to 1 at maxEvalHelp, and mirrored for negative
	/// eval; inside the threshold there is no change.
	/// </summary>
	private float CalcFactorFromEval(float eval, float minEvalHelp, float maxEvalHelp)
	{
		if (Mathf.Abs(eval) < minEvalHelp)
		{
			return 0f;
		}

		// Find parameters a, b for linear function f(x) = ax + b in point (minEvalHelp, 0) and (maxEvalHelp, 1),
		// where x is eval (ratio difference) and f(x) is factor to apply
		float a;
		float b;

		if(eval > 0f)
		{
			a = 1f / (maxEvalHelp - minEvalHelp);
			b = -minEvalHelp * a;
		}
		else
		{
			a = -1f / (minEvalHelp - maxEvalHelp);
			b = minEvalHelp * a;
		}

		return a * eval + b;
	}

	/// <summary>
	/// Scales the factor down by how common orbs of the given colour already are on the board, clamped to 0 to
	/// 1.
	/// </summary>
	private float GetCapFactor(float factor, int color, float minHandicappRatio, float maxHandicappRatio, float minHelpRatio, float maxHelpRatio)
	{
		if (factor == 0f)
		{
			return 0f;
		}

		int orbsCount = 0;
		int colorOrbsCount = 0;
		foreach (M3_Field field in M3_Board.Instance.GetFieldList())
		{
			if (field.Orb != null)
			{
				orbsCount++;
				if (field.Orb.Color.IsSpecifiedColor() && (int)field.Orb.Color == color)
				{
					colorOrbsCount++;
				}
			}
		}

		// Uses only orbs of the given colour; an empty board divides by zero.
		float ratioOnBoard = (float)colorOrbsCount / orbsCount;

		// Find parameters a, b for linear function f(x) = ax + b in point (minHandicappRatio, 0) and (maxHandicappRatio, 1) or (minHelpRatio, 1) and (maxHelpRatio, 0),
		// where x is current ratio (colorOrbsCount / orbsCount) and f(x) is factor to apply
		float a;
		float b;
		if (factor > 0f)
		{
			// Help fades from 1 at minHelpRatio to 0 at maxHelpRatio; with 0.18 and 0.25, a ratio
			// of 0.215 gives 0.5.
			maxHelpRatio = Mathf.Max(maxHelpRatio, minHelpRatio + 0.0001f); // to prevent dividing by 0
			a = -1f / (maxHelpRatio - minHelpRatio);
			b = -maxHelpRatio * a;
		}
		else
		{
			// Handicap rises from 0 at minHandicapRatio to 1 at maxHandicapRatio.
			maxHandicappRatio = Mathf.Max(maxHandicappRatio, minHandicappRatio + 0.0001f); // to prevent dividing by 0
			a = 1f / (maxHandicappRatio - minHandicappRatio);
			b = -minHandicappRatio * a;
		}

		return Mathf.Clamp(a * ratioOnBoard + b, 0, 1);
	}
}
