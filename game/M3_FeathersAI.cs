/*
 * Scores hit orbs for the feathers mode. A feather orb adds 10, and an immovable orb adds 2600 for
 * each feather-eater orb reached through its field's head links. Swap scoring is always zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using M3_Utils;
using M3_Utils.Modes;

public class M3_FeathersAI : M3_AIMode
{
    
    public override int EvalHittedOrb(M3_Orb orb)
    {
        if (!Board.GetMode<M3_FeathersMode>().Active)
        {
            return 0;
        }

        int result = 0;
        if (orb is M3_FeatherOrb)
        {
            result += 10;
        }

        M3_Field field = orb.Field;
        if (!orb.Moveable)
        {
            IterateThroughHeadLinks(field, head =>
            {
                if (head.Orb != null && head.Orb is M3_FeatherEaterOrb)
                {
                    result += 2600;
                }
                return true;
            });
        }
        return result;
    }

    public override int EvalSwap(M3_Swap swap, List<M3_Match> matches)
    {
        return 0;
    }

    private void IterateThroughHeadLinks(M3_Field field, Func<M3_Field, bool> callback)
    {
        foreach (M3_LinkData link in field.HeadLinks)
        {
            // Links with positive priority are skipped. Recursion continues while the callback
            // returns true, which the evaluator here always does.
            if (link.Priority > 0)
            {
                continue;
            }

            M3_Field parent = link.Field;
            if (callback(parent))
            {
                IterateThroughHeadLinks(parent, callback);
            }
        }
    }
}
