/*
 * Builds, once in the static constructor, the table of match patterns held in AllShapes. Each base
 * pattern is a bitmask on a 6-wide grid that is decoded into points, rotated, mirrored, shifted so
 * its first point is the origin, deduplicated and sorted by type. Instances carry points, type and
 * direction, and the boolean properties classify them by type and orientation.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using M3_Utils;

public class M3_MatchShape
{
    /// <summary>
    /// Row width of the bit grid: bit y*6+x stands for cell (x, y), so P(2,1) is bit 8.
    /// </summary>
    static readonly int m_matchMaxDimension = 6;

    /// <summary>
    /// Each array index becomes the shape's type, so the order must follow M3_MatchShapeType; the
    /// last entry sets bits 0, 1 and 2, which decode to (0,0),(1,0),(2,0).
    /// </summary>
    static readonly ulong[] m_shapeDescriptors = new[]
        {
            P(0, 0) + P(1, 0) + P(2, 0) + P(3, 0) + P(4, 0),
            P(0, 0) + P(1, 0) + P(2, 0) + P(3, 0) + P(1, 1) + P(1, 2),
            P(0, 0) + P(1, 0) + P(2, 0) + P(0, 1) + P(0, 2),
            P(0, 0) + P(1, 0) + P(2, 0) + P(1, 1) + P(1, 2),
            P(0, 0) + P(1, 0) + P(2, 0) + P(3, 0),
            P(0, 0) + P(1, 0) + P(2, 0) + P(0, 1) + P(1, 1),
            P(0, 0) + P(1, 0) + P(0, 1) + P(1, 1),
            P(0, 0) + P(1, 0) + P(2, 0)
        };
    
    public List<Vector2Int> Points { get; set; }
    public Direction Direction;
    public bool Horizontal => Direction == Direction.Left || Direction == Direction.Right;
    public M3_MatchShapeType Type { get; set; }
    public bool Fish => (Type == M3_MatchShapeType.Shape_Square) || 
                        (Type == M3_MatchShapeType.Shape_3_Square);
    public bool VerticalLine => (Type == M3_MatchShapeType.Shape_4) && !Horizontal;
    public bool HorizontallLine => (Type == M3_MatchShapeType.Shape_4) && Horizontal;

    private M3_MatchShape(M3_MatchShapeType shapeType, Direction direction)
    {
        Type = shapeType;
        Direction = direction;
        Points = new List<Vector2Int>();
    }

    static M3_MatchShape()
    {
        for (int descNum = 0; descNum < m_shapeDescriptors.Length; descNum++)
        {
            M3_MatchShape newShape = new M3_MatchShape((M3_MatchShapeType)descNum, Direction.Right);
            int curPos = 0;
            ulong mask = 1;

            // Scans all 64 bits: the mask shifts left until it overflows to 0, and a set bit at
            // curPos gives x = curPos % 6, y = curPos / 6.
            while (mask > 0)
            {
                if ((m_shapeDescriptors[descNum] & mask) != 0)
                {
                    int y = curPos / m_matchMaxDimension;
                    int x = curPos % m_matchMaxDimension;
                    newShape.Points.Add(new Vector2Int(x, y));
                }

                mask <<= 1;
                curPos++;
            }

            AllShapes.Add(newShape);
        }

        for (int i = AllShapes.Count - 1; i >= 0; i--)
        {
		    List<Vector2Int> basePoints = AllShapes[i].Points;

            // Each step rotates the previous rotation, mapping (x, y) to (6 - y, x), until
            // DirToRight comes back to Right; for example (0,0),(1,0),(2,0) becomes
            // (6,0),(6,1),(6,2).
            for (Direction direction = Direction.Down;
                    direction != Direction.Right;
                    direction = direction.DirToRight())
            {
                M3_MatchShape newShape = new M3_MatchShape(AllShapes[i].Type, direction);

                foreach (Vector2Int basePoint in basePoints)
                    newShape.Points.Add(new Vector2Int(m_matchMaxDimension - basePoint.y, basePoint.x));

                AllShapes.Add(newShape);

                basePoints = newShape.Points;
            }
        }

        // Adds the x-mirrored, y-mirrored and doubly mirrored copy of every shape so far; their
        // negative coordinates are shifted back by the normalization below.
        for (int i = AllShapes.Count - 1; i >= 0; i--)
        {
            M3_MatchShape curShape = AllShapes[i];           

            M3_MatchShape newShape = new M3_MatchShape(curShape.Type, curShape.Direction);
            foreach (Vector2Int point in curShape.Points)
                newShape.Points.Add(new Vector2Int(-point.x, point.y));
            AllShapes.Add(newShape);

            newShape = new M3_MatchShape(curShape.Type, curShape.Direction);
            foreach (Vector2Int point in curShape.Points)
                newShape.Points.Add(new Vector2Int(point.x, -point.y));
            AllShapes.Add(newShape);

            newShape = new M3_MatchShape(curShape.Type, curShape.Direction);
            foreach (Vector2Int point in curShape.Points)
                newShape.Points.Add(new Vector2Int(-point.x, -point.y));
            AllShapes.Add(newShape);
        }

        for (int s = 0; s < AllShapes.Count; s++)
        {
            AllShapes[s].Points.Sort((Vector2Int a, Vector2Int b) =>
            {
                return (a.y != b.y) ? (a.y - b.y) : (a.x - b.x);
            });

            // Runs backward so Points[0] is subtracted from itself last; a forward loop would zero
            // it first and leave the rest unshifted. Example: (6,0),(6,1),(6,2) becomes
            // (0,0),(0,1),(0,2).
            for (int p = AllShapes[s].Points.Count - 1; p >= 0; p--)
                AllShapes[s].Points[p] -= AllShapes[s].Points[0];
        }

        // Removes any shape whose normalized points equal an earlier shape's, keeping the first;
        // walking backward keeps the indices still to visit valid after RemoveAt.
        for (int i = AllShapes.Count - 1; i >= 0; i--)
            if (AllShapes.AsEnumerable().First(s => (s.Points.AsEnumerable().SequenceEqual(AllShapes[i].Points))) != AllShapes[i])
                AllShapes.RemoveAt(i);

        AllShapes.Sort((M3_MatchShape s1, M3_MatchShape s2) =>
        {
            return (int)s1.Type - (int)s2.Type;
        });
    }

    private static ulong P(int x, int y)
    {
        return 1ul << (y * m_matchMaxDimension + x);
    }

    public static List<M3_MatchShape> AllShapes { get; private set; } = new List<M3_MatchShape>();
}
