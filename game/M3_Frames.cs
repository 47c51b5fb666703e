/*
 * Draws a board frame, either on Start from a cell string set in the inspector or from a level
 * loader, by handing a list of playable cells to an M3_FramesLogic asset that creates the sprites
 * under m_parent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class M3_Frames : MonoBehaviour
{
    [SerializeField] private Transform m_parent;
    [SerializeField] private M3_FramesLogic m_framesData;
    [SerializeField] private Vector2Int m_boardSize;
    [SerializeField] private string m_sortingLayerName = "Default";
    /// <summary>
    /// One character per cell, row by row; '1' marks a playable cell and any other character an
    /// empty one.
    /// </summary>
    [SerializeField] private string m_boardDefinition = "";
    [SerializeField] private int m_fieldSize = 80;

    private void Start()
    {
        if (m_boardDefinition == "")
        {
            return;
        }

        // An empty string skips drawing; a string shorter than width times height only logs an
        // error.
        if (m_boardDefinition.Length < m_boardSize.x * m_boardSize.y)
        {
            Debug.LogError("M3_Frames: Board size do not match with fields");
            return;
        }
        
        List<bool> list = new List<bool>(m_boardDefinition.Length - 2);
        for (int i = 0; i < m_boardDefinition.Length; i++)
        {
            list.Add(m_boardDefinition[i] == '1');
        }

        DrawFrame(list, m_boardSize, m_fieldSize);
    }

    public void DrawFrame(M3_LevelLoader loader)
    {
        // A cell counts as playable when its descriptor is neither a wall nor skipped; the cell
        // size comes from the board's orb distance.
        var fields = loader.Descriptors.Select(d => !d.Wall && !d.Skip).ToList();
        var fieldSize = M3_Board.Instance.OrbDistance;
        DrawFrame(fields, loader.BoardSize, fieldSize);
    }

    public void DrawFrame(List<bool> fields, Vector2Int boardSize, float fieldSize)
    {
        if (m_framesData == null || m_parent == null)
        {
            Debug.LogError("M3_Frames - set frame data and parent before draw frame");
            return;
        }

        m_framesData.DrawFrame(fields, boardSize, m_parent, fieldSize, m_sortingLayerName);
    }
}
