/*
 * Runs a fish orb that flies to a chosen orb and hits it. GetTarget adds up fish priority from the
 * orb, its field's underlay and overlay and the board, then picks at random among the highest
 * scorers; the constants at the end are those priority values. On the first hit the fish releases
 * its view to fly at the target and hits its own field, and with double fish enabled an extra fish
 * view flies as well. A fish-and-fish match sends extra fish and hits both fields. A match with a
 * bomb or line orb makes that orb fly to the target and explode there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[M3_CloudConvertPermission]
public class M3_FishOrb : M3_SpecialOrb
{
    public override M3_SpecialOrbType Type => M3_SpecialOrbType.Fish;
    public override bool CanInstantMatch => true;

    protected M3_FishOrbView View
    {
        get { return m_view as M3_FishOrbView; }
    }

    private bool m_firstHit = true;

    public M3_FishOrb(M3_SpecialOrbMode mode, int color, float startFreezeTime)
        : base(mode, color, startFreezeTime)
    {
    }

    /// <summary>
    /// A fish orb can still be picked by another fish if its summed priority is above zero.
    /// </summary>
    public override bool FishTarget { get { return false; } }

    protected override M3_OrbView GetPrefab()
    {
        return m_mode.GetSpecialOrbPrefab(Color, M3_SpecialOrbType.Fish);
    }

    private M3_Orb GetTarget(bool excludeSpecials = false)
    {
        IEnumerable<M3_Field> fishableFields =
            M3_Board.Instance.GetFieldList()
                .Where(field => field.Orb != null && !field.Orb.Busy && field.Orb != this);

        // Count() runs the query; an empty board logs a warning and yields no target.
        if (fishableFields.Count() == 0)
        {
            Debug.LogWarning("Fish: can't find orb target");
            return null;
        }

        int highestPriority = 0;
        List<M3_Orb> orbs = new List<M3_Orb>();
        foreach (var field in fishableFields)
        {
            int priority = field.Orb.FishPriority;
            priority += field.Underlay != null ? field.Underlay.FishPriority : 0;
            priority += field.Overlay != null ? field.Overlay.FishPriority : 0;
            priority += M3_Board.Instance.GetFishPriority(field.Orb);

            // Orbs scoring zero are kept only if they are fish targets themselves, and they then
            // compete at priority 0.
            if (priority == 0 && !field.Orb.FishTarget)
                continue;

            // With excludeSpecials, specials scoring at most SpecialOrbPriority are skipped, so a
            // carried bomb or line only lands on a special that scores above zero.
            if (excludeSpecials && field.Orb is M3_SpecialOrb &&
                priority <= SpecialOrbPriority)
                continue;

            // Example: scores 60, 100, 100 give one entry after the 60, then a cleared list at the
            // first 100, ending with both 100 orbs to choose from.
            if (priority > highestPriority)
            {
                highestPriority = priority;
                orbs.Clear();
            }

            if (priority >= highestPriority)
                orbs.Add(field.Orb);
        }

        if (orbs.Count == 0)
            return null;

        return orbs[M3_Board.Instance.RandomController.rand.UniformRangeInt(0, orbs.Count())];
    }

    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        // Later hits fall back to the base handling.
        if (!m_firstHit)
        {
            base.PerformHit(hitCenter, ref consumeHit);
            return;
        }

        if (m_mode.DoubleFishEnabled)
            CreateFishAndFly(View.Position);

        // GetTarget may return null; FlyAndDestroy then only hits the fish's own field.
        FlyAndDestroy(GetTarget(), 0, false, hitCenter);
    }

    protected override bool ProcessInstantMatch(M3_SpecialOrb special)
    {
        {
            M3_FishOrb fishOrb = special as M3_FishOrb;
            if (fishOrb != null)
                return ProcessInstantMatch(fishOrb);
        }

        M3_BombOrb orbBomb = special as M3_BombOrb;
        M3_LineOrb orbLine = special as M3_LineOrb;

        if (orbBomb == null && orbLine == null)
            return false;

        // The field is saved before ReleaseOrb, so it can still be hit after the bomb or line has
        // left it.
        M3_Field fish_bomb_field = special.Field;
        special.Field.ReleaseOrb();

        M3_Orb target = GetTarget(true);

        if (target == null)
            return false;

        const bool hitCenter = true;

        // The carried orb's fly time is passed as the fish's minimum fly time.
        float targetFlyTime = orbBomb != null
           ? orbBomb.FishToTarget(target.Field)
           : orbLine.FishToTarget(target.Field);

        FlyAndDestroy(target, targetFlyTime, hitCenter, hitCenter);
        // The emptied field of the bomb or line takes a centre hit.
        fish_bomb_field.Hit(hitCenter);

        return true;
    }

    private bool ProcessInstantMatch(M3_FishOrb fish)
    {
        // One extra fish always flies, and a second one only with double fish enabled.
        CreateFishAndFly(View.Position);
        if (m_mode.DoubleFishEnabled)
            CreateFishAndFly(View.Position);
        fish.Field.Hit(true);
        Field.Hit(true);
        return true;
    }

    private void CreateFishAndFly(Vector2 position)
    {
        var orb = GetTarget();
        if (orb == null)
            return;

        M3_Board.Instance.EventSystem.InvokeOnBeforeHitFromSpecialOrb(orb, this);
        // The extra fish is only a view with no orb behind it; it removes itself on arrival.
        var orbView = M3_OrbPool.Instance.CreateOrbView(this) as M3_SpecialOrbView;
        orbView.ResetView();
        orbView.Position = position;
        var time = orbView.FishFlyToTarget(orb.Field.WorldPosition, false, 0, () =>
        {
            orbView.AnimAndDestroyView();
        });

        // The target's hit is timed to the extra fish's arrival.
        orb.FreezeAndHit(time, false);
    }

    private void FlyAndDestroy(M3_Orb target, float minFlyTime, bool shiftTargetUp, bool hitCenter)
    {
        if (target != null)
        {
            M3_Board.Instance.EventSystem.InvokeOnBeforeHitFromSpecialOrb(target, this);
            // The view is detached and flies alone, destroying itself on arrival, while the fish's
            // field is hit at once below.
            var view = ReleaseView();

            float flyTime = (view as M3_SpecialOrbView).FishFlyToTarget(target.Field.WorldPosition, shiftTargetUp, minFlyTime, () =>
            {
                view.AnimAndDestroyView();
            });

            // The target's hit is timed to the fly time returned by the view.
            target.FreezeAndHit(flyTime, false);
        }

        // Cleared before Field.Hit, so any later hit on this fish takes the base path in
        // PerformHit.
        m_firstHit = false;
        Field.Hit(hitCenter);
    }

    protected override void BeforeDestroy()
    {
        base.BeforeDestroy();
        // The first-hit state is restored before destruction.
        m_firstHit = true;
    }

    protected override bool ProcessInstantMatch(M3_Orb orb)
    {
        return false;
    }
    
    /// <summary>
    /// Fish priority values; in GetTarget the orb, underlay, overlay and board values are summed
    /// and the highest total wins.
    /// </summary>
    public static readonly int MelonPriority = 150;
    public static readonly int BirdPriority = 110;
    public static readonly int CagePriority = 100;
    public static readonly int IcePriority = 100;
    public static readonly int CloudLastStagePriority = 100;
    public static readonly int GrassLastStagePriority = 95;
    public static readonly int RabbitGrassLastStagePriority = 90;
    public static readonly int FeatherPriority = 70;
    public static readonly int SquidPriority = 65;
    public static readonly int SandPriority = 65;
    public static readonly int ColorGoalPriority = 60;
    public static readonly int LicoriceLastStagePriority = 50;
    public static readonly int UnderlayLastStagePriority = 10;
    public static readonly int SpecialOrbPriority = 0;
}
