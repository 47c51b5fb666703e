/*
 * Feather eater orb that climbs one field per feather it is fed and flies away at the end. It
 * registers with the feathers mode when created. WillReceiveFeather records a feather in flight,
 * and ConsumeFeather turns its arrival into a pending step. Once no feathers remain in flight and
 * the board allows moves, TryToMoveOneUp spends steps one at a time by swapping with the field in
 * the Vector2Int.down direction. The eater cannot be matched, moved, hammered, recolored or
 * targeted by fish. Ordinary hits are ignored, so only FlyAway can destroy it.
 */
using System;
using System.Collections.Generic;
using AM;
using UnityEngine;

public class M3_FeatherEaterOrb : M3_Orb
{
    readonly M3_FeathersMode m_feathersMode;
    /// <summary>
    /// Feathers announced but not yet arrived; they keep the orb Busy and count toward
    /// FieldsToMoveUp.
    /// </summary>
    readonly HashSet<M3_FeatherOrb> m_incomingFeathers = new HashSet<M3_FeatherOrb>();
    
    int m_fieldsToMoveUp = 0;
    bool m_isMoving;
    /// <summary>
    /// Set only while FlyAway runs its own Hit, which lets PerformHit pass that one hit to the base
    /// class.
    /// </summary>
    bool m_requestedHit;

    public override bool Busy => m_incomingFeathers.Count > 0 || base.Busy;

    public M3_FeatherEaterOrb(M3_FeathersMode mode, int color) : base(color)
    {
        m_feathersMode = mode;
        m_feathersMode.EaterCreated(this);
    }

    public M3_FeatherEaterOrbView View => base.View as M3_FeatherEaterOrbView;

    public override bool Moveable => false;
    protected override bool CanMatch => false;

    public override bool FishTarget => false;

    public override MetaMatch3TaskType TaskType => MetaMatch3TaskType.FeedFeathers;

    public int FieldsToMoveUp => m_fieldsToMoveUp + m_incomingFeathers.Count;

    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        if (m_requestedHit)
            base.PerformHit(hitCenter, ref consumeHit);

    }

    public override bool IsHammerTarget()
    {
        return false;
    }

    protected override M3_OrbView GetPrefab() => m_feathersMode.GetEaterPrefab();

    protected override void BeforeDestroy()
    {
        m_feathersMode.EaterDestroyed(this);
    }

    /// <summary>
    /// A caged eater refuses feathers. Otherwise it walks movesToDo + 1 fields downward, and each
    /// must exist, keep an orb and hold no immovable orb. With 1 incoming and 1 pending, that is 3
    /// fields.
    /// </summary>
    public bool CanAcceptFeather()
    {
        var fieldOverlay = Field.Overlay;
        if (fieldOverlay != null && fieldOverlay is M3_Cage)
            return false;

        var movesToDo = m_incomingFeathers.Count + m_fieldsToMoveUp;
        var field = Field;
        for (int i = 0; i <= movesToDo; i++)
        {
            field = field.GetFieldOffset(Vector2Int.down);
            if (field == null || !field.CanKeepOrb || field.Orb != null && !field.Orb.Moveable)
                return false;
        }

        return true;
    }

    public void WillReceiveFeather(M3_FeatherOrb orb)
    {
        // Checked before adding, so the extra field examined covers the step this new feather will
        // add.
        var canAcceptAtArrive = CanAcceptFeather();
        m_incomingFeathers.Add(orb);
        View?.OnWillReceiveFeather(canAcceptAtArrive);
    }

    public void ConsumeFeather(M3_FeatherOrb orb)
    {
        // Feathers never announced are ignored, so an unexpected arrival adds no step.
        if (m_incomingFeathers.Remove(orb))
        {
            m_fieldsToMoveUp++;
            View?.OnReceivedFeather(m_incomingFeathers.Count, m_fieldsToMoveUp);
            // Movement starts only after the last feather in flight lands.
            if (M3_Board.Instance.CanMakeMove && m_incomingFeathers.Count == 0)
                TryToMoveOneUp();
        }
    }
    
    public bool TryToMoveOneUp()
    {
        // Nothing left to do ends the moving state and notifies the view once.
        if (m_fieldsToMoveUp == 0)
        {
            if (m_isMoving)
            {
                m_isMoving = false;
                View?.OnWillFinishMovingUp();
            }
            return false;
        }

        var field = Field.GetFieldOffset(Vector2Int.down);
        var orb = field?.Orb;
        var orbIsCage = orb != null && !orb.Moveable;
        // A blocked path discards all pending steps, not just this one.
        if (field == null || orbIsCage || !field.CanKeepOrb)
        {
            m_fieldsToMoveUp = 0;
            if (m_isMoving)
            {
                m_isMoving = false;
                View?.OnWillFinishMovingUp();
            }
            if (orbIsCage)
                View?.OnBlocked(orb);
            return false;
        }

        if (!m_isMoving)
        {
            m_isMoving = true;
            View?.OnWillStartMovingUp(m_fieldsToMoveUp);
        }

        m_fieldsToMoveUp--;
        // The field below becomes the swap target, so the eater moves there while that field's orb
        // moves into the eater's old place.
        var swap = new M3_Swap(Field, field);
        PerformUncoditionalSwap(swap);
        return true;
    }

    /// <summary>
    /// Both orbs are frozen while they fly 0.2 s to each other's positions. The other field may be
    /// empty, hence the null checks on o2. Field contents swap only after the eater's flight
    /// completes.
    /// </summary>
    void PerformUncoditionalSwap(M3_Swap swap)
    {
        var o1 = swap.Orb1;
        var o2 = swap.Orb2;
        var f1 = swap.Field1;
        var f2 = swap.Field2;
        
        o1.Freeze();
        o2?.Freeze();
        o2?.FlyTo(f1.WorldPosition, 0.2f);
        
        Action unfreeze = () =>
        {
            o1.Unfreeze();
            o2?.Unfreeze();
        };
        FlyTo(f2.WorldPosition, 0.2f, true, () =>
        {
            if (f1 == null || f2 == null)
            {
                Debug.LogError("Orb was destroyed during swap");
                unfreeze();
                return;
            }

            unfreeze();
            f1.SwapOrbs(f2);
        });
    }

    void FlyAway()
    {
        View?.OnWillBeDestroyed();
        m_requestedHit = true;
        // DisposableAction clears the flag when the using block ends, so only this Hit gets
        // through.
        using (new DisposableAction(() => m_requestedHit = false))
            Hit(false);
    }
    
    public void TryToFlyAway()
    {
        if (Field == null)
            return;

        var below = Field.GetFieldOffset(Vector2Int.down);
        // Flies away on a start field, or when the field below exists but cannot keep an orb.
        if (Field.StartField || (below != null && !below.CanKeepOrb))
            FlyAway();
    }

    public override bool CanChangeColor()
    {
        return false;
    }
}
