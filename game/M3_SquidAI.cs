/*
 * Scores moves for squid orbs, without checking whether any mode is active. A hit orb earns 2600
 * for each squid orb reached through its field's tail links. A swap involving a squid earns 2600
 * when M3_Helpers.IsOneFieldLower holds for the squid's field against the other orb's field.
 * Otherwise the swap is scored by whether it keeps the squid on its good path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using M3_Utils;
using M3_Utils.Modes;

public class M3_SquidAI : M3_AIMode
{
    
    public override int EvalHittedOrb(M3_Orb orb)
    {
        M3_Field field = orb.Field;

        int result = 0;
        IterateThroughTailLinks(field, tail =>
        {
            if (tail.Orb != null && tail.Orb is M3_SquidOrb)
            {
                result += 2600;
            }
            return true;
        });
        return result;
    }

    public override int EvalSwap(M3_Swap swap, List<M3_Match> matches)
    {
        int result = 0;

        OrbPair swapPair = new OrbPair(swap.Orb1, swap.Orb2);
        // OrbPair finds the squid orb on whichever side of the swap holds it.
        M3_SquidOrb squidOrb = swapPair.GetOrbOfType<M3_SquidOrb>();

        if (squidOrb != null)
        {
            var otherOrb = swapPair.GetOrbOfTypeNot<M3_SquidOrb>();

            if (M3_Helpers.IsOneFieldLower(squidOrb.Field, otherOrb.Field))
            {
                result += 2600;
            }
            else
            {
                bool squidOnGoodPath = squidOrb.IsFieldOnGoodPath(squidOrb.Field);
                bool otherOnGoodPath = squidOrb.IsFieldOnGoodPath(otherOrb.Field);

                // Moving the squid off its good path onto a field that is not loses 10000; the
                // reverse gains 10000.
                if (squidOnGoodPath && !otherOnGoodPath)
                {
                    result -= 10000;
                }
                else if (!squidOnGoodPath && otherOnGoodPath)
                {
                    result += 10000;
                }
            }
        }

        return result;
    }

    private void IterateThroughTailLinks(M3_Field field, Func<M3_Field, bool> callback)
    {
        foreach (M3_LinkData link in field.TailLinks)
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
                IterateThroughTailLinks(parent, callback);
            }
        }
    }
}
