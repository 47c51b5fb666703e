/*
 * Scores a hit orb for the melon mode, but only when a melon lies under that orb's field.
 */
using UnityEngine;
using System.Collections.Generic;
using M3_Utils;
using M3_Utils.Modes;

public class M3_MelonAI : M3_AIMode
{
    
    public override int EvalHittedOrb(M3_Orb orb)
    {
        M3_MelonMode melonMode = Board.GetMode<M3_MelonMode>();
        if (!melonMode.Active)
        {
            return 0;
        }
        if (!melonMode.MelonUnderField(orb.Field))
        {
            return 0;
        }
        // For example, 3 melons left gives 1000, and 2 or fewer gives 6000.
        int magic = melonMode.MelonsLeft <= 2 ? 6 : 1;
        int result = magic * 1000;
        return result;
    }

    public override int EvalSwap(M3_Swap swap, List<M3_Match> matches)
    {
        return 0;
    }
}
