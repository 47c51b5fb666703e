/*
 * An ice overlay on an orb that keeps the orb non-interactable for a number of hits. The stage is
 * stored minus one, so stage 2 takes two hits. Init creates the view as a component of the orb,
 * and the conversion handler moves that view to a replacement orb on the same field. Breaking
 * reports the DestroyIce task with the view, then ReleaseView unsubscribes and unlocks the orb.
 */
using UnityEngine;

public class M3_Ice : M3_OrbComponent
{
    int m_stage;
    M3_StageView View { get; set; }

    public bool Active
    {
        get { return m_stage >= 0; }
    }

    public int Stage => m_stage;

    public M3_Orb Orb { get; set; }

    public int FishPriority
    {
        get { return M3_FishOrb.IcePriority; }
    }

    public M3_Ice(int stage)
    {
        m_stage = stage - 1;
    }

    /// <summary>
    /// Ice does not block movement: the orb is made movable unless its field has an overlay such as
    /// a cage, but it cannot be interacted with.
    /// </summary>
    public void Init(M3_OrbView prefab)
    {
        if (Orb == null)
        {
            return;
        }

        if (Orb.Field.Overlay == null)
        {
            Orb.Moveable = true;
        }
        Orb.Interactable = false;

        View = M3_OrbPool.Instance.CreateOrbComponent(Orb.Field.WorldPosition, prefab, Orb) as M3_StageView;
        if (View != null)
        {
            View.ShowStage(m_stage);
        }

        M3_EventSystem.OnOrbConverted += OrbConverted;
    }

    public bool Hit(bool hitCenter)
    {
        if (--m_stage < 0)
        {
            // The view is passed with the task before release. In ReleaseView, a view flying to
            // the HUD is moved under the ice parent instead of being destroyed.
            M3_Board.Instance.PerformTask(MetaMatch3TaskType.DestroyIce, View);
            ReleaseView();
        }
        else
        {
            View.ShowStage(m_stage);
        }
        return true;
    }

    public bool HammerHit()
    {
        // As with the cage, one hammer blow breaks any ice.
        m_stage = 0;
        View.ShowStage(m_stage);
        Hit(false);
        return true;
    }

    public bool IsHammerTarget() { return true; }

    void FieldBeforeHit(M3_Field field, bool hammerHit)
    {
    }

    public void ReleaseView()
    {
        M3_EventSystem.OnOrbConverted -= OrbConverted;
        if (View != null && !View.IsFlyingToHUD)
        {
            View.AnimAndDestroyView();
            
        }

        if (View != null && View.IsFlyingToHUD)
        {
            View.BringToFront();
            M3_OrbPool.Instance.MoveToParent(View, M3_OrbPool.M3_PrefabParent.IceParent);
        }

        // Moveable is left unchanged while the field keeps its own overlay, so a caged orb stays
        // locked after its ice breaks.
        if (Orb != null)
        {
            if (Orb.Field.Overlay == null)
            {
                Orb.Moveable = true;
            }
            Orb.Interactable = true;
            Orb.Overlay = null;
        }
        Orb = null;
    }

    /// <summary>
    /// Puts the ice view back under the current orb's view; Orb must be set.
    /// </summary>
    public void ReassignView()
    {
        View.transform.SetParent(Orb.View.transform, false);
    }

    /// <summary>
    /// This handler dereferences Orb, which is why ReleaseView removes the subscription before
    /// setting Orb to null.
    /// </summary>
    void OrbConverted(M3_Orb orb)
    {
        if (orb.Field == Orb.Field)
        {
            View.transform.SetParent(orb.View.transform, false);
            if (Orb.Field.Overlay == null)
            {
                Orb.Moveable = true;
            }
            orb.Interactable = false;
        }
    }
}
