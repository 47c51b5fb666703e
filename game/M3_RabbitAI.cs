/*
 * Scores swaps for the rabbit mode by counting the rabbit-grass orbs beside the swapped fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using M3_Utils;
using M3_Utils.Modes;

public class M3_RabbitAI : M3_AIMode
{
    M3_RabbitMode m_mode;

    public override int EvalHittedOrb(M3_Orb orb)
    {
        return 0;
    }

    public override int EvalSwap(M3_Swap swap, List<M3_Match> matches)
    {
        if (m_mode == null)
        {
            // The mode is looked up once and cached in m_mode.
            m_mode = Board.GetMode<M3_RabbitMode>();
        }

        if (m_mode != null && !m_mode.Active)
        {
            return 0;
        }

        int result = 0;

        // Distinct counts a grass field touching both swap fields only once; three distinct grass
        // fields give 600.
        var fields = swap
            .Fields
            .SelectMany(f => f.Neighbours4())
            .Distinct()
            .Where(f => f.Orb is M3_RabbitGrassOrb);
        int hitedFields = fields.Count();

        result += 200 * hitedFields;

        return result;
    }
}
