/*
 * Match-3 spawner piece that consumes every hit and counts its stage down. When the stage drops
 * below zero, it converts other board fields to its spawned color and resets the stage. Targets
 * are chosen in preference tiers, and board graph updates stay frozen until the staggered spawn
 * animation ends.
 */
using System.Collections.Generic;
using System.Linq;
using AM.Extensions;
using UnityEngine;
using Utils;

public class M3_SpawnerOrb : M3_StageOrb
{
    public int SpawnedColor { get; }
    public int SpawnCount { get; }

    protected M3_StageSpawnerView View
    {
        get { return m_view as M3_StageSpawnerView; }
    }

    public override MetaMatch3TaskType TaskType
    {
        // The task type is offset from Spawner1 by the color index, so color 2 maps to the enum
        // member two places after Spawner1.
        get { return MetaMatch3TaskType.Spawner1 + SpawnedColor; }
    }

    int m_maxStage;
    M3_SpawnerMode m_mode;

    public M3_SpawnerOrb(int stage)
        : base(stage)
    {
        m_maxStage = stage;
        Moveable = false;
        Interactable = false;
    }

    public M3_SpawnerOrb(M3_SpawnerMode mode, int stage, int spawnedColor, int spawnCount)
        : this(stage)
    {
        SpawnedColor = spawnedColor;
        Color = NoneColor;
        SpawnCount = spawnCount;
        m_mode = mode;
        // The post-spawn stage is one lower than the start. With stage 3 the first cycle takes
        // four hits (2, 1, 0, then -1 spawns) and later cycles take three.
        m_maxStage = stage - 1;
    }

    protected override M3_OrbView GetPrefab()
    {
        return m_mode.GetSpawnerPrefab(SpawnedColor);
    }

    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        consumeHit = true;
        if (--Stage < 0)
        {
            Spawn();
        }
        else
        {
            View.ShowStage(Stage);
            View.StartChangeStateAnim();
        }
    }

    protected void Spawn()
    {
        List<M3_Field> targets = GetTargets();
        float timeOffset = 0;
        M3_Board.Instance.FreezeGraph(0f);
        foreach (var field in targets)
        {
            if (field.Orb != null)
            {
                field.Orb.FreezeAndConvertToOrb(timeOffset + View.TimeOffsetForRayAnim, new M3_Orb(SpawnedColor));
                View.PaintTargetSFX(field.Orb.Position, timeOffset);
            }
            else
            {
                M3_Board.Instance.StartDelayedAction(timeOffset, () =>
                {
                    timeOffset += field.AccessDeniedTime;
                    M3_Board.Instance.CreateOrbInPlace(field, new M3_Orb(SpawnedColor));
                    View.PaintTargetSFX(field.WorldPosition, 0f);
                }, this);
            }

            // With 0.1 s spacing, three targets start at 0, 0.1 and 0.2 s, and the graph unfreezes
            // at 0.3 s plus the ray offset.
            timeOffset += View.TimeBetweenSpawns;
        }

        // The stage is reset before the punch animation, so a hit during it already counts down
        // from m_maxStage; the view shows the stage only when the animation completes.
        Stage = m_maxStage;
        View.SpawningOrbsAnim(() =>
        {
            View.ShowStage(Stage);
            View.StartChangeStateAnim();
        });

        M3_Board.Instance.UnfreezeGraph(timeOffset + View.TimeOffsetForRayAnim);
    }

    /// <summary>
    /// Fills up to SpawnCount fields in three tiers. First come empty fields or idle ordinary orbs
    /// of another color, then non-ordinary recolorable orbs, then NoneColor orbs. Earlier tiers are
    /// taken whole, and the tier that completes the count is sampled at random. The result is
    /// shorter when all tiers run out.
    /// </summary>
    List<M3_Field> GetTargets()
    {
        var fields = new List<M3_Field>();
        var potentialFields = M3_Board.Instance.GetFieldList().FindAll(x => x != Field && !x.Busy && x.CanKeepOrb);

        //All orbs that don't have spawners color is fine to place new orb
        var candidates =
            potentialFields.FindAll(x => x.Orb == null || x.Orb.OrdinaryOrb && x.Orb.Color != SpawnedColor && !x.Orb.Busy);

        if (candidates.Count >= SpawnCount - fields.Count)
        {
            fields.AddRange(candidates.RandomShuffle().Take(SpawnCount - fields.Count));
            return fields;
        }

        fields.AddRange(candidates);

        //Then add spawn-locked orbs with color different that spawned one
        candidates = potentialFields.FindAll(x =>
            x.Orb != null && !x.Orb.OrdinaryOrb && x.Orb.CanChangeColor() && x.Orb.Color != SpawnedColor);
        if (candidates.Count >= SpawnCount - fields.Count)
        {
            fields.AddRange(candidates.RandomShuffle().Take(SpawnCount - fields.Count));
            return fields;
        }

        fields.AddRange(candidates);

        //Finally add unspawnable fields
        candidates = potentialFields.FindAll(x => x.Orb != null && x.Orb.Color == NoneColor);
        if (candidates.Count >= SpawnCount - fields.Count)
        {
            fields.AddRange(candidates.RandomShuffle().Take(SpawnCount - fields.Count));
            return fields;
        }

        fields.AddRange(candidates);
        return fields;
    }
}
