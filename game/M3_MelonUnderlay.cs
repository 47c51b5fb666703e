/*
 * Underlay on a melon cell whose stage counts down from stage - 1 to 0 with each hit. When a hit
 * takes the stage below zero, it raises OnUnderlayBeforeDestroy, animates its view away and clears
 * the field's underlay. A hammer hit removes it at any stage.
 */
using System;
using UnityEngine;

public class M3_MelonUnderlay : M3_FieldComponent
{
    public int Stage { get; private set; }
    public bool LastStage => Stage == 0;
    private M3_StageView m_view;

    public event Action<M3_MelonUnderlay> OnUnderlayBeforeDestroy;

    public M3_Field Field { get ; set ; }
    /// <summary>
    /// Stage 1 scores 90% of the last-stage priority, truncated to an int.
    /// </summary>
    public int FishPriority => (int) (M3_FishOrb.UnderlayLastStagePriority - Stage*M3_FishOrb.UnderlayLastStagePriority/10f);

    public M3_MelonUnderlay(int stage)
    {
        // Descriptor stage 1 becomes 0, the last stage, and stage 2 becomes 1.
        Stage  = stage - 1;
    }

    public void CreateView(M3_OrbView prefab)
    {
        m_view = M3_OrbPool.Instance.CreateOrbView(Field.WorldPosition, prefab, M3_OrbPool.M3_PrefabParent.UnderlayParent) as M3_StageView;
        m_view.ShowStage(Stage);
    }

    public bool Hit(bool hitCenter)
    {
        if (--Stage < 0)
        {
            // Listeners run before the view and the field's underlay are cleared.
            OnUnderlayBeforeDestroy?.Invoke(this);
            m_view.AnimAndDestroyView();
            Field.Underlay=null;
        }
        else
        {
            m_view.ShowStage(Stage);
        }
        return false;
    }

    public bool HammerHit()
    {
        Stage = 0;
        Hit(false);
        return false;
    }

    public bool IsHammerTarget()
    {
        return true;
    }
}
