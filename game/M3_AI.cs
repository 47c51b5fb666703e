/*
 * Scores candidate swaps on a match-3 board so the game can pick a hint or an AI move. GetHintSwap
 * adds only shape and combo table scores and picks at random among the top three. GetBestSwap
 * caches the level's unfulfilled tasks, applies each swap for a moment and runs EvaluateMatches.
 * That method first marks in m_hittedOrbs every field the swap is predicted to hit: combo areas,
 * matched fields, chained special orbs and neighbour hits. It then sums match, combo, per-orb and
 * neighbourhood scores plus each M3_AIMode's terms. OrbPair and the bit-flag InstantMatchID let
 * special-orb pairings be looked up in either order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AM;
using AM.MetaSystem;
using M3_Utils;
using M3_AIspace;

/// <summary>
/// Holds up to two orbs with nulls dropped, so a pair that includes an empty field never counts as
/// a pair.
/// </summary>
public struct OrbPair
{
    private M3_Orb[] orbs;
    public OrbPair(M3_Orb orb1, M3_Orb orb2)
    {
        orbs = new M3_Orb[] { orb1, orb2 }.Where(o => o != null).ToArray();
    }

    /// <summary>
    /// Compares order-independent pair IDs, so IsPairOf&lt;M3_BombOrb, M3_LineOrb&gt; also matches
    /// a line first and a bomb second; with fewer than two orbs it is always false.
    /// </summary>
    public bool IsPairOf<T1, T2>() where T1 : M3_Orb where T2 : M3_Orb
    {
        if(orbs.Length < 2)
        {
            return false;
        }
        return M3_AI.InstantMatchID(typeof(T1), typeof(T2)) == M3_AI.InstantMatchID(orbs[0].GetType(), orbs[1].GetType());
    }

    /// <summary>
    /// Returns the first orb that is a T, or null; with T as M3_Orb any orb qualifies.
    /// </summary>
    public T GetOrbOfType<T>() where T : M3_Orb
    {
        return orbs.Where(o => o is T).FirstOrDefault() as T;
    }

    public M3_Orb GetOrbOfTypeNot<T>() where T : M3_Orb
    {
        return orbs.Where(o => !(o is T)).FirstOrDefault();
    }

    public bool ContainsFish()
    {
        return GetOrbOfType<M3_FishOrb>() != null;
    }
}

/// <summary>
/// Per-scene singleton whose per-swap fields are only meaningful during one EvaluateMatches call;
/// GetBestSwap must refresh m_levelTasks and m_fishFitsTask before anything reads them.
/// </summary>
public class M3_AI : AM.SceneSingleton<M3_AI>
{
    /// <summary>
    /// Base reward for hitting a goal orb; GetOrbGoalReward adds m_orbGoalBonus per step below
    /// m_tasksToEndZero_count that the remaining task count reaches, and floors the result at half
    /// the base.
    /// </summary>
    const int m_orbGoalBase = 300;
    const int m_tasksToEndZero_count = 15;
    const int m_orbGoalBonus = 40;
    const int m_obstacleNotGoal = 200;
    const int m_cage = 200;
    const int m_ice = 200;
    const int m_fishFitsTaskReward = 250;
    const int m_fishFitsTaskFireReward = 500;
    const int m_fishFitsTaskMultiplier = 2;
    const int m_fishFitsMatchFishReward = 3000;

    const int m_fishOrbEnding = 50;
    const int m_fishOrbNotEnding = -50;
    const int m_punishForDestroySuperOrb = -500;

    const int m_colorBombOrbsZeroReward_count = 10;
    const int m_colorBombRewardForOrb = 20;
    const int m_colorBombGoalOrbsZeroReward_count = 5;
    const int m_colorBombRewardForGoalOrb = 300;
    const int m_colorBombEnding = 50;
    const int m_colorBombNotEnding = -100;

    const int m_paintBombNotGoalZeroRewardOrbs_count = 15;
    const int m_paintBombGoalZeroRewardOrbs_count = 10;
    const int m_paintBombRewardForOrb = 50;
    const int m_paintBombRewardForGoalOrb = 300;
    const int m_paintBombEnding = 50;
    const int m_paintBombNotEnding = -1000;
    const int m_paintBombBadHit = -1000;

    public const int m_orbUnderSquid = 2600;
    public const int m_squidBadField = -10000;
    public const int m_orbOverFeatherEater = 2600;
    public const int m_melonUnderFieldReward = 1000;
    public const int m_rabbitGrassOrb = 200;
    public const int m_orbWithoutSand = 10;

    /// <summary>
    /// Fraction of the level's moves below which IsEnding holds: with 30 moves, 30 * 0.2 = 6, so a
    /// board with 6 or fewer moves left counts as ending.
    /// </summary>
    const float m_endingMultiplier = 0.2f;
    const int m_rowReward = 1;

    /// <summary>
    /// Indexed by field Index, sized width * height per swap; true where the evaluated swap is
    /// predicted to hit that field.
    /// </summary>
    private bool[] m_hittedOrbs;
    /// <summary>
    /// Fields hit directly by a match or by the swapped pair; CollectNeighbourOrbs spreads a hit
    /// from these to their four neighbours.
    /// </summary>
    private bool[] m_hitNeighbours;

    /// <summary>
    /// Extra scorers asked about every swap, every marked orb and every goal reward, so each mode
    /// added here changes all evaluations.
    /// </summary>
    private M3_AIMode[] m_modes = new M3_AIMode[] {
        new M3_SquidAI(),
        new M3_BirdsAI(),
        new M3_MelonAI(),
        new M3_FeathersAI(),
        new M3_SandAI(),
        new M3_RabbitAI()
    };

    /// <summary>
    /// Field indices of the swapped pair while a combo is scored; -1 matches no field, so {-1, -1}
    /// means no pair is excluded.
    /// </summary>
    private int[] m_instaMatchOrbs;

    /// <summary>
    /// Counts goal orbs scored so far in the current swap, so each further goal orb in the same
    /// swap earns a larger reward.
    /// </summary>
    private int m_goalOrbHittedCount = 0;
    private MetaMatch3Task[] m_levelTasks;
    /// <summary>
    /// True when an unfulfilled task is one of the kinds FishFitsToTasks lists; it boosts fish
    /// shapes, fish combos and fish orbs.
    /// </summary>
    private bool m_fishFitsTask = false;

    /// <summary>
    /// GetHintSwap and EvaluateMatch index this directly, so every shape a match can report needs
    /// an entry.
    /// </summary>
    public static Dictionary<M3_MatchShapeType, int> ShapeScores = new Dictionary<M3_MatchShapeType, int>
    {
        { M3_MatchShapeType.Shape_5, 6000 },
        { M3_MatchShapeType.Shape_4_3_T, 2550 },
        { M3_MatchShapeType.Shape_3_L, 2501 },
        { M3_MatchShapeType.Shape_3_T, 2501 },
        { M3_MatchShapeType.Shape_4, 2500 },
        { M3_MatchShapeType.Shape_3_Square, 1140 },
        { M3_MatchShapeType.Shape_Square, 1130 },
        { M3_MatchShapeType.Shape_3, 1 },
    };

    /// <summary>
    /// Distinct powers of two, so OR-ing two ids gives one key per unordered pair: BombOrb with
    /// LineOrb is 16 | 4 = 20, and LineOrb with LineOrb is 4. It must stay above
    /// InstantMatchScores, because static initializers run in textual order and that table calls
    /// InstantMatchID.
    /// </summary>
    private static Dictionary<System.Type, int> TypeIds = new Dictionary<Type, int>()
    {
        { typeof(M3_PaintBombOrb), 1 },
        { typeof(M3_ColorBombOrb), 2 },
        { typeof(M3_LineOrb), 4 },
        { typeof(M3_FishOrb), 8 },
        { typeof(M3_BombOrb), 16 },
        { typeof(M3_Orb), 32 },
    };

    /// <summary>
    /// Pairs absent here score 0 in GetInstantMatchScore; the entries with M3_Orb cover a special
    /// orb swapped with an ordinary one.
    /// </summary>
    public static Dictionary<int, int> InstantMatchScores = new Dictionary<int, int>
    {
        { InstantMatchID(typeof(M3_PaintBombOrb), typeof(M3_Orb)), 1 },

        { InstantMatchID(typeof(M3_PaintBombOrb), typeof(M3_LineOrb)), 5010 },
        { InstantMatchID(typeof(M3_PaintBombOrb), typeof(M3_FishOrb)), 5020 },
        { InstantMatchID(typeof(M3_PaintBombOrb), typeof(M3_BombOrb)), 5020 },
        { InstantMatchID(typeof(M3_PaintBombOrb), typeof(M3_ColorBombOrb)), 2030 },
        { InstantMatchID(typeof(M3_PaintBombOrb), typeof(M3_PaintBombOrb)), 5040 },

        { InstantMatchID(typeof(M3_ColorBombOrb), typeof(M3_Orb)), 1 },

        { InstantMatchID(typeof(M3_ColorBombOrb), typeof(M3_LineOrb)), 4980 },
        { InstantMatchID(typeof(M3_ColorBombOrb), typeof(M3_FishOrb)), 4990 },
        { InstantMatchID(typeof(M3_ColorBombOrb), typeof(M3_ColorBombOrb)), 2000 },
        { InstantMatchID(typeof(M3_ColorBombOrb), typeof(M3_BombOrb)), 4990 },

        { InstantMatchID(typeof(M3_LineOrb), typeof(M3_LineOrb)), 1000 },
        { InstantMatchID(typeof(M3_BombOrb), typeof(M3_LineOrb)), 4000 },
        { InstantMatchID(typeof(M3_FishOrb), typeof(M3_FishOrb)), 1090 },
        { InstantMatchID(typeof(M3_BombOrb), typeof(M3_FishOrb)), 1080 },
        { InstantMatchID(typeof(M3_LineOrb), typeof(M3_FishOrb)), 1100 },
        { InstantMatchID(typeof(M3_BombOrb), typeof(M3_BombOrb)), 4000 },
    };
    
    /// <summary>
    /// Shape_3 has no entry, so EvaluateMatch gives a plain three-in-a-row nothing; the other
    /// shapes map to the special orb whose neighbourhood is scored.
    /// </summary>
    public static Dictionary<M3_MatchShapeType, Type> ShapeToSpecialType = new Dictionary<M3_MatchShapeType, Type>
    {
        { M3_MatchShapeType.Shape_5, typeof(M3_ColorBombOrb) },
        { M3_MatchShapeType.Shape_4_3_T, typeof(M3_BombOrb) }, 
        { M3_MatchShapeType.Shape_3_L, typeof(M3_BombOrb) }, 
        { M3_MatchShapeType.Shape_3_T, typeof(M3_BombOrb) }, 
        { M3_MatchShapeType.Shape_4, typeof(M3_LineOrb) }, 
        { M3_MatchShapeType.Shape_3_Square, typeof(M3_FishOrb) }, 
        { M3_MatchShapeType.Shape_Square, typeof(M3_FishOrb) }, 
    };

    /// <summary>
    /// Both are read from the singleton board on every access, so nothing is cached between calls.
    /// </summary>
    private M3_Board Board { get { return M3_Board.Instance; } }
    private M3_SpecialOrbMode SpecialMode { get { return Board.SpecialMode; } }

    /// <summary>
    /// Types whose direct base is M3_SpecialOrb keep their own id; anything else, including M3_Orb
    /// itself and deeper subclasses, is treated as an ordinary M3_Orb.
    /// </summary>
    private static Type ValidateType(Type type)
    {
        if(type.BaseType != typeof(M3_SpecialOrb))
        {
            return typeof(M3_Orb);
        }
        return type;
    }

    /// <summary>
    /// Every type that ValidateType keeps must be a key in TypeIds, otherwise the dictionary
    /// indexer throws.
    /// </summary>
    public static int InstantMatchID(Type type1, Type type2)
    {
        return TypeIds[ValidateType(type1)] | TypeIds[ValidateType(type2)];
    }

    private int GetInstantMatchScore(M3_Swap swap)
    {
        if(SpecialMode == null || swap == null || !SpecialMode.InstantMatchValid(swap.Orbs))
        {
            return 0;
        }
        return GetInstantMatchScore(swap.Orb1.GetType(), swap.Orb2.GetType());
    }

    private int GetInstantMatchScore(Type type1, Type type2)
    {
        int result;

        if(!InstantMatchScores.TryGetValue(InstantMatchID(type1, type2), out result))
        {
            return 0;
        }

        return result;
    }

    /// <summary>
    /// Adds each match's shape score and any valid combo score to the swap's Evaluation, then picks
    /// one of the three best at random, so hints vary between equally good moves.
    /// </summary>
    public M3_Swap GetHintSwap()
    {
        var swaps = Board.GetValidSwaps(false);

        if (swaps.Count == 0)
        {
            return null;
        }

        foreach (var swap in swaps)
        {
            var matches = Board.GetMatchList(swap);
            foreach (var match in matches)
            {
                swap.Evaluation += ShapeScores[match.Shape.Type];
            }

            if(SpecialMode.InstantMatchValid(swap.Orbs))
            {
                swap.Evaluation += GetInstantMatchScore(swap.Orb1.GetType(), swap.Orb2.GetType());
            }
        }

        // Sorting by a random key shuffles the top three before First takes one; with fewer than
        // three swaps the pick is among those present.
        return swaps.OrderByDescending(s => s.Evaluation).Take(3).OrderBy(s => AM.Rand.uniform).First();
    }

    public M3_Swap GetBestSwap()
    {
        var swaps = Board.GetValidSwaps(false);

        if (swaps.Count == 0)
        {
            return null;
        }

        // Only tasks that still need progress are kept; FishFitsToTasks reads this array on the
        // next line.
        m_levelTasks = MetaMatch3Level.CurrentLevel.Tasks.Select(t => t.MetaObject as MetaMatch3Task).Where(t => t.UnfulfilledCount > 0).ToArray();
        m_fishFitsTask = FishFitsToTasks();

        foreach (var swap in swaps)
        {
            var matches = Board.GetMatchList(swap);

            // need to swop fields in order to estimate positions and neighbours for matches shaped as T*
            swap.Field1.SwapOrbs(swap.Field2);
            swap.Evaluation += EvaluateMatches(swap, matches, swaps.Count);
            // Swaps the orbs back; the two calls must stay paired so that evaluation leaves the
            // board as it found it.
            swap.Field1.SwapOrbs(swap.Field2);
        }

        // OrderByDescending is a stable sort, so shuffling first makes ties between equal
        // evaluations resolve at random.
        AM.Rand.Shuffle(swaps);
        return swaps.OrderByDescending(s => s.Evaluation).First();
    }

    /// <summary>
    /// Builds the hit map before any scoring, because EvaluateMatch, EvalHittedOrb and the
    /// neighbourhood scorers all consult OrbWasHitted.
    /// </summary>
    private int EvaluateMatches(M3_Swap swap, List<M3_Match> matches, int swapsCount)
    {
        var boardSize = Board.BoardSize;
        m_hittedOrbs = new bool[boardSize.x * boardSize.y];
        m_hitNeighbours = new bool[boardSize.x * boardSize.y];
        m_instaMatchOrbs = new int[] { -1, -1 };
        m_goalOrbHittedCount = 0;

        // Combo areas are marked first, so the fields they cover are already hit and the chained
        // special orbs in them are not expanded again when the matches are marked.
        CollectInstaMatchGems(swap);

        foreach (var match in matches)
        {
            CollectSetOfOrbs(match.MatchedFields, true);
        }
        // Neighbour hits are added after all direct hits, so a neighbour of any matched or swapped
        // field is marked.
        CollectNeighbourOrbs();

        var result = 0;
        foreach (var match in matches)
        {
            result += EvaluateMatch(swap, match);
        }

        if (SpecialMode.InstantMatchValid(swap.Orbs))
        {
            // Set only after EvaluateMatch, so the two swapped orbs skip EvalHittedSuperOrb in the
            // loop below while the combo score replaces their own effects.
            m_instaMatchOrbs = new int[] { swap.Field1.Index, swap.Field2.Index };
            result += EvalInstaMatch(swap.Orb1, swap.Orb2);
        }

        // True when every match is a plain Shape_3, and also when there are no matches.
        var only3MatchesVertical = !matches.Any(m => m.Shape.Type != M3_MatchShapeType.Shape_3);

        for (int i = 0; i < m_hittedOrbs.Length; i++)
        {
            var orb = Board.GetField(i).Orb;
            if (orb != null && m_hittedOrbs[i])
            {
                result += EvalHittedOrb(orb);
                if(only3MatchesVertical)
                {
                    // Integer division: y = 6 with 4 swaps adds 1, while any y smaller than the
                    // swap count adds 0; among plain matches, orbs higher on the board score
                    // slightly more.
                    result += orb.Field.BoardPosition.y / swapsCount;
                }
            }
        }

        result += EvalSuperOrbNeighbourhoodAfterSwap(swap);

        foreach (var mode in m_modes)
        {
            result += mode.EvalSwap(swap, matches);
        }

        return result;
    }

    /// <summary>
    /// Goal orbs take the goal reward; other obstacles take 200 plus 25 for each occupied field
    /// among their eight neighbours. Cage, ice, mode terms, special-orb terms and column connectors
    /// all add on top.
    /// </summary>
    private int EvalHittedOrb(M3_Orb orb)
    {
        if (orb == null)
        {
            return 0;
        }

        int result = 0;

        if (M3_Helpers.IsGoal(orb))
        {
            result += GetOrbGoalReward();
        }
        else if (AI_Helpers.IsObstacle(orb))
        {
            foreach (var neighbour in M3_Helpers.Neighbours8(orb.Field))
            {
                if (neighbour.Orb != null)
                {
                    result += 25;
                }
            }

            result += m_obstacleNotGoal;
        }

        if (AI_Helpers.HasCage(orb))
        {
            result += m_cage;
        }

        if (AI_Helpers.HasIce(orb))
        {
            result += m_ice;
        }

        foreach(var mode in m_modes)
        {
            result += mode.EvalHittedOrb(orb);
        }

        // The swapped pair is scored once, through EvalInstaMatch, rather than again as ordinary
        // hit special orbs.
        if (orb.Field.Index != m_instaMatchOrbs[0] && orb.Field.Index != m_instaMatchOrbs[1])
        {
            result += EvalHittedSuperOrb(orb);
        }

        result += EvalSuperOrbConnector(orb);

        return result;
    }

    private int GetOrbGoalReward()
    {
        ++m_goalOrbHittedCount;
        // With 10 task repetitions left, the first hit gives 300 + (15 - 9) * 40 = 540. With 20
        // left it gives 300 + (15 - 19) * 40 = 140, which the floor raises to 150.
        var result = m_orbGoalBase + (m_tasksToEndZero_count - (Board.GetAllTasksRepetitionCount() - m_goalOrbHittedCount)) * m_orbGoalBonus;
        result = Mathf.Max(result, m_orbGoalBase / 2);
        foreach(var mode in m_modes)
        {
            // Ratios below 1 are ignored, and the product is truncated to int after each mode.
            result = (int)(result * Math.Max(1f, mode.GetOrbGoalRewardRatio()));
        }
        return result;
    }

    /// <summary>
    /// Only shapes that create a special orb score: their shape score plus the combo value of
    /// special orbs next to Field1.
    /// </summary>
    private int EvaluateMatch(M3_Swap swap, M3_Match match)
    {
        int result = 0;
        Type superOrbType;
        if (ShapeToSpecialType.TryGetValue(match.Shape.Type, out superOrbType))
        {
            result += EvalSuperOrbNeighbourhood(swap.Field1, superOrbType);
            if(m_fishFitsTask && match.Shape.Fish)
            {
                // Assignment, not addition: the neighbourhood value is replaced by the fixed fish
                // reward.
                result = m_fishFitsMatchFishReward;
            }
            else
            {
                result += ShapeScores[match.Shape.Type];
            }
        }
        return result;
    }

    /// <summary>
    /// Marks each field as hit and optionally flags it for neighbour hits; a special orb on a newly
    /// marked field recursively marks its own area, unless collectSuperOrbs is false.
    /// </summary>
    private void CollectSetOfOrbs(IEnumerable<M3_Field> set, bool hitNeighbours, bool collectSuperOrbs = true)
    {
        foreach (var field in set)
        {
            // Stops at the first index outside the board, leaving the rest of the set unmarked.
            if(field.Index >= m_hittedOrbs.Length || field.Index < 0)
            {
                return;
            }

            // Reading the flag before setting it ends the recursion: two line orbs in each other's
            // path are each expanded once.
            var alreadyHitted = m_hittedOrbs[field.Index];
            m_hittedOrbs[field.Index] = true;

            if(hitNeighbours)
            {
                m_hitNeighbours[field.Index] = true;
            }

            //assumption: every orb that is hit by a special will be destroyed by it, so special will not hit second time
            if (collectSuperOrbs && !alreadyHitted)
            {
                CollectOrbsFromSuperOrb(field.Orb);
            }
        }
    }

    /// <summary>
    /// Line orbs mark their row or column, bombs their neighbourhood and color bombs the most
    /// common colour. Chained areas pass false for neighbour hits, so only direct matches spread
    /// neighbour damage.
    /// </summary>
    private void CollectOrbsFromSuperOrb(M3_Orb orb)
    {
        if(orb == null)
        {
            return;
        }

        if(orb is M3_LineOrb)
        {
            var fields = new List<M3_Field>();
            M3_SpecialOrbHelpers.GetLineFields(orb.Field, fields, (orb as M3_LineOrb).Vertical, true);
            CollectSetOfOrbs(fields, false);
        }
        else if(orb is M3_BombOrb)
        {
            var fields = M3_SpecialOrbHelpers.GetBombNeighboursFields(orb.Field, false);
            CollectSetOfOrbs(fields, false);
        }
        else if(orb is M3_ColorBombOrb)
        {
            CollectSetOfOrbs(M3_SpecialOrbHelpers.GetMostCommonColorOrbs(null).Select(o => o.Field), false);
        }
    }

    /// <summary>
    /// Marks only; neighbours hit this way never trigger their own special effect. Busy orbs and
    /// orbs that cannot take a neighbour hit are left unmarked.
    /// </summary>
    private void CollectNeighbourOrbs()
    {
        for (int i = 0; i < m_hitNeighbours.Length; i++)
        {
            if (m_hitNeighbours[i])
            {
                foreach (var neighbour in M3_Helpers.Neighbours4(M3_Board.Instance.GetField(i)))
                {
                    var orb = neighbour.Orb;
                    if (orb != null && AI_Helpers.CanBeHittedByNeighbour(orb) && !orb.Busy)
                    {
                        m_hittedOrbs[neighbour.Index] = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the area a valid swapped pair of special orbs would clear; nothing is marked when
    /// SpecialMode rejects the pair.
    /// </summary>
    private void CollectInstaMatchGems(M3_Swap swap)
    {
        if (!SpecialMode.InstantMatchValid(swap.Orbs))
        {
            return;
        }

        // The swapped fields are marked without expanding their own special effects, since the
        // combo area below stands in for them.
        CollectSetOfOrbs(swap.Fields, true, false);
        var field1 = swap.Field1;
        var field2 = swap.Field2;
        var orbPair = new OrbPair(swap.Field1.Orb, swap.Field2.Orb);

        if (orbPair.IsPairOf<M3_LineOrb, M3_LineOrb>())
        {
            CollectSetOfOrbs(M3_SpecialOrbHelpers.GetSingleCross(field1), false);
        }
        else if (orbPair.IsPairOf<M3_BombOrb, M3_LineOrb>())
        {
            CollectSetOfOrbs(M3_SpecialOrbHelpers.GetTripleCrossHorizontalFields(field1), false);
            CollectSetOfOrbs(M3_SpecialOrbHelpers.GetTripleCrossVerticalFields(field1), false);
        }
        else if (orbPair.IsPairOf<M3_BombOrb, M3_BombOrb>())
        {
            CollectSetOfOrbs(M3_SpecialOrbHelpers.GetBombNeighboursFields(field1, true), false);
            CollectSetOfOrbs(M3_SpecialOrbHelpers.GetBombNeighboursFields(field2, true), false);
        }
        else if(orbPair.IsPairOf<M3_ColorBombOrb, M3_Orb>()
            || orbPair.IsPairOf<M3_ColorBombOrb, M3_LineOrb>() 
            || orbPair.IsPairOf<M3_ColorBombOrb, M3_FishOrb>() 
            || orbPair.IsPairOf<M3_ColorBombOrb, M3_BombOrb>())
        {
            var color = orbPair.GetOrbOfTypeNot<M3_ColorBombOrb>().Color;
            CollectSetOfOrbs(M3_SpecialOrbHelpers.GetMostCommonColorOrbs(o => o.Color == color).Select(o => o.Field), false);
        }
        else if(orbPair.IsPairOf<M3_PaintBombOrb, M3_PaintBombOrb>()
            || orbPair.IsPairOf<M3_ColorBombOrb, M3_ColorBombOrb>()
            || orbPair.IsPairOf<M3_PaintBombOrb, M3_ColorBombOrb>())
        {
            // Board-clearing combos mark every field with collectSuperOrbs false, which avoids
            // recursing through every special orb on the board.
            CollectSetOfOrbs(Board.GetFieldList(), false, false);
        }
    }

    private int EvalHittedSuperOrb(M3_Orb orb)
    {
        if (orb is M3_PaintBombOrb)
        {
            return EvalPaintBomb(orb);
        }

        if (orb is M3_FishOrb)
        {
            return EvalFishOrb();
        }

        return 0;
    }

    /// <summary>
    /// Scores combo chances around whichever swapped orb survives unhit, checking Orb1 first; a
    /// survivor that is not a special orb, or whose MainHead field is hit, scores 0.
    /// </summary>
    private int EvalSuperOrbNeighbourhoodAfterSwap(M3_Swap swap)
    {
        M3_Orb specialOrb = null;

        if(swap.Orb1 != null && !OrbWasHitted(swap.Field1.Index))
        {
            specialOrb = swap.Orb1;
        }
        else if(swap.Orb2 != null && !OrbWasHitted(swap.Field2.Index))
        {
            specialOrb = swap.Orb2;
        }

        if(specialOrb == null || !(specialOrb is M3_SpecialOrb))
        {
            return 0;
        }

        if(specialOrb.Field.MainHead != null && OrbWasHitted(specialOrb.Field.MainHead.Index))
        {
            return 0;
        }

        return EvalSuperOrbNeighbourhood(specialOrb.Field, specialOrb.GetType());
    }

    private int EvalSuperOrbNeighbourhood(M3_Field specialField, Type superType)
    {
        var result = 0.0f;
        var fieldPos = specialField.BoardPosition;
        // Visits the four orthogonal neighbours and the centre; the centre is skipped by the
        // specialField check.
        for (int i = -1; i <= 1; ++i)
        {
            for (int j = -1; j <= 1; ++j)
            {
                if (j == 0 || i == 0)
                {
                    var field = Board.GetField(fieldPos + new Vector2Int(j, i));
                    if (field != null && field.Orb != null && field != specialField)
                    {
                        if(field.Orb is M3_SpecialOrb && !OrbWasHitted(field.Index) && !AI_Helpers.IsTrapped(field.Orb))
                        {
                            var value = GetInstantMatchScore(superType, field.Orb.GetType()) * 0.5f;
                            // Every visited neighbour has Manhattan length 1, so the factor is 1 /
                            // (1 << 0) = 1. A bomb next to an unhit line orb scores 4000 * 0.5 =
                            // 2000.
                            var neighbourhoodFactor = 1.0f / (1 << ((M3_Helpers.ManhattanLength(new Vector2Int(j, i))) - 1));

                            result += value * neighbourhoodFactor;
                        }
                    }
                }
            }
        }

        // During the ending, 2000 becomes 400.
        if(IsEnding())
        {
            result /= 5;
        }

        return (int)result;
    }

    /// <summary>
    /// Finds the nearest unhit, untrapped special orb above this orb in its column, then the
    /// nearest below. Once the hit orb clears, the two may meet, so their combo score counts,
    /// halved for each extra row between them.
    /// </summary>
    private int EvalSuperOrbConnector(M3_Orb orb)
    {
        int result = 0;
        var fieldPos = orb.Field.BoardPosition;
        Type typeAbove = null, typeBelow = null;
        M3_Field field;

        int above = fieldPos.y + 1;
        for (; above < Board.BoardSize.y; ++above)
        {
            field = Board.GetField(new Vector2Int(fieldPos.x, above));
            if (field != null && field.Orb != null
                && field.Orb is M3_SpecialOrb && !OrbWasHitted(field.Index) && !AI_Helpers.IsTrapped(field.Orb))
            {
                typeAbove = field.Orb.GetType();
                break;
            }
        }

        if (null == typeAbove)
        { 
            return 0;
        }

        int below = fieldPos.y - 1;
        for (; below >= 0; --below)
        {
            field = Board.GetField(new Vector2Int(fieldPos.x, below));
            if (field != null && field.Orb != null
                && field.Orb is M3_SpecialOrb && !OrbWasHitted(field.Index) && !AI_Helpers.IsTrapped(field.Orb))
            {
                typeBelow = field.Orb.GetType();
                break;
            }
        }

        if(null == typeBelow)
        {
            return 0;
        }

        var match = GetInstantMatchScore(typeAbove, typeBelow);
        // Orbs just above and just below give a distance of 2, so the shift is 0 and the score is
        // kept whole; a distance of 3 halves it, and integer division truncates.
        match /= Mathf.Max(1, 1<<((above - below) - 2));
        result += match;

        return result;
    }

    private bool IsEnding()
    {
        return Board.MovesLeft <= Board.MovesCount * m_endingMultiplier;
    }

    private bool OrbWasHitted(int index)
    {
        return m_hittedOrbs[index];
    }

    /// <summary>
    /// Relies on the task-type enum placing each colour's task at the colour's value plus one.
    /// </summary>
    private bool ColorIsTask(int color)
    {
        return Board.GetTaskRepetitionCount((MetaMatch3TaskType)(1 + color)) > 0;
    }

    /// <summary>
    /// Counts only non-busy orbs of the most common colour; with none, returns false with NoneColor
    /// and a count of 0.
    /// </summary>
    private bool GetMostNumerousColor(out int color, out int count)
    {
        count = 0;
        color = M3_Orb.NoneColor;

        var colorOrbs = M3_SpecialOrbHelpers.GetMostCommonColorOrbs(o => !o.Busy);
        if (!colorOrbs.Any())
        {
            return false;
        }

        count = colorOrbs.Count();
        color = colorOrbs.ElementAt(0).Color;

        return true;
    }

    private int EvalPaintBomb(M3_Orb orb)
    {
        return EvalPaintBomb(orb.Color, M3_Orb.NoneColor);
    }

    /// <summary>
    /// Estimates a paint bomb that recolours targetColor; with no target, or the bomb's own colour
    /// as target, the most numerous colour is assumed.
    /// </summary>
    private int EvalPaintBomb(int bombColor, int targetColor)
    {
        int colorOrbsCount = 0;

        if (targetColor == M3_Orb.NoneColor || bombColor == targetColor)
        {
            GetMostNumerousColor(out targetColor, out colorOrbsCount);
        }
        else
        {
            colorOrbsCount = M3_SpecialOrbHelpers.GetMostCommonColorOrbs(o => o.Color == targetColor).Count();
        }

        int result = 0;

        // Painting a task colour into a non-task colour returns the bad-hit penalty at once,
        // skipping the ending adjustment.
        if (!ColorIsTask(bombColor))
        {
            if (ColorIsTask(targetColor))
            {
                return m_paintBombBadHit;
            }

            result = (colorOrbsCount - m_paintBombNotGoalZeroRewardOrbs_count) * m_paintBombRewardForOrb;
        }
        else
        {
            result = (colorOrbsCount - m_paintBombGoalZeroRewardOrbs_count) * m_paintBombRewardForGoalOrb;
            // Task colour with 14 target orbs: (14 - 10) * 300 = 1200, raised to (14 / 2) * 300 =
            // 2100.
            result = Mathf.Max(result, (colorOrbsCount / 2) * m_paintBombRewardForGoalOrb);
        }

        // Outside the ending the -1000 outweighs small counts; the 2100 above becomes 1100.
        result += IsEnding() ? m_paintBombEnding : m_paintBombNotEnding;

        return result;
    }

    /// <summary>
    /// Starts from the table score for the pair, then adjusts it by pair kind; the fish task bonus
    /// is added last, for every pair that contains a fish.
    /// </summary>
    private int EvalInstaMatch(M3_Orb center, M3_Orb swapped)
    {
        var result = GetInstantMatchScore(center.GetType(), swapped.GetType());

        var orbPair = new OrbPair(center, swapped);

        // The score grows by the number of orbs of the other orb's colour, plus those of the
        // bomb's colour when it differs.
        if(orbPair.IsPairOf<M3_PaintBombOrb, M3_LineOrb>()
            || orbPair.IsPairOf<M3_PaintBombOrb, M3_FishOrb>()
            || orbPair.IsPairOf<M3_PaintBombOrb, M3_BombOrb>())
        {
            var bombColor = orbPair.GetOrbOfType<M3_PaintBombOrb>().Color;
            var otherColor = orbPair.GetOrbOfTypeNot<M3_PaintBombOrb>().Color;

            result += M3_SpecialOrbHelpers.GetMostCommonColorOrbs(o => o.Color == otherColor).Count();

            if (bombColor != otherColor)
            {
                result += M3_SpecialOrbHelpers.GetMostCommonColorOrbs(o => o.Color == bombColor).Count();
            }

            if (m_fishFitsTask && orbPair.ContainsFish())
            {
                result *= m_fishFitsTaskMultiplier;
            }
        }
        else if(orbPair.IsPairOf<M3_PaintBombOrb, M3_Orb>())
        {
            // A paint bomb with an ordinary orb is scored entirely by EvalPaintBomb, painting
            // toward the ordinary orb's colour.
            result = EvalPaintBomb(orbPair.GetOrbOfType<M3_PaintBombOrb>().Color, orbPair.GetOrbOfTypeNot<M3_PaintBombOrb>().Color);
        }
        else if(orbPair.IsPairOf<M3_PaintBombOrb, M3_PaintBombOrb>()
            || orbPair.IsPairOf<M3_ColorBombOrb, M3_ColorBombOrb>()
            || orbPair.IsPairOf<M3_PaintBombOrb, M3_ColorBombOrb>())
        {
            // Board-clearing combos replace the table score with -500 for every special orb on the
            // board.
            result = 0;
            foreach (var orb in Board.GetFieldList().Select(f => f.Orb).Where(o => o != null))
            {
                if (orb is M3_SpecialOrb)
                {
                    result += m_punishForDestroySuperOrb;
                }
            }
        }
        else if(orbPair.IsPairOf<M3_ColorBombOrb, M3_FishOrb>()
            || orbPair.IsPairOf<M3_LineOrb, M3_FishOrb>()
            || orbPair.IsPairOf<M3_BombOrb, M3_FishOrb>()
            || orbPair.IsPairOf<M3_FishOrb, M3_FishOrb>())
        {
            if(m_fishFitsTask)
            {
                result *= 2;
            }
        }

        // A paint bomb with a fish is doubled above and gets this bonus as well.
        if(m_fishFitsTask && orbPair.ContainsFish())
        {
            result += m_fishFitsTaskReward;
        }

        return result;
    }

    /// <summary>
    /// +50 during the ending, -50 otherwise; fish-friendly tasks add 500.
    /// </summary>
    private int EvalFishOrb()
    {
        var result = IsEnding() ? m_fishOrbEnding : m_fishOrbNotEnding;
        if(m_fishFitsTask)
        {
            result += m_fishFitsTaskFireReward;
        }
        return result;
    }

    /// <summary>
    /// True if any unfulfilled task in m_levelTasks is one of the four listed kinds; GetBestSwap
    /// must fill m_levelTasks first.
    /// </summary>
    private bool FishFitsToTasks()
    {
        foreach(var task in m_levelTasks)
        {
            if(task.TaskType == MetaMatch3TaskType.DescendSquid || task.TaskType == MetaMatch3TaskType.DestroyGrass
                || task.TaskType == MetaMatch3TaskType.FindWatermelon || task.TaskType == MetaMatch3TaskType.DestroyIce)
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Per-mechanic scorer: EvalSwap is added once per swap, EvalHittedOrb once per marked orb, and
/// GetOrbGoalReward multiplies by GetOrbGoalRewardRatio.
/// </summary>
public abstract class M3_AIMode
{
    protected M3_Board Board { get { return M3_Board.Instance; } }
    public abstract int EvalHittedOrb(M3_Orb orb);
    public abstract int EvalSwap(M3_Swap swap, List<M3_Match> matches);
    /// <summary>
    /// The default of 1 leaves goal rewards unchanged; values below 1 also have no effect, because
    /// GetOrbGoalReward clamps them to 1.
    /// </summary>
    public virtual float GetOrbGoalRewardRatio() { return 1f; }
}
