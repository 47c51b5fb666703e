/*
 * Models one board cell: it holds up to three components (overlay, orb, underlay), a countdown
 * that blocks new orbs after one leaves, and directed links to neighbouring fields along which
 * orbs travel. AddHead links a field to the field its orb moves into and adds a matching tail link
 * on the target, built from the same MoveData. MoveOrb starts an orb along a head link, swaps it
 * into the head field and records it in the link's MoveData. That record is cleared through the
 * head field's tail links when its orb is replaced or its move is stopped. Update has to be called
 * repeatedly for the access-denied countdown to run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using M3_Utils;

public class M3_Field
{
    public int Index { get; set; }
    public Vector2Int BoardPosition { get; set; }
    public bool SpawnField { get; set; }
    public Vector2 WorldPosition { get; set; }
    /// <summary>
    /// Queried from the board singleton on every read, unlike WorldPosition, which only changes
    /// when it is set.
    /// </summary>
    public Vector2 CurrentWorldPosition => M3_Board.Instance.GetFieldWorldPosition(BoardPosition);
    public Vector2 WorldSize { get; set; }
    public M3_Utils.Direction MainDirection { get; set; }

    public List<M3_LinkData> HeadLinks { get; private set; } = new List<M3_LinkData>();
    public List<M3_LinkData> TailLinks { get; private set; } = new List<M3_LinkData>();

    /// <summary>
    /// Setting the orb first clears the old orb from any tail link's MoveData and then resets the
    /// access-denied timer, so placing an orb into a blocked field ends the block at once.
    /// </summary>
    public M3_Orb Orb
    {
        get { return m_orb; }
        set
        {
            RemoveOrbFromTailLink(m_orb);
            if (m_accessDeniedTime > 0)
            {
                Debug.LogError("Reset accessDeniedTime: " + m_accessDeniedTime);
            }
            m_accessDeniedTime = 0;
            SetComponent(Component.Orb, value);
            m_orb = value;
        }
    }
    public M3_FieldComponent Overlay
    {
        get { return m_components[(int)Component.Overlay]; }
        set { SetComponent(Component.Overlay, value); }
    }
    public M3_FieldComponent Underlay
    {
        get { return m_components[(int)Component.Underlay]; }
        set { SetComponent(Component.Underlay, value); }
    }

    /// <summary>
    /// Only index 0 is checked, so this relies on OrderLinks keeping a priority-0 link at the
    /// front; AddHead accepts a priority-0 link only as the first head.
    /// </summary>
    public M3_Field MainHead =>
        HeadLinks.Count > 0 && HeadLinks[0].Priority == 0 ? HeadLinks[0].Field : null;

    public bool StartField => TailLinks.Exists(l => l.Field.SpawnField);
    public bool EndField => HeadLinks.Count == 0;

    public float AccessDeniedTime => m_accessDeniedTime;
    /// <summary>
    /// A field accepts a new orb only when it is empty and the timer set by ReleaseOrb or
    /// DenyAccess has run out.
    /// </summary>
    public bool AccessFree => Orb == null && m_accessDeniedTime == 0;
    public bool Busy => m_accessDeniedTime > 0;
    public bool CanKeepOrb { get; set; } = true;
    

    /// <summary>
    /// Indexed by the Component enum (overlay, orb, underlay), which is also the order in which Hit
    /// and HammerHit try the components.
    /// </summary>
    private M3_FieldComponent[] m_components = new M3_FieldComponent[3];
    private M3_Board m_board;
    private M3_Orb m_orb;
    private float m_accessDeniedTime;


    public M3_Field(M3_Board board, int index)
    {
        m_board = board;
        Index = index;
    }

    /// <summary>
    /// With no argument the block lasts the orb prefab's DestroyAnimationTime. The orb is cleared
    /// before DenyAccess because DenyAccess does nothing while an orb is present.
    /// </summary>
    public void ReleaseOrb(float? accessDeniedTime = default)
    {
        if (Orb == null)
        {
            return;
        }

        var deniedTime = accessDeniedTime != null ? accessDeniedTime.Value : Orb.Prefab.DestroyAnimationTime;

        Orb = null;

        DenyAccess(deniedTime);
    }

    /// <summary>
    /// Returns false for an empty field or an orb that cannot move. lastMainOrb is the first orb
    /// already moving out of the head field along one of its own head links, or null, and is passed
    /// to the orb's Move together with the link's path.
    /// </summary>
    public bool MoveOrb(M3_LinkData link, M3_Field head)
    {
        if (Orb == null || !Orb.CanMove)
        {
            return false;
        }

        var lastMainOrb =
            head.HeadLinks.Select(l => l.MoveData.MovingOrb).Where(o => o != null).FirstOrDefault();
        Orb.Move(link.MoveData, lastMainOrb);
        SwapOrbs(head);

        if (link.MoveData.MovingOrb != null)
        {
            Debug.LogError("Link already contains moving orb");
        }
        // After SwapOrbs the moving orb sits in head, so the link records head.Orb; head's
        // StopMoveOrb or a later orb assignment on head clears it through head's tail links.
        link.MoveData.MovingOrb = head.Orb;

        return true;
    }

    public void StopMoveOrb()
    {
        if (Orb != null)
        {
            Orb.StopMove();
            RemoveOrbFromTailLink(Orb);
        }
        else
        {
            Debug.LogError("M3_Field - tried to stop move orb, but orb is null");
        }
    }

    /// <summary>
    /// Tail links take their MoveData from the head link that created them (see AddTail), so this
    /// is how a field clears what MoveOrb recorded for its incoming orb.
    /// </summary>
    private void RemoveOrbFromTailLink(M3_Orb orb)
    {
        if (orb == null)
        {
            return;
        }

        foreach (var link in TailLinks)
        {
            if (link.MoveData.MovingOrb == orb)
            {
                link.MoveData.MovingOrb = null;
            }
        }
    }

    /// <summary>
    /// Both slots are emptied first so neither assignment replaces a non-null component, which
    /// would log an error, and each orb is detached and removed from tail links before being placed
    /// again.
    /// </summary>
    public void SwapOrbs(M3_Field field)
    {
        var thisOrb = Orb;
        var otherOrb = field.Orb;

        Orb = null;
        field.Orb = null;

        Orb = otherOrb;
        field.Orb = thisOrb;
    }

    public void Update()
    {
        M3_Helpers.CountDown(ref m_accessDeniedTime);
    }

    /// <summary>
    /// Stops at the first component whose Hit returns true, so an overlay that takes the hit
    /// shields the orb and the underlay.
    /// </summary>
    public void Hit(bool hitCenter = true)
    {
        foreach (var component in m_components)
        {
            if (component != null && component.Hit(hitCenter))
            {
                break;
            }
        }
    }

    public void HammerHit()
    {
        foreach (var component in m_components)
        {
            if (component != null && component.HammerHit())
            {
                break;
            }
        }
    }

    /// <summary>
    /// False for a field with no components at all; otherwise true only when every present
    /// component, the orb included, reports itself a hammer target.
    /// </summary>
    public bool IsHammerTarget()
    {
        if (Orb == null && (m_components == null || m_components.All(c => c == null)))
        {
            return false;
        }

        foreach (var component in m_components)
        {
            if (component != null && !component.IsHammerTarget())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The busy check runs when the delay ends, not now, so an orb that became busy in the meantime
    /// is not hit.
    /// </summary>
    public void HitDelay(float delay, bool hitCenter = false)
    {
        M3_Board.Instance.StartDelayedAction(delay, () =>
        {
            if (m_orb != null && m_orb.Busy)
            {
                return;
            }

            Hit(hitCenter);
        }, this);
    }

    public void DenyAccess(float accessDeniedTime = 0f)
    {
        if (Orb == null)
        {
            m_accessDeniedTime = accessDeniedTime;
        }
    }

    /// <summary>
    /// Single-target form: the path has one waypoint, the head's own position.
    /// </summary>
    public void AddHead(M3_Field head, int priority, bool teleport, M3_GraphView.TeleportViewPair tpView = null)
    {
        var fields = new List<M3_Field>();
        fields.Add(head);

        AddHead(fields, priority, teleport, tpView);
    }
    /// <summary>
    /// heads is a path whose last element is the real target, and every element's WorldPosition
    /// becomes a waypoint; for example [A, B] links this field to B and moves orbs through A, then
    /// B. A priority-0 link added after any other head throws.
    /// </summary>
    public void AddHead(List<M3_Field> heads, int priority, bool teleport = false, M3_GraphView.TeleportViewPair tpView = null)
    {
        if (priority == 0 && HeadLinks.Count > 0)
        {
            throw new Exception("Too many main heads");
        }

        var linkData = new M3_LinkData();
        linkData.Field = heads[heads.Count - 1];
        linkData.MoveData = new M3_MoveData()
        {
            Type = teleport ? M3_MoveData.MoveType.Teleport : M3_MoveData.MoveType.Normal,
            Waypoints = heads.Select(head => head.WorldPosition).ToList(),
            TeleportView = tpView
        };
        linkData.Priority = priority;
        HeadLinks.Add(linkData);
        OrderLinks();

        // The target gets a tail link back to this field with the same priority and MoveData.
        linkData.Field.AddTail(this, linkData);
    }

    private void AddTail(M3_Field tail, M3_LinkData headLink)
    {
        var linkData = new M3_LinkData();
        linkData.Field = tail;
        linkData.Priority = headLink.Priority;
        linkData.MoveData = headLink.MoveData;
        TailLinks.Add(linkData);

        OrderLinks();
    }

    private void OrderLinks()
    {
        HeadLinks.StableSort();
        TailLinks.StableSort();
    }

    /// <summary>
    /// Demotes the main link to priority 1 on both ends: each link is read, changed and stored back
    /// into its list, then both lists are re-sorted. As only one priority-0 head can exist,
    /// MainHead returns null afterwards.
    /// </summary>
    public void DropMainHeadLink()
    {
        var mainHead = MainHead;
        if (mainHead == null)
        {
            return;
        }

        var backIndex = mainHead.TailLinks.FindIndex(l => l.Field == this);
        var backLink = mainHead.TailLinks[backIndex];
        backLink.Priority = 1;
        mainHead.TailLinks[backIndex] = backLink;

        mainHead.OrderLinks();

        var frontLink = HeadLinks[0];
        frontLink.Priority = 1;
        HeadLinks[0] = frontLink;

        OrderLinks();
    }

    /// <summary>
    /// Because the sort after shuffling is stable, links that compare equal keep their new random
    /// order relative to each other.
    /// </summary>
    public void ShuffleLinksOrder()
    {
        M3_Board.Instance.RandomController.rand.Shuffle(HeadLinks);
        M3_Board.Instance.RandomController.rand.Shuffle(TailLinks);
        OrderLinks();
    }

    public M3_Field GetFieldInDir(Direction dir)
    {
        return m_board.GetFieldInDir(this, dir);
    }

    public M3_Field GetFieldOffset(Vector2Int offset)
    {
        return m_board.GetFieldOffset(this, offset);
    }


    /// <summary>
    /// A replaced component is detached by clearing its Field; replacing a non-null component with
    /// another non-null one logs an error but still proceeds.
    /// </summary>
    private void SetComponent(Component componentType, M3_FieldComponent component)
    {
        if (m_components[(int) componentType] != null)
        {
            m_components[(int) componentType].Field = null;

            if (component != null) // Just warning - it can be faulty - when async update orders are used
            {
                Debug.LogErrorFormat("Trying to set component '{0}' in non empty field.", componentType.ToString());
            }
        }

        m_components[(int) componentType] = component;

        if (component != null)
        {
            component.Field = this;
        }
    }


    private enum Component : int
    {
        Overlay,
        Orb,
        Underlay
    }
}
