/*
 * Holds the board's seeded random source. Init must run before rand is used; without a seed it
 * logs -1 and keeps the default seed.
 */
using AM;
using UnityEngine;

public class M3_RandomController
{
    public RandomWithSeed rand { get; private set; }

    public void Init(int? seed = null)
    {
        rand = new RandomWithSeed();
        if (seed.HasValue)
        { rand.seed = seed.Value; }
        Debug.Log($"M3_RandomController initialized with seed {seed ?? -1}");
    }
}
