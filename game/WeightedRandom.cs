/*
 * Picks one item at random with probability proportional to its Weight. It returns default for an
 * empty sequence and falls back to a uniform pick when the weights sum to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class WeightedRandom
{
    public static TItem PickWeighted<TItem>(this IEnumerable<TItem> source) where TItem : IWeighted
    {
        if (!source.Any()) return default;

        var sorted = source.OrderBy(i => i.Weight);
        double sum = sorted.Sum(i => i.Weight);
        var randomNumberGenerator = new Random();
        // With every weight zero, all items are equally likely.
        if (sum == 0) return sorted.ElementAt(randomNumberGenerator.Next(sorted.Count()));
        while (true)
        {
            // Weights 1 and 3 give a sum of 4. A draw of 2.5 is not below 1, so 1 is subtracted to
            // leave 1.5, which is below 3, and the second item is picked. If rounding lets a draw
            // pass every item, the outer loop draws again.
            double randomWeightedIndex = randomNumberGenerator.NextDouble() * sum;
            foreach (TItem item in sorted)
            {
                if (randomWeightedIndex < item.Weight)
                    return item;
                randomWeightedIndex -= item.Weight;
            }
        }
    }
}
