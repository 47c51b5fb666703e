/*
 * Scores swaps for the sand mode from the fields their matches cover.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using M3_Utils;
using M3_Utils.Modes;

public class M3_SandAI : M3_AIMode
{
    M3_SandMode m_mode;

    public override int EvalHittedOrb(M3_Orb orb)
    {
        return 0;
    }

    public override int EvalSwap(M3_Swap swap, List<M3_Match> matches)
    {
        if (m_mode == null)
        {
            m_mode = Board.GetMode<M3_SandMode>();
        }

        if (m_mode != null && !m_mode.Active)
        {
            return 0;
        }

        // The counts are summed over every match the swap makes.
        int sandMatches = 0;
        int noSandMatches = 0;
        foreach (var m in matches)
        {
            int curSandMatches = m.MatchedFields.Count(f => f.Underlay is M3_SandUnderlay);
            sandMatches += curSandMatches;
            noSandMatches += (m.MatchedFields.Count - curSandMatches);
        }

        // Only mixed matches score, and all-sand or sand-free results give 0. Otherwise each
        // matched field without sand scores 10, so 2 sand and 3 plain fields give 30.
        if (sandMatches == 0)
        {
            return 0;
        }

        if (noSandMatches == 0)
        {
            return 0;
        }

        return noSandMatches * 10;
    }
}
