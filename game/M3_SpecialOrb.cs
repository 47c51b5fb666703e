/*
 * Base for special orbs. It stores the mode used to build prefabs and new orbs, freezes the orb
 * for its start time on creation, and reports destruction through the event system. InstantMatch
 * checks that both participants allow instant matching, then dispatches to the subclass overload
 * for a special partner or a plain orb. The shared hit helpers raise a before-hit event for each
 * affected orb first, then schedule field hits or conversions with delays that grow with distance
 * or with order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class M3_SpecialOrb : M3_Orb
{
    public abstract M3_SpecialOrbType Type { get; }
    protected M3_SpecialOrbMode m_mode;

    protected abstract bool ProcessInstantMatch(M3_SpecialOrb special);
    protected abstract bool ProcessInstantMatch(M3_Orb orb);
    
    public abstract bool CanInstantMatch { get; }
    public override int FishPriority => M3_FishOrb.SpecialOrbPriority;

    public bool CreatedAsPowerup { get; set; }

    public M3_SpecialOrb(M3_SpecialOrbMode mode, int color, float startFreezeTime) : base(color)
    {
        m_mode = mode;
        Freeze(startFreezeTime);
    }

    public override M3_OrbView CreateView()
    {
        var view = (M3_SpecialOrbView)base.CreateView();
        view.CreatedAsPowerup = CreatedAsPowerup;

        return view;
    }

    protected override void BeforeDestroy()
    {
        M3_EventSystem.Instance.InvokeOnSpecialOrbBeforeDestroy(this);
    }
    
    /// <summary>
    /// A non-null special partner takes precedence, and orb is used only when special is null.
    /// Returns false with no side effects if either side refuses.
    /// </summary>
    public bool InstantMatch(M3_SpecialOrb special, M3_Orb orb)
    {
        if (!CanInstantMatch)
            return false;

        if (special != null)
        {
            if(!special.CanInstantMatch)
                return false;
            
            return ProcessInstantMatch(special);
        }

        return ProcessInstantMatch(orb);
    }

    protected void HitFields(List<M3_Field> fields)
    {
        HitFields(fields, Field, 0);
    }

    /// <summary>
    /// Before-hit events for all orbs are raised first. Each field is then hit after delay plus
    /// 0.05 s per step of Manhattan distance from centralField, so a field 3 columns right and 1
    /// row up gets delay + 0.2 s.
    /// </summary>
    protected void HitFields(IEnumerable<M3_Field> fields, M3_Field centralField, float delay)
    {
        OnWillHitFields(fields);

        foreach (var field in fields)
        {
            float additionalDelay =
                0.05f * M3_Utils.M3_Helpers.ManhattanLength(field.BoardPosition - centralField.BoardPosition);
            field.HitDelay(delay + additionalDelay);
        }
    }

    /// <summary>
    /// Non-ordinary targets are dropped. Each target is converted at time + 0.4 s into a new
    /// special of the partner's type in the given colour, and the new orb's freeze-and-hit is
    /// scheduled at time. With 3 targets, maxTime is 0.8 + 3 × 0.15 = 1.25 s and the times run 0.8,
    /// 0.95 and 1.1 s. This orb then hits at 1.25 s and the partner at 1.875 s.
    /// </summary>
    protected void HitWithChangeColorAndType(IEnumerable<M3_Orb> targetOrbs, M3_SpecialOrb special, int color,
        Action<M3_Orb, float> callback)
    {
        targetOrbs = targetOrbs.Where(orb => orb.OrdinaryOrb);
        float time = .8f;
        float ATime = .15f;
        float maxTime = time + targetOrbs.Count() * ATime;
        foreach (var orb in targetOrbs)
        {
            var orbData = m_mode.CreateOrb(color, special.Type);

            float orbDataDisplayTime = time + 0.4f;

            M3_Board.Instance.EventSystem.InvokeOnBeforeHitFromSpecialOrb(orb, this);
            orb.FreezeAndConvertToOrb(orbDataDisplayTime, orbData);
            
            M3_EventSystem.Instance.InvokeOnCollectPowerGold(orbData, orbDataDisplayTime);
            
            M3_Board.Instance.StartDelayedAction(time, () =>
            {
                M3_Board.Instance.EventSystem.InvokeOnBeforeHitFromSpecialOrb(orbData, this);
                orbData.FreezeAndHit(maxTime);
            },this);
            callback(orb, time);
            time += ATime;
        }

        special.FreezeAndHit(maxTime * 1.5f);
        FreezeAndHit(time);
    }

    /// <summary>
    /// A separate pooled view flies to the HUD, while the orb's own view only has its sprite
    /// hidden.
    /// </summary>
    public override void FlyToHUD(Vector2 position, Action onEndAction)
    {
        M3_OrbPool.Instance.CreateOrbView(this).FlyToHUD(position, onEndAction);

        if (m_view != null)
            (m_view as M3_SpecialOrbView).SetSpriteActive(false);
    }

    /// <summary>
    /// The current view is detached and destroyed before the base conversion, so the old special
    /// graphic is not left behind.
    /// </summary>
    public override void ConvertToOrb(M3_Orb orb)
    {
        var view = ReleaseView();
        if(view != null)
            view.DestroyView();
        base.ConvertToOrb(orb);
    }
    
    private void OnWillHitFields(IEnumerable<M3_Field> fields)
    {
        if(fields == null)
            return;
        OnWillHitOrbs(fields.Select(f=>f.Orb));
    }

    /// <summary>
    /// Null orbs from empty fields are skipped, and nothing is raised when no board instance
    /// exists.
    /// </summary>
    private void OnWillHitOrbs(IEnumerable<M3_Orb> orbs)
    {
        if (orbs == null)
            return;

        var board = M3_Board.Instance;
        if (board == null)
            return;
            
        foreach (var orb in orbs)
        {
            if(orb == null)
                continue;
            board.EventSystem.InvokeOnBeforeHitFromSpecialOrb(orb,this);
        }
    }
}
