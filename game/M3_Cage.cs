/*
 * A cage overlay on a board field that locks the orb beneath it for a number of hits. The
 * constructor stores stage minus one, so a stage-3 cage takes three hits: it shows 1, then 0, then
 * breaks. Init locks the field's current orb, creates the view, and subscribes to orb conversions
 * so that a replacement orb on the field is locked too. Hit counts down, and on the break it
 * releases the field.
 */
using UnityEngine;

public class M3_Cage : M3_FieldComponent
{
    private int m_stage;
    private M3_StageView m_view;

    public bool Active
    {
        get
        {
            // The cage stays active until the stage drops below zero, which happens on the
            // breaking hit.
            return m_stage >= 0;
        }
    }

    public M3_Field Field { get; set; }

    public int FishPriority
    {
        get
        {
            return M3_FishOrb.CagePriority;
        }
    }

    public M3_Cage(int stage)
    {
        m_stage = stage-1;
    }

    /// <summary>
    /// Field must already be set, because it is dereferenced here.
    /// </summary>
    public void Init(M3_OrbView prefab)
    {
        if (Field.Orb != null)
        {
            Field.Orb.Moveable = false;
            Field.Orb.Interactable = false;
        }

        m_view = M3_OrbPool.Instance.CreateOrbView(Field.WorldPosition, prefab, M3_OrbPool.M3_PrefabParent.CageParent) as M3_StageView;
        m_view.ShowStage(m_stage);

        M3_EventSystem.OnOrbConverted += OrbConverted;
    }

    public bool Hit(bool hitCenter)
    {
        // On the break, unsubscribe, then unlock the orb. Pieces that never move (cloud, grass,
        // rabbit grass, spawner) stay locked. An orb with an overlay of its own stays
        // non-interactable.
        if (--m_stage < 0)
        {
            M3_EventSystem.OnOrbConverted -= OrbConverted;
            m_view.AnimAndDestroyView();

            if (Field.Orb != null && !(Field.Orb is M3_CloudOrb || Field.Orb is M3_GrassOrb || Field.Orb is M3_RabbitGrassOrb || Field.Orb is M3_SpawnerOrb))
            {
                Field.Orb.Moveable = true;
                if (Field.Orb.Overlay == null)
                {
                    Field.Orb.Interactable = true;
                }
            }

            Field.Overlay = null;
            Field = null;
        }
        else
        {
            m_view.ShowStage(m_stage);
        }
        // Reports every hit as absorbed, whether or not the cage broke.
        return true;
    }

    /// <summary>
    /// Setting the stage to zero before one Hit means any cage breaks with a single hammer blow.
    /// </summary>
    public bool HammerHit()
    {
        m_stage = 0;
        m_view.ShowStage(m_stage);
        Hit(false);
        return true;
    }

    public bool IsHammerTarget() { return true; }

    void FieldBeforeHit(M3_Field field, bool hammerHit)
    {
    }

    /// <summary>
    /// An orb converted on this field while the cage holds is kept unmovable and non-interactable.
    /// </summary>
    void OrbConverted(M3_Orb orb)
    {
        if (orb.Field == Field)
        {
            orb.Moveable = false;
            orb.Interactable = false;
        }
    }
}
