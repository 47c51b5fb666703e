/*
 * Spawns bird orbs into a fixed set of board columns up to a per-level cap. Init reads the columns
 * and cap from the loader, and LoadField places birds the level describes. FieldsLoaded fills
 * shuffled empty fields in those columns, and CreateOrb refills single fields later. m_birdsCount
 * rises in CreateBird and falls in BirdDestroyed, which each bird calls when destroyed. The mode
 * is active only when the loader supplied a column list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class M3_BirdsMode : M3_Mode
{
    [SerializeField] List<M3_OrbView> m_birdPrefabs = new List<M3_OrbView>();

    int m_birdsCount;
    int m_maxBirdsCount;
    List<int> m_birdsColumns;

    public override bool Active => m_birdsColumns != null;
    public int BirdColumnsCount => m_birdsColumns.Count;
    public int MaxBirdsCount => m_maxBirdsCount;

    public override void Init(M3_LevelLoader loader)
    {
        loader.GetBirdsData(ref m_birdsColumns, ref m_maxBirdsCount);
        // Every loaded column is shifted down by one, so a listed column 3 matches fields whose
        // BoardPosition.x is 2.
        if (m_birdsColumns != null)
        { m_birdsColumns = m_birdsColumns.ConvertAll(f => f -= 1); }
    }

    public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader)
    {
        if (!fieldDescriptor.Bird) return;
        field.Orb = CreateBird(fieldDescriptor.HasColor() ? fieldDescriptor.OrbColor : M3_Orb.UndefinedColor);
    }
    
    public override void FieldsLoaded(IEnumerable<M3_Field> emptyFields)
    {
        if (m_birdsCount >= m_maxBirdsCount || m_birdsColumns == null)
        { return; }
        // Fields are ordered by a fresh random value each, which shuffles them with the board's
        // seeded generator.
        foreach (var field in emptyFields.Where(field => m_birdsColumns.Contains(field.BoardPosition.x))
            .OrderBy(field => M3_Board.Instance.RandomController.rand.uniform))
        {
            field.Orb = CreateBird(M3_Orb.UndefinedColor);
            // The cap is checked after each creation, so filling stops as soon as m_birdsCount
            // reaches m_maxBirdsCount.
            if (m_birdsCount >= m_maxBirdsCount) break;
        }
    }

    public override bool CreateOrb(M3_Field field)
    {
        if (m_birdsCount >= m_maxBirdsCount || m_birdsColumns == null || !m_birdsColumns.Contains(field.BoardPosition.x))
        { return false; }
        field.Orb = CreateBird(M3_Orb.UndefinedColor);
        return true;
    }

    /// <summary>
    /// Every bird goes through here, which keeps m_birdsCount in step with BirdDestroyed's
    /// decrement.
    /// </summary>
    M3_BirdOrb CreateBird(int color)
    {
        m_birdsCount++;
        var bird = new M3_BirdOrb(this, color);
        return bird;
    }
    
    public void BirdDestroyed()
    {
        m_birdsCount--;
    }

    public M3_OrbView GetBirdPrefab(int color) => m_birdPrefabs[color];

    public override int GetFishPriority(M3_Orb orb) => 0;
}
