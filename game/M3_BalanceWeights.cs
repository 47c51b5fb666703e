/*
 * Serializable float weight lists for a start, an end and an optional alternative end.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct M3_BalanceWeights
{
    [SerializeField] public List<float> Start;
    /// <summary>
    /// The alternative end counts only when its length equals End's.
    /// </summary>
    public bool AlternativeEndActive => AlternativeEnd != null && AlternativeEnd.Count == End.Count;
    [SerializeField] public List<float> End;
    [SerializeField] public List<float> AlternativeEnd;
    public bool Initialized => Start != null && Start.Count > 0 && End != null && End.Count > 0;

    /// <summary>
    /// Sets every element to data and keeps list lengths; null lists stay null, so [0.2, 0.5]
    /// filled with 1 becomes [1, 1].
    /// </summary>
    public void FillAllLists(float data)
    {
        Start = Start?.ConvertAll((f) => { return data; });
        End = End?.ConvertAll((f) => { return data; });
        AlternativeEnd = AlternativeEnd?.ConvertAll((f) => { return data; });
    }
}
