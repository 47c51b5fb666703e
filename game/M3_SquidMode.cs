/*
 * Runs the squid goal. It reads start columns, end columns and a maximum count from the level
 * loader, records start fields in those columns and the bottom end fields of the end columns, and
 * places a marker spot at each final field. Squids are created from level data, on empty start
 * fields after loading and on refill through CreateOrb, capped by both the task repetition count
 * and the maximum. Each frame, Update removes non-busy squids standing on a final field and sends
 * them to that field's spot. Orbs on a squid's MainHead chain get squid fish priority. M3_SquidOrb
 * is the squid itself: it ignores damage and hammers and only reports hits.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class M3_SquidMode : M3_Mode
{
    [SerializeField] private M3_OrbView m_squidPrefab = null;
    [SerializeField] private GameObject m_finalSpotPrefab = null;
    [SerializeField] private GameObject m_finalSpotParent = null;

    /// <summary>
    /// Column numbers are one-based; they are compared with BoardPosition.x + 1.
    /// </summary>
    private List<int> m_squidsStartColumns = null;
    private List<int> m_squidsEndColumns = null;
    private int m_maxSquidsCount = 0;

    private List<M3_Field> m_squidStartFields = null;
    private List<M3_Field> m_squidFinalFields = null;
    private List<GameObject> m_finalSpots = null;
    private List<M3_SquidOrb> m_squids = null;

    private int TaskRepetitionCount => M3_Board.Instance.GetTaskRepetitionCount(MetaMatch3TaskType.DescendSquid);
    private int SquidsCount => m_squids != null ? m_squids.Count : 0;
    /// <summary>
    /// The lists are allocated in Init only when this is true.
    /// </summary>
    public override bool Active => m_maxSquidsCount > 0;

    public override void Init(M3_LevelLoader loader)
    {
        loader.GetSquidsData(ref m_squidsStartColumns, ref m_squidsEndColumns, ref m_maxSquidsCount);

        if (m_maxSquidsCount > 0)
        {
            m_squidStartFields = new List<M3_Field>();
            m_squidFinalFields = new List<M3_Field>();
            m_finalSpots = new List<GameObject>();
            m_squids = new List<M3_SquidOrb>();
        }
    }

    public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader)
    {
        if (!Active)
            return;

        if (field.StartField)
        {
            // Example: start column 3 matches a field with BoardPosition.x of 2.
            if (m_squidsStartColumns.Contains(field.BoardPosition.x + 1))
            {
                m_squidStartFields.Add(field);
            }
        }

        // Only end fields with nothing but walls below them can become final fields.
        if (field.EndField && BottomField(field, loader))
        {
            if (m_squidsEndColumns.Contains(field.BoardPosition.x + 1))
            {
                m_squidFinalFields.Add(field);
                // The spot is placed using the field's gravity direction from its descriptor.
                CreateFinalSpot(field, loader.GetDescriptor(field).GravDir);
            }
        }

        if (fieldDescriptor.Squid)
        {
            field.Orb = CreateSquid();
        }
    }

    private bool BottomField(M3_Field field, M3_LevelLoader loader)
    {
        // Walks straight down; any non-wall field below means this is not the bottom, and a field
        // with nothing below counts as bottom.
        for (M3_Field column = field.GetFieldInDir(M3_Utils.Direction.Down); column != null; column = column.GetFieldInDir(M3_Utils.Direction.Down))
        {
            if (!loader.GetDescriptor(column).Wall)
                return false;
        }

        return true;
    }

    public override void FieldsLoaded(IEnumerable<M3_Field> emptyFields)
    {
        // Both caps apply, so the smaller of the task repetition count and the maximum decides how
        // many squids exist.
        if (SquidsCount >= TaskRepetitionCount)
            return;

        if (SquidsCount >= m_maxSquidsCount)
            return;

        // A random sort key from the board's random controller decides which eligible start fields
        // get squids first.
        IEnumerable<M3_Field> orderedEmptyFields = emptyFields.Where(field =>
        {
            return field.StartField && m_squidStartFields.Contains(field);
        }).OrderBy((field) =>
        {
            return M3_Board.Instance.RandomController.rand.uniform;
        });

        foreach (M3_Field field in orderedEmptyFields)
        {
            field.Orb = CreateSquid();

            // Both exits end the method; nothing follows the loop.
            if (SquidsCount >= TaskRepetitionCount)
                break;

            if (SquidsCount >= m_maxSquidsCount)
                return;
        }
    }

    public override bool CreateOrb(M3_Field field)
    {
        if (SquidsCount >= TaskRepetitionCount)
            return false;
        
        if (SquidsCount >= m_maxSquidsCount)
            return false;
        
        // Only start fields recorded in LoadField can spawn squids.
        if (!m_squidStartFields.Contains(field))
            return false;

        field.Orb = CreateSquid();
        return true;
    }

    private M3_SquidOrb CreateSquid()
    {
        M3_SquidOrb squid = new M3_SquidOrb(this);
        // Every squid created is tracked here until Update removes it at a final field.
        m_squids.Add(squid);
        return squid;
    }

    public M3_OrbView GetSquidPrefab()
    {
        return m_squidPrefab;
    }

    private void CreateFinalSpot(M3_Field field, M3_Utils.Direction dir)
    {
        GameObject finalSpot = Instantiate(m_finalSpotPrefab, m_finalSpotParent.transform);
        finalSpot.gameObject.SetActive(true);
        // The spot sits halfway between the final field and its neighbour in the gravity
        // direction, that is on the edge the squid leaves through.
        finalSpot.transform.position = (field.WorldPosition + M3_Board.Instance.GetFieldWorldPosition(field.BoardPosition + M3_Utils.M3_Helpers.DirToVec(dir))) * 0.5f;
        m_finalSpots.Add(finalSpot);
    }

    private void Update()
    {
        if (!Active)
            return;

        if (m_squids == null || m_squidStartFields == null || m_squidFinalFields == null || m_finalSpots == null)
        {
            Debug.LogError("M3_SquidMode - mode is active, but some squids list is null");
            return;
        }

        // Iterates backwards, so removing a squid does not shift entries not yet visited.
        for (int i = m_squids.Count - 1; i >= 0; --i)
        {
            M3_SquidOrb squid = m_squids[i];

            if (squid == null)
            {
                Debug.LogError("M3_SquidMode - null squid on list");
                continue;
            }

            if (squid.Busy)
                continue;

            if (squid.Field == null)
            {
                Debug.LogError("M3_SquidMode - squid has null field and is not busy");
                continue;
            }

            if (!squid.Field.EndField)
                continue;

            // Final fields and spots are appended together, so the index of a field in
            // m_squidFinalFields is also the index of its spot.
            int finalSpotIndex = m_squidFinalFields.IndexOf(squid.Field);

            if (finalSpotIndex < 0)
                continue;

            squid.DestroySquid(m_finalSpots[finalSpotIndex].transform.position);
            m_squids.Remove(squid);
        }
    }

    public override int GetFishPriority(M3_Orb orb)
    {
        if (!Active)
            return 0;

        // Orbs that are not fish targets get no squid bonus.
        if (!orb.FishTarget)
            return 0;

        foreach (M3_SquidOrb squid in m_squids)
        {
            if (squid.Field == null)
                continue;

            // Walks the MainHead chain from the squid's field; an orb found on it gets
            // SquidPriority, so fish clear that path.
            for (M3_Field field = squid.Field.MainHead;
                 field != null;
                 field = field.MainHead)
            {
                if (field == orb.Field)
                    return M3_FishOrb.SquidPriority;
            }
        }

        return 0;
    }

    public bool IsFinalSpot(M3_Field field)
    {
        return m_squidFinalFields.Contains(field);
    }
}

public class M3_SquidOrb : M3_Orb
{
    public override MetaMatch3TaskType TaskType => MetaMatch3TaskType.DescendSquid;
    /// <summary>
    /// The squid itself is never a fish target.
    /// </summary>
    public override bool FishTarget => false;

    private M3_SquidMode m_squidMode = null;
    private UniRx.Subject<M3_SquidOrb> m_onHit = null;
    /// <summary>
    /// The subject is created on first access; until someone subscribes, hits are not reported.
    /// </summary>
    public UniRx.Subject<M3_SquidOrb> OnHitAsObservable => m_onHit ?? (m_onHit = new UniRx.Subject<M3_SquidOrb>());

    public M3_SquidOrb(M3_SquidMode squidMode)
        : base(M3_Orb.NoneColor)
    {
        m_squidMode = squidMode;
    }

    protected override M3_OrbView GetPrefab()
    {
        return m_squidMode.GetSquidPrefab();
    }
    
    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        // A hit never damages or destroys the squid; it only notifies subscribers.
        m_onHit?.OnNext(this);
    }

    public override bool IsHammerTarget()
    {
        return false;
    }

    public void DestroySquid(Vector2 finalSpotPosition)
    {
        ((M3_SquidView)m_view).FinalSpotPosition = finalSpotPosition;
        // The final spot position is set on the view before DestroyOrb runs.
        DestroyOrb(false);
    }

    public bool IsFieldOnGoodPath(M3_Field field)
    {
        // Checks the given field itself and then each MainHead above it for a final field.
        for (; field != null; field = field.MainHead)
            if (m_squidMode.IsFinalSpot(field))
                return true;
        return false;
    }
}
