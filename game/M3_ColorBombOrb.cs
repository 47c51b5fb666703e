/*
 * Runs a colour bomb that has no colour of its own and clears orbs by colour. On its first plain
 * hit it picks the most common colour among non-busy orbs, hits each of them on a staggered
 * schedule and then schedules its own hit after them. A hit after that destroys it. Matched with a
 * coloured orb it clears that colour. Matched with another colour bomb or a paint bomb it hits
 * every non-busy orb on the board, and with any other special it passes the orbs of that special's
 * colour to HitWithChangeColorAndType.
 */
using System.Linq;

[M3_CloudConvertPermission]
public class M3_ColorBombOrb : M3_SpecialOrb
{
    public override M3_SpecialOrbType Type => M3_SpecialOrbType.ColorBomb;
    public override bool CanInstantMatch => m_firstHit;
    public override bool FishTarget => m_firstHit;

    protected M3_ColorBombView View
    {
        get { return m_view as M3_ColorBombView; }
    }

    private bool m_firstHit = true;

    /// <summary>
    /// The color argument is ignored; the orb is always created as NoneColor.
    /// </summary>
    public M3_ColorBombOrb(M3_SpecialOrbMode mode, int color, float startFreezeTime)
        : base(mode, NoneColor, startFreezeTime)
    {
    }

    protected override M3_OrbView GetPrefab()
    {
        return m_mode.GetSpecialOrbPrefab(NoneColor, M3_SpecialOrbType.ColorBomb);
    }

    public override bool CanChangeColor()
    {
        return false;
    }


    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        if (!m_firstHit)
        {
            // The hit that arrives after the first one, including the self hit scheduled at the
            // end of it, destroys the bomb.
            DestroyOrb(hitCenter);
            return;
        }

        m_firstHit = false;

        var orbs = M3_SpecialOrbHelpers.GetMostCommonColorOrbs(x => !x.Busy);

        View.SpawnAimSFXAnim();

        // Example with three targets: aims at 0.8, 0.95 and 1.1 s, target hits at 1.2, 1.35 and
        // 1.5 s, and the bomb's own hit at 1.25 s, the value of hitTime after the loop.
        const float firstHitDelay = 0.8f;
        const float hitsPeriod = 0.15f;
        float hitTime = firstHitDelay;
        foreach (var orb in orbs)
        {
            M3_Board.Instance.EventSystem.InvokeOnBeforeHitFromSpecialOrb(orb, this);
            View.AimTargetSFX(orb.Position, hitTime);
            orb.FreezeAndHit(hitTime + 0.4f, true);
            hitTime += hitsPeriod;
        }

        FreezeAndHit(hitTime, hitCenter);
    }
    
    protected override bool ProcessInstantMatch(M3_Orb orb)
    {
        // A colourless partner gives no colour to clear, so the match is left unhandled.
        if (orb.Color == NoneColor)
            return false;

        m_firstHit = false;

        // A lazy query evaluated by the foreach, so busy state is checked at that moment.
        var orbs = M3_Board.Instance.GetFieldList()
            .Where(field => field.Orb != null && field.Orb.Color == orb.Color && !field.Orb.Busy)
            .Select(field => field.Orb);

        View.SpawnAimSFXAnim();

        const float firstHitDelay = 0.8f;
        const float hitsPeriod = 0.15f;
        float hitTime = firstHitDelay;
        foreach (var orbToBeHit in orbs)
        {
            M3_Board.Instance.EventSystem.InvokeOnBeforeHitFromSpecialOrb(orbToBeHit, this);
            View.AimTargetSFX(orbToBeHit.Position, hitTime);
            orbToBeHit.FreezeAndHit(hitTime + 0.4f, true);
            hitTime += hitsPeriod;
        }

        // Adds 0.4 s, so the bomb's own hit lands 0.15 s after the last target's hit; with one
        // target that is 1.2 s for the target and 1.35 s for the bomb.
        FreezeAndHit(hitTime + 0.4f, true);

        return true;
    }

    protected override bool ProcessInstantMatch(M3_SpecialOrb special)
    {
        // Cleared first, so every branch below leaves the bomb unmatchable and no longer a fish
        // target.
        m_firstHit = false;

        {
            M3_ColorBombOrb orbBomb = special as M3_ColorBombOrb;
            if (orbBomb != null)
            {
                // The partner colour bomb is marked as spent too.
                orbBomb.m_firstHit = false;
                HitWholeBoard(false);
                return true;
            }
        }

        {
            M3_PaintBombOrb paintBomb = special as M3_PaintBombOrb;
            if (paintBomb != null)
            {
                // The paint bomb is told it is part of a whole-board hit, and the board then takes
                // hammer hits instead of plain ones.
                paintBomb.InstantMatchHittingAllBoard();
                HitWholeBoard(true);
                return true;
            }
        }

        var orbs = M3_Board.Instance.GetFieldList()
            .Where(field => field.Orb != null && field.Orb.Color == special.Color && !field.Orb.Busy)
            .Select(field => field.Orb);

        View.SpawnAimSFXAnim();

        // Fallback for any other special: the special's colour is cleared, and the callback plays
        // the aim effect for each target at its time.
        HitWithChangeColorAndType(orbs, special, special.Color, (target, time) => View.AimTargetSFX(target.Position, time));

        return true;
    }

    private void HitWholeBoard(bool hammerHit)
    {
        if (hammerHit)
            View.HammerHitWholeBoardSFX();
        else
            View.HitWholeBoardSFX();
        
        var orbs = M3_Board.Instance.GetFieldList()
            .Where(field => field.Orb != null && !field.Orb.Busy)
            .Select(field => field.Orb);
        foreach (var orb in orbs)
        {
            M3_Board.Instance.EventSystem.InvokeOnBeforeHitFromSpecialOrb(orb, this);
            // The delay grows with board distance: 1.5 s plus 0.1 s per cell, so an orb 3 columns
            // and 4 rows away is hit after 1.5 + 0.1 × 5 = 2.0 s.
            var randomDelay = 1.5f + 0.1f * (orb.Field.BoardPosition - Field.BoardPosition).magnitude;
            if (hammerHit)
                orb.FreezeAndHammerHit(randomDelay);
            else
                orb.FreezeAndHit(randomDelay, false);
        }
    }
}
