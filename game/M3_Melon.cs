/*
 * Tracks one placed melon as a rectangle of board cells and counts the melon underlays covering
 * it. Each removed underlay lowers the count. At zero the melon performs the find-watermelon task
 * with its view and is removed from its mode. The rectangle also sets the fish priority for
 * underlays inside it.
 */
using UnityEngine;

public class M3_Melon
{
    private Vector2Int m_position;
    private Vector2Int m_size;
    private M3_MelonMode m_mode;
    private M3_OrbView m_view;
    private int m_coveredArea;

    public M3_Melon(M3_MelonMode mode, M3_OrbView view, Vector2Int pos, Vector2Int size)
    {
        m_mode = mode;
        m_position = pos;
        m_size = size;
        m_view = view;

        for (int x = m_position.x; x < m_position.x + m_size.x; ++x)
        {
            for (int y = m_position.y; y < m_position.y + m_size.y; ++y)
            {
                var underlay = M3_Board.Instance.GetField(new Vector2Int(x, y)).Underlay as M3_MelonUnderlay;
                if (underlay != null)
                {
                    underlay.OnUnderlayBeforeDestroy += UnderlayRemoved;
                    // Only cells holding a melon underlay are counted, so a cell without one never
                    // needs clearing.
                    m_coveredArea++;
                }
            }
        }
    }

    private void UnderlayRemoved(M3_MelonUnderlay underlay)
    {
        if (--m_coveredArea > 0)
            return;

        if (!M3_Board.Instance.PerformTask(MetaMatch3TaskType.FindWatermelon, m_view))
            Debug.LogError("MelonUncovered: Melon isn't goal, wtf?");
        else
            Debug.Log("Melon Uncovered");

        m_mode.MelonUncovered(this);
    }

    public bool IsFieldInside(M3_Field field)
    {
        var pos = field.BoardPosition;
        return pos.x >= m_position.x && pos.x < m_position.x + m_size.x &&
               pos.y >= m_position.y && pos.y < m_position.y + m_size.y;
    }

    public int GetFishPriority(M3_MelonUnderlay underlay)
    {
        if (!IsFieldInside(underlay.Field))
            return 0;

        if (underlay.LastStage)
            return M3_FishOrb.MelonPriority;

        // A non-last-stage underlay scores 0 while every cell is covered: a 2x2 melon with 4
        // underlays gets 0 until one is gone and m_coveredArea drops to 3.
        if (m_coveredArea == m_size.x * m_size.y)
            return 0;

        return M3_FishOrb.MelonPriority;
    }
}
