/*
 * Manages cloud obstacles that spread onto neighbouring orbs when a player turn passes without any
 * cloud being hit. Clouds loaded from the level are marked by field index in a bit array.
 * BoardCreated copies that array into a bool list, which then tracks cloud coverage for drawing
 * outline frames. Each user move adds one pending cloud, and the first cloud hit in that turn
 * cancels it. When the board goes quiet, the pending count is spent converting random orbs next to
 * existing clouds. The mode counts as active once any cloud has been created, and only then does
 * it subscribe to board events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using M3_Utils;
using UnityEngine;

public class M3_CloudMode : M3_Mode
{
    [SerializeField] M3_StageView m_cloudPrefab;
    [SerializeField] M3_FramesLogic m_cloudFramesLogic;
    [SerializeField] Transform m_cloudFrameParent;
    
    List<M3_CloudOrb> m_clouds;
    bool m_cloudHittedInGameTurn;
    /// <summary>
    /// Pending clouds to spawn; each move adds one, and BoardQuiet spends it and resets it to zero.
    /// </summary>
    int m_cloudsToCreate;
    int m_cloudStartStage = 1;
    System.Collections.BitArray m_cloudFieldsBitArray;
    List<bool> m_cloudFieldsBitList;

    public override bool Active => m_clouds != null;

    public M3_StageView GetCloudPrefab()
    {
        return m_cloudPrefab;
    }

    public override void Init(M3_LevelLoader loader)
    {
        loader.GetCloudsData(ref m_cloudStartStage);
        // Sized to the board's field count so field.Index can address it directly.
        m_cloudFieldsBitArray = CreateBoardBitArray();
    }

    /// <summary>
    /// The list starts as a copy of the loaded layout and is then edited as clouds appear and
    /// vanish.
    /// </summary>
    void InitUnderlayBoolList()
    {
        var boolCopy = new bool[m_cloudFieldsBitArray.Length];
        m_cloudFieldsBitArray.CopyTo(boolCopy, 0);
        m_cloudFieldsBitList = boolCopy.ToList();
    }

    public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader)
    {
        if (fieldDescriptor.CloudStage > 0)
        {
            field.Orb = CreateCloud(fieldDescriptor.CloudStage);
            m_cloudFieldsBitArray[field.Index] = true;
        }
    }

    public override void BoardCreated()
    {
        if (Active)
        {
            M3_EventSystem.OnBoardQuiet += BoardQuiet;
            M3_EventSystem.OnUserPerformedMove += UserPerformedMove;
        }

        if (m_cloudFramesLogic != null)
        {
            InitUnderlayBoolList();
            RefreshFrames();
        }
    }

    public override bool CreateOrb(M3_Field field)
    {
        return false;
    }

    M3_CloudOrb CreateCloud(int stage)
    {
        var c = new M3_CloudOrb(this, stage);
        if (m_clouds == null)
            m_clouds = new List<M3_CloudOrb>();
        m_clouds.Add(c);
        // The list exists only after BoardCreated, so clouds created during loading are recorded
        // in the bit array instead.
        if (c.Field != null && m_cloudFieldsBitList != null)
        {
            m_cloudFieldsBitList[c.Field.Index] = true;
            RefreshFrames();
        }

        return c;
    }

    public void CloudRemoved(M3_CloudOrb cloud)
    {
        m_clouds.Remove(cloud);
        m_cloudFieldsBitList[cloud.Field.Index] = false;
        // The frame redraw waits 0.15 s instead of running at once.
        StartCoroutine(RefreshFramesWithDelay(0.15f));
    }

    void RefreshFrames()
    {
        // Old frame objects are destroyed first so redraws don't stack outlines.
        foreach (Transform childTransform in m_cloudFrameParent.transform) {
            Destroy(childTransform.gameObject);
        }
        if (m_cloudFramesLogic != null)
            m_cloudFramesLogic.DrawFrame(m_cloudFieldsBitList, M3_Board.Instance.BoardSize, m_cloudFrameParent, 
                M3_Board.Instance.OrbDistance, "Default", true);
    }
    
    IEnumerator RefreshFramesWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        RefreshFrames();
    }

    BitArray CreateBoardBitArray()
    {
        return new BitArray(M3_Board.Instance.GetFieldList().Count);
    }

    public override int GetFishPriority(M3_Orb orb) => 0;

    /// <summary>
    /// Each move queues one cloud and reopens the once-per-turn hit cancel.
    /// </summary>
    void UserPerformedMove(int movesLeft)
    {
        m_cloudsToCreate++;
        m_cloudHittedInGameTurn = false;
    }

    public void CloudHitted()
    {
        // Only the first hit per turn cancels, so hitting three clouds in one move still removes
        // just one pending cloud.
        if (!m_cloudHittedInGameTurn)
        { m_cloudsToCreate--; }
        m_cloudHittedInGameTurn = true;
    }

    void BoardQuiet()
    {
        if (m_cloudsToCreate <= 0)
        { return; }

        // Gathers distinct 4-neighbours of all clouds, keeping only non-spawn fields with an orb
        // and no overlay on either field or orb.
        var fieldList = m_clouds.SelectMany(c => c.Field.Neighbours4()).Distinct()
            .Where(f => !f.SpawnField && f.Orb != null && f.Overlay == null && f.Orb.Overlay == null).Select(f => f.Orb)
            .ToList();

        // Ordinary orbs off start fields are preferred; only if none exist are start fields and
        // attribute-marked types allowed.
        var candidates = fieldList.Where(o => !o.Field.StartField && o.OrdinaryOrb).ToList();
        if (!candidates.Any())
        { candidates = fieldList.Where(o => o.OrdinaryOrb || o.GetType().IsDefined(typeof(M3_CloudConvertPermission), false)).ToList(); }

        foreach (var o in candidates.OrderBy(o => M3_Board.Instance.RandomController.rand.uniform))
        {
            if (o?.Field != null)
            {
                m_cloudFieldsBitList[o.Field.Index] = true;
                // Pre-decrement staggers delays: with 2 pending, the first conversion waits 0.2 s
                // and the second 0 s.
                o.FreezeAndConvertToOrb(--m_cloudsToCreate * 0.2f, CreateCloud(m_cloudStartStage));
                M3_Board.Instance.IncTaskRepetitionCount(MetaMatch3TaskType.EvaporateCloud);
            }

            if (m_cloudsToCreate == 0)
            { break; }
        }

        // Any pending clouds without a free candidate are dropped rather than carried into the
        // next turn.
        m_cloudsToCreate = 0;
        RefreshFrames();
    }
}
