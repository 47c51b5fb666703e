/*
 * A board mode for ice. LoadField does not create the ice; it only marks the mode active when a
 * descriptor has a positive ice stage. BoardCreated then initializes, with the ice prefab, the
 * overlay that each orb on the board already has. GetFishPriority returns the orb overlay's
 * priority, or 0 when either the orb or its overlay is null.
 */
using System.Linq;
using UnityEngine;

public class M3_IceFactory : M3_Mode
{
    [SerializeField]
    M3_StageView m_icePrefab;

    public M3_StageView IcePrefab { get { return m_icePrefab; } }

    bool m_active;

    public override bool Active
    {
        get
        {
            return m_active;
        }
    }

    public override bool CreateOrb(M3_Field field) => false;

    public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader)
    {
        if (fieldDescriptor.IceStage > 0)
        {
            m_active = true;
        }
    }

    public override void BoardCreated()
    {
        if (!m_active)
        {
            return;
        }

        // The null-conditional skips fields that have no orb as well as orbs that have no overlay.
        M3_Board.Instance.GetFieldList()
            .Where(field => field.Orb?.Overlay != null)
            .Select(field => field.Orb.Overlay)
            .ToList()
            .ForEach(ice => ice.Init(m_icePrefab));
    }
    public override int GetFishPriority(M3_Orb orb)
    {
        if (orb?.Overlay == null)
        {
            return 0;
        }
        return orb.Overlay.FishPriority;
    }
}
