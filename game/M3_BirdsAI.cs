/*
 * Weights orb goal rewards for the birds mode, while swaps and hit orbs score nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using M3_Utils;
using M3_Utils.Modes;

public class M3_BirdsAI : M3_AIMode
{
    
    public override int EvalHittedOrb(M3_Orb orb)
    {
        return 0;
    }

    public override int EvalSwap(M3_Swap swap, List<M3_Match> matches)
    {
        return 0;
    }

    public override float GetOrbGoalRewardRatio()
    {
        float rewardRatio = 1f;
        if (Board.GetMode<M3_BirdsMode>().Active)
        {
            // Example: board width 9 with 3 bird columns gives 3, and MaxBirdsCount 8 multiplies
            // that by 3 for 9. A maximum of 10 or more multiplies by 1.
            rewardRatio = (float) Board.BoardSize.x / Board.GetMode<M3_BirdsMode>().BirdColumnsCount;
            rewardRatio *= Mathf.Max(1, -Board.GetMode<M3_BirdsMode>().MaxBirdsCount + 11);
        }
        return rewardRatio;
    }
}
