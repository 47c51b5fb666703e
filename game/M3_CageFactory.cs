/*
 * A board mode that places cages from level data and initializes them once the board is built.
 * LoadField gives each field whose descriptor has a positive cage stage a cage overlay and marks
 * the mode active. BoardCreated then calls Init with the cage prefab on every caged field, and
 * does so only if at least one cage was loaded. The mode never creates orbs and adds no fish
 * priority.
 */
using System.Linq;
using UnityEngine;

public class M3_CageFactory : M3_Mode
{
    [SerializeField]
    M3_StageView m_cagePrefab;

    public M3_StageView CagePrefab { get { return m_cagePrefab; } }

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
        if (fieldDescriptor.CageStage > 0)
        {
            field.Overlay = new M3_Cage(fieldDescriptor.CageStage);
            m_active = true;
        }
    }

    public override void BoardCreated()
    {
        if (!m_active)
        {
            return;
        }

        M3_Board.Instance.GetFieldList()
            .Select(field => field.Overlay as M3_Cage)
            .Where(c => c != null).ToList().ForEach(c => c.Init(m_cagePrefab));
    }

    public override int GetFishPriority(M3_Orb orb)
    {
        return 0;
    }
}
