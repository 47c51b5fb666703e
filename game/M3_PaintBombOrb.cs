/*
 * A paint bomb that recolours orbs to its own colour instead of clearing them, acting in two
 * stages tracked by m_firstHit. The first hit, or an instant match, picks a group of changeable
 * orbs, animates paint onto each in turn and then schedules a hit on itself. A later hit simply
 * destroys it. While m_firstHit is true it can instant match and be targeted by fish. It never
 * matches normally and never takes a new colour.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

[M3_CloudConvertPermission]
public class M3_PaintBombOrb : M3_SpecialOrb
{
    public override M3_SpecialOrbType Type => M3_SpecialOrbType.PaintBomb;
    public override bool CanInstantMatch => m_firstHit;
    public override bool FishTarget => m_firstHit;

    protected M3_PaintBombOrbView View => m_view as M3_PaintBombOrbView;

    /// <summary>
    /// True until the paint effect is used. It is cleared by the first PerformHit, by instant
    /// matches with specials or with differently coloured orbs, and by InstantMatchHittingAllBoard.
    /// </summary>
    private bool m_firstHit = true;

    public M3_PaintBombOrb(M3_SpecialOrbMode mode, int color, float startFreezeTime) : base(mode, color,
        startFreezeTime)
    {
    }

    protected override M3_OrbView GetPrefab()
    {
        return m_mode.GetSpecialOrbPrefab(Color, M3_SpecialOrbType.PaintBomb);
    }

    protected override bool CanMatch => false;

    public override bool CanChangeColor()
    {
        return false;
    }

    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        if (!m_firstHit)
        {
            DestroyOrb(hitCenter);
            return;
        }

        m_firstHit = false;
        ChangeOrbsColor(
            M3_SpecialOrbHelpers.GetMostCommonColorOrbs(orb => orb.Color != Color && orb.CanChangeColor()));
    }

    protected override bool ProcessInstantMatch(M3_SpecialOrb special)
    {
        if (special is M3_ColorBombOrb)
            return false;

        // Two paint bombs: the partner is marked spent and hit, and every changeable orb not
        // already in this bomb's colour is repainted.
        if (special is M3_PaintBombOrb)
        {
            (special as M3_PaintBombOrb).InstantMatchHittingAllBoard();
            special.FreezeAndHit();

            var targetOrbs = M3_Board.Instance.GetFieldList().Where(field =>
                    field.Orb != null && field.Orb.Color != Color && field.Orb.CanChangeColor())
                .Select(field => field.Orb);
            ChangeOrbsColor(targetOrbs);
        }
        else
        {
            int mostCommonColor = M3_Orb.UndefinedColor;

            // When the partner shares this bomb's colour, a second colour is added: the most
            // common other colour on the board. Otherwise mostCommonColor stays UndefinedColor.
            if (special.Color == Color)
            {
                var orbs = M3_SpecialOrbHelpers.GetMostCommonColorOrbs(o => o.Color != Color);
                if (orbs.Count() > 0)
                    mostCommonColor = orbs.ElementAt(0).Color;
            }

            // Because && binds tighter than ||, orbs already in this colour are taken without the
            // CanChangeColor check, while orbs in the partner's colour or the most common colour
            // must pass it. HitWithChangeColorAndType then keeps only ordinary orbs and turns each
            // into a special of the partner's type.
            var targetOrbs = M3_Board.Instance.GetFieldList()
                .Where(field => field.Orb != null &&
                                (field.Orb.Color == Color ||
                                 (field.Orb.Color == special.Color || field.Orb.Color == mostCommonColor) &&
                                 field.Orb.CanChangeColor()))
                .Select(field => field.Orb);

            View.SpawnAimSFXAnim();
            HitWithChangeColorAndType(targetOrbs, special, Color,
                (target, time) => { View.PaintTargetSFX(target.Position, time); });
        }

        m_firstHit = false;
        return true;
    }

    protected override bool ProcessInstantMatch(M3_Orb orb)
    {
        if (orb.Color == NoneColor)
            return false;

        // A swap with a same-coloured orb only hits this bomb's field and does not repaint a
        // chosen colour here.
        if (orb.Color == Color)
        {
            Field.Hit(true);
            return true;
        }

        m_firstHit = false;
        // The filter accepts only the swapped orb's colour, so the "most common" pick is that
        // colour and every changeable orb of it is repainted.
        ChangeOrbsColor(
            M3_SpecialOrbHelpers.GetMostCommonColorOrbs(o => o.Color == orb.Color && o.CanChangeColor()));
        return true;
    }

    /// <summary>
    /// Paint starts at 0.8 s and each later orb is 0.04 s after the previous one; each orb receives
    /// its paint time + 0.7 and maxTime. With 5 targets, paint runs from 0.80 to 0.96 s, colour
    /// times run from 1.50 to 1.66 s, maxTime is 2.10 s and the bomb hits itself at 1.00 s.
    /// targetOrbs is enumerated twice, so a lazy query runs once for the count and again for the
    /// loop.
    /// </summary>
    private void ChangeOrbsColor(IEnumerable<M3_Orb> targetOrbs)
    {
        View.SpawnAimSFXAnim();
        float time = 0.8f;
        float ATime = 0.04f;
        float maxTime = time + 1.1f + targetOrbs.Count() * ATime;
        foreach (var orb in targetOrbs)
        {
            View.PaintTargetSFX(orb.Position, time);
            orb.FreezeAndChangeColor(time + 0.7f, maxTime, Color, this);
            time += ATime;
        }
        FreezeAndHit(time);
    }

    /// <summary>
    /// Marks the bomb spent and sets the view flag for the combined animation. The caller issues
    /// the hit separately.
    /// </summary>
    public void InstantMatchHittingAllBoard()
    {
        m_firstHit = false;
        View.m_instantMatchWithColorBombAnim = true;

    }
}
