/*
 * Static field-gathering helpers that special orbs use to decide which board cells an effect
 * covers. GetLineFields is the building block: it appends a row or column to a caller-supplied
 * list, and the cross helpers combine several calls to it. GetMostCommonColorOrbs scans the
 * current board for the largest group of coloured orbs that pass a filter. GetBombNeighboursFields
 * returns the square area around a bomb.
 */
using System.Collections.Generic;
using System.Linq;

public static class M3_SpecialOrbHelpers
{
    /// <summary>
    /// Walks outward one step per iteration in both directions (Up/Down for vertical, Right/Left
    /// for horizontal) until both sides return null. Fields are appended in alternating order, and
    /// the list is never cleared. For a centre at column 2 of a 5-wide row, the adds are 3, 1, 4,
    /// 0. The central field is added last only when includeCentral is set, and a null centralField
    /// adds nothing.
    /// </summary>
    public static void GetLineFields(M3_Field centralField, List<M3_Field> fields, bool vertical,
        bool includeCentral = false)
    {
        M3_Field fieldFront = centralField;
        M3_Field fieldBack = centralField;

        while (fieldFront != null || fieldBack != null)
        {
            fieldFront = fieldFront?.GetFieldInDir(vertical
                ? M3_Utils.Direction.Up
                : M3_Utils.Direction.Right);
            fieldBack = fieldBack?.GetFieldInDir(vertical
                ? M3_Utils.Direction.Down
                : M3_Utils.Direction.Left);
            if (fieldFront != null)
                fields.Add(fieldFront);
            if (fieldBack != null)
                fields.Add(fieldBack);
        }

        if (includeCentral && centralField != null)
            fields.Add(centralField);
    }

    public static List<M3_Field> GetSingleCross(M3_Field centralField)
    {
        var ret = new List<M3_Field>();
        GetLineFields(centralField, ret, false);
        GetLineFields(centralField, ret, true);
        return ret;
    }

    /// <summary>
    /// The rows above and below may be null at the board edge. GetLineFields then adds nothing, so
    /// fewer rows are returned.
    /// </summary>
    public static List<M3_Field> GetTripleCrossHorizontalFields(M3_Field centralField)
    {
        var ret = new List<M3_Field>();
        GetLineFields(centralField, ret, false, true);
        GetLineFields(centralField.GetFieldInDir(M3_Utils.Direction.Up), ret, false, true);
        GetLineFields(centralField.GetFieldInDir(M3_Utils.Direction.Down), ret, false, true);

        return ret;
    }

    public static List<M3_Field> GetTripleCrossVerticalFields(M3_Field centralField)
    {
        var ret = new List<M3_Field>();
        GetLineFields(centralField, ret, true, true);
        GetLineFields(centralField.GetFieldInDir(M3_Utils.Direction.Left), ret, true, true);
        GetLineFields(centralField.GetFieldInDir(M3_Utils.Direction.Right), ret, true, true);

        return ret;
    }

    /// <summary>
    /// A null orbValidateFunc accepts every orb with a specified colour. On a tie, the colour whose
    /// group first appears in board order wins, since GroupBy keeps first-seen order. The result is
    /// a lazy query over the board and is re-evaluated on each enumeration.
    /// </summary>
    public static IEnumerable<M3_Orb> GetMostCommonColorOrbs(System.Func<M3_Orb, bool> orbValidateFunc)
    {
        var fields = M3_Board.Instance.GetFieldList().Where(field =>
            field.Orb != null && M3_Utils.M3_Helpers.IsSpecifiedColor(field.Orb.Color) && (orbValidateFunc == null || orbValidateFunc(field.Orb))).Select(field => field.Orb);

        if (!fields.Any())
        {
            return new List<M3_Orb>();
        }
            
        var colors = fields
            .GroupBy(o => o.Color, o => o.Color)
            .Select(cgroup => new {color = cgroup.Key, count = cgroup.Count()});
        var maxCount = colors.Max(x => x.count);
        var targetColor = colors.First(color => color.count == maxCount).color;
        
        return fields.Where(o => o.Color == targetColor);
    }

    /// <summary>
    /// Covers the (2·size+1)² square around the centre, skipping the centre, null fields and busy
    /// fields. That gives up to 8 fields for a normal bomb and up to 24 for doubleArea.
    /// </summary>
    public static List<M3_Field> GetBombNeighboursFields(M3_Field centralField, bool doubleArea)
    {
        var ret = new List<M3_Field>();
        int size = doubleArea ? 2 : 1;
        M3_Field field;
        for (var posOffset = new UnityEngine.Vector2Int(-size, -size); posOffset.x <= size; posOffset.x++)
        {
            for (posOffset.y = -size; posOffset.y <= size; posOffset.y++)
            {
                field = centralField.GetFieldOffset(posOffset);
                if (field != null && field != centralField && !field.Busy)
                    ret.Add(field);
            }
        }

        return ret;
    }
}
