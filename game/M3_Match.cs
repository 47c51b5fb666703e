/*
 * Pairs a match shape with the board fields it covers. Two matches are equal when their shapes
 * compare equal and their field lists have the same count, with every field of one found in the
 * other, in any order.
 */
using System.Collections.Generic;
using System;

public struct M3_Match : IEquatable<M3_Match>
{
    public List<M3_Field> MatchedFields { get; }
    public M3_MatchShape Shape { get; }

    public M3_Match(M3_MatchShape shape)
    {
        MatchedFields = new List<M3_Field>();
        Shape = shape;
    }

    public override bool Equals(Object obj)
    {
        if (!(obj is M3_Match))
            return base.Equals(obj);

        return Equals((M3_Match)obj);
    }

    public bool Equals(M3_Match other)
    {
        if (other.Shape != Shape)
            return false;
        if (other.MatchedFields == MatchedFields)
            return true;
        if (other.MatchedFields == null && MatchedFields == null)
            return true;
        if (other.MatchedFields == null || MatchedFields == null)
            return false;
        if (other.MatchedFields.Count != MatchedFields.Count)
            return false;

        // A lambda inside a struct cannot capture this, so the struct is copied into a local
        // first.
        var tmpThis = this;

        return other.MatchedFields.TrueForAll(e => tmpThis.MatchedFields.Contains(e));
    }
}
