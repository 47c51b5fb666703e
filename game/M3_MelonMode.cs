/*
 * Places hidden melons under cells covered by underlays and tracks them until they are uncovered.
 * Init reads how many melons the find-watermelon task needs and their sizes. LoadField creates the
 * underlays and records which fields each melon may occupy. BoardCreated then places melons at
 * random fitting rectangles, builds an M3_Melon for each and draws frames around the underlays.
 * Cells are bits at index y * width + x in BitArrays sized to the field list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using M3_Utils;
using UnityEngine;

public class M3_MelonMode : M3_Mode
{
    /// <summary>
    /// Per-melon level data: the board fields it may cover as bits, its size, and whether it may
    /// also be placed rotated.
    /// </summary>
    struct MelonData
    {
        public BitArray AllowedFields;
        public Vector2Int Size;
        public bool AllowRotate;
    }

    /// <summary>
    /// One bit per board field, set where a melon underlay was loaded; each placed melon must
    /// overlap at least one of these cells.
    /// </summary>
    private BitArray m_underlayFields;
    private List<MelonData> m_melonsData;
    private List<M3_Melon> m_melons;

    [SerializeField]
    private M3_StageView m_underlayPrefab;
    [SerializeField]
    private Transform m_underlayFrameParent;
    [SerializeField]
    private M3_FramesLogic m_underlayFramesLogic;

    [SerializeField]
    private List<M3_OrbView> m_melonPrefabs = new List<M3_OrbView>();
    [SerializeField]
    private List<Vector2Int> m_melonSizes = new List<Vector2Int>();

    /// <summary>
    /// Bool copy of the underlay bits for the frame drawer, cleared cell by cell as underlays are
    /// removed.
    /// </summary>
    private List<bool> m_underlayFieldsList;

    public override bool Active { get { return m_melonsData != null && m_melonsData.Count > 0; } }

    public int MelonsLeft => m_melons.Count;
    private BitArray CreateBoardBitArray()
    {
        return new BitArray(M3_Board.Instance.GetFieldList().Count);
    }

    public override void Init(M3_LevelLoader loader)
    {
        // Zero melons leaves m_melonsData null, which keeps the mode inactive and sends the other
        // methods to their early exits.
        int numMelons = M3_Board.Instance.GetTaskRepetitionCount(MetaMatch3TaskType.FindWatermelon);
        if (numMelons == 0)
            return; // no melons => no mode

        List<Vector2Int> melonSizes;
        List<bool> melonRotationAllowed;
        loader.GetMelonsData(numMelons, out melonSizes, out melonRotationAllowed);

        m_melonsData = new List<MelonData>(numMelons);
        m_melons = new List<M3_Melon>();
        m_underlayFields = CreateBoardBitArray();
        for (int i = 0; i < numMelons; ++i)
        {
            var data = new MelonData();
            data.Size = melonSizes[i];
            data.AllowRotate = melonRotationAllowed[i];
            data.AllowedFields = CreateBoardBitArray();
            m_melonsData.Add(data);
        }
    }

    public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader)
    {
        if (!Active)
            return;

        int underlayStage = fieldDescriptor.UnderlayStage;
        // Only underlay stages 1 and 2 create a melon underlay; any other value leaves the field
        // without one.
        if (underlayStage >= 1 && underlayStage <= 2)
        {
            var underlay = new M3_MelonUnderlay(fieldDescriptor.UnderlayStage);
            underlay.OnUnderlayBeforeDestroy += RefreshFrames;
            field.Underlay = underlay;
            underlay.CreateView(m_underlayPrefab);

            m_underlayFields[field.Index] = true;
        }

        if (fieldDescriptor.PossibleMelons != null)
        {
            // Indices are 1-based; an index past the last melon ends the whole method, so later
            // indices in the same list are skipped.
            foreach (var melonIndex1Based in fieldDescriptor.PossibleMelons)
            {
                if (melonIndex1Based-1 >= m_melonsData.Count)
                    return;// wrong index, melon of such index does not exist
                
                m_melonsData[melonIndex1Based-1].AllowedFields[field.Index] = true;
            }
        }
        
    }

    /// <summary>
    /// Runs for each removed underlay: its cell is cleared in the bool list and every old frame
    /// object is destroyed before the frame is redrawn.
    /// </summary>
    private void RefreshFrames(M3_MelonUnderlay underlay)
    {
        if (m_underlayFramesLogic == null)
        {
            return;
        }
        m_underlayFieldsList[underlay.Field.Index] = false;
        foreach (var child in m_underlayFrameParent.transform)
        {
            Destroy(((Transform) child).gameObject);
        }

        m_underlayFramesLogic.DrawFrame(
            m_underlayFieldsList, M3_Board.Instance.BoardSize, 
            m_underlayFrameParent, M3_Board.Instance.OrbDistance);
    }

    public override bool CreateOrb(M3_Field field)
    {
        return false;
    }

    public override void BoardCreated()
    {
        if (!Active)
            return;

        List<KeyValuePair<Vector2Int, Vector2Int>> coords = new List<KeyValuePair<Vector2Int, Vector2Int>>();
        PlaceMelons(m_underlayFields, ref coords);

        foreach (var pair in coords)
        {
            var pos = pair.Key;
            var size = pair.Value;
            m_melons.Add(new M3_Melon(this, CreateMelonView(pos, size), pos, size));
        }
        // Placement may fit fewer melons than requested; the task count is then set to the number
        // actually placed.
        if (coords.Count == 0)
            Debug.LogErrorFormat("None of {0} melons was placed on level.", m_melonsData.Count);
        else if (coords.Count < m_melonsData.Count)
            Debug.LogErrorFormat("Not all of melons were placed on level ({0}/{1}).", coords.Count, m_melonsData.Count);

        M3_Board.Instance.SetTaskRepetitionCount(MetaMatch3TaskType.FindWatermelon, m_melons.Count);
        
        InitUnderlayBoolList();

        if (m_underlayFramesLogic != null)
        {
            m_underlayFramesLogic.DrawFrame(
                m_underlayFieldsList, M3_Board.Instance.BoardSize, 
                m_underlayFrameParent, M3_Board.Instance.OrbDistance);
        }
    }

    private void InitUnderlayBoolList()
    {
        var boolArray = new bool[m_underlayFields.Length];
        m_underlayFields.CopyTo(boolArray, 0);
        m_underlayFieldsList = boolArray.ToList();
    }
    
    private M3_OrbView CreateMelonView(Vector2Int pos, Vector2Int size)
    {
        var flippedSize = size.Flipped();
        // Prefab and size lists are parallel. A stored size matches in either orientation, and a
        // match only on the flipped size means the placement is rotated.
        int prefabIndex = m_melonSizes.FindIndex(s => s == size || s == flippedSize);
        if (prefabIndex < 0 || prefabIndex >= m_melonPrefabs.Count)
        {
            Debug.LogErrorFormat("There is no melon prefab of size: {0}", size);
            return null;
        }
        var melonView = M3_OrbPool.Instance.CreateOrbView(M3_Board.Instance.GetField(pos).WorldPosition, m_melonPrefabs[prefabIndex], M3_OrbPool.M3_PrefabParent.MelonParent);
        if (size != m_melonSizes[prefabIndex])
        {
            // if it's rotated version
            melonView.transform.Rotate(Vector3.forward,270);
            // After the 270° turn about z, the view shifts right by size.x - 1 columns: a 3x2
            // placement of a 2x3 prefab moves by 2 * OrbDistance.
            var newPos = melonView.transform.localPosition;
            newPos.x += (size.x-1) * M3_Board.Instance.OrbDistance;
            melonView.transform.localPosition = newPos;
        }

        return melonView;
    }

    public override int GetFishPriority(M3_Orb orb)
    {
        if (!Active)
            return 0;
        
        // Only orbs on a melon underlay count. The priorities of all melons are summed, and only a
        // melon containing the field adds a nonzero value.
        if (!(orb.Field.Underlay is M3_MelonUnderlay underlay))
            return 0;

        int cnt = 0;
        foreach (var melon in m_melons)
        {
            cnt += melon.GetFishPriority(underlay);
        }
        return cnt;
    }

    public void MelonUncovered(M3_Melon melon)
    {
        m_melons.Remove(melon);
    }

    public bool MelonUnderField(M3_Field field)
    {
        foreach (var melon in m_melons)
        {
            if (melon.IsFieldInside(field))
                return true;
        }
        return false;
    }

    private int BoardSizeX => M3_Board.Instance.BoardSize.x;
    private int BoardSizeY => M3_Board.Instance.BoardSize.y;
    private void PlaceMelons(BitArray cover, ref List<KeyValuePair<Vector2Int, Vector2Int>> outCoords)
    {
        // Cells still free for placement. Melons are placed in list order, and each clears its
        // rectangle so later melons cannot overlap it.
        var availableCoverArray = new BitArray(cover.Length, true);
        
        foreach (var melonData in m_melonsData)
        {
            if(melonData.Size.x <= 0 || melonData.Size.y <= 0) // first sanity check
                continue;

            int cnt, pick;

            bool found = false;
            bool rotated = false;
            // BitArray.And changes the melon's own AllowedFields in place and returns it, so both
            // orientation checks below use this combined array.
            var allowedFieldNAvailablePlaces = melonData.AllowedFields.And(availableCoverArray);
            CheckPossibilities(cover, allowedFieldNAvailablePlaces,
                melonData.Size.x, melonData.Size.y, out cnt, out pick);

            if (melonData.AllowRotate)
            {
                int cntRot, pickRot;
                CheckPossibilities(cover, allowedFieldNAvailablePlaces,
                    melonData.Size.y, melonData.Size.x, out cntRot, out pickRot);
                if (cntRot > 0)
                {
                    // Rotation wins with probability cntRot / (cnt + cntRot). With 6 normal and 2
                    // rotated spots the weight is 0.75 and rotation is taken on draws above it;
                    // with cnt 0 the weight is 0.
                    float weight = cnt / (float)(cnt + cntRot);
                    if (M3_Board.Instance.RandomController.rand.uniform > weight)
                    {
                        pick = pickRot;
                        found = true;
                        rotated = true;
                    }
                }
            }

            // If rotation was not taken, the unrotated pick is used when one exists; with neither,
            // the melon is skipped.
            if (!found && cnt > 0)
            {
                found = true;
                rotated = false;
            }

            if (found)
            {
                // Bits are row-major: on an 8-wide board pick 19 is x 3, y 2, the rectangle's
                // lowest-x, lowest-y cell.
                Vector2Int coords = new Vector2Int(pick % BoardSizeX, pick / BoardSizeX);
                var actualSize = rotated ? melonData.Size.Flipped() : melonData.Size;
                for (int dy = 0; dy < actualSize.y; ++dy)
                    for (int dx = 0; dx < actualSize.x; ++dx)
                        availableCoverArray[(coords.y + dy) * BoardSizeX + coords.x + dx] = false;

                outCoords.Add(new KeyValuePair<Vector2Int, Vector2Int>(coords, actualSize));
            }
        } //foreach(var melonData in m_melonsData)
    }

    /// <summary>
    /// Counts start cells where a ww by hh rectangle fits fully inside allowedField and holds at
    /// least one cover bit, then picks one of them at random.
    /// </summary>
    private void CheckPossibilities(BitArray cover, BitArray allowedField, 
        int ww, int hh, out int possibilities, out int pick)
    {
        // The copies keep the passes below from changing the caller's arrays.
        var retFlags = new BitArray(allowedField);
        var appFlags = new BitArray(cover);
        // Each horizontal pass keeps a start bit only where the next cell in its row is also set,
        // while cover spreads to the cell's neighbour. Clearing each row's last-column bit stops a
        // row from joining the next.
        for (int i = 1; i < ww; ++i)
        {
            var shiftedMelon = retFlags.ShiftRight();
            for (int j = 0; j < BoardSizeY-1; ++j)
            {
                shiftedMelon[(j+1)*BoardSizeX-1] = false;
            }
            retFlags = retFlags.And(shiftedMelon);

            var shiftedCover = appFlags.ShiftRight();
            for (int j = 0; j < BoardSizeY-1; ++j)
            {
                shiftedCover[(j+1)*BoardSizeX-1] = false;
            }
            appFlags = appFlags.Or(shiftedCover);
        }
        // The vertical passes do the same with a shift of one whole row.
        for (int i = 1; i < hh; ++i)
        {
            retFlags = retFlags.And(retFlags.ShiftRight(BoardSizeX));
            appFlags =  appFlags.Or(appFlags.ShiftRight(BoardSizeX));
        }
        retFlags = retFlags.And(appFlags);
        possibilities = retFlags.CountBits();
        if (possibilities > 0)
        {
            // Takes the index-th set bit: with set bits 3, 7 and 12 and index 1, pick is 7.
            int index = M3_Board.Instance.RandomController.rand.UniformRangeInt(0, (int)possibilities);
            for (pick = 0; pick < retFlags.Length; ++pick)
            {
                if (retFlags[pick])
                {
                    if (index-- == 0)
                        break;
                }
            }
        }
        else
            pick = -1;
    }
}
