/*
 * LINQ-style helpers over IEnumerable: a shuffled order, the neighbour of a matching element,
 * batching by count or weight, and a front/back alternating order. The batching methods are lazy
 * iterators, so they run only as the caller enumerates. ClumpByWeights keeps its running totals
 * inside the ClumpWeightDef objects it is given.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace AM.Extensions
{
    public static class LinqExtensions
    {
        public static IEnumerable<TSource> RandomShuffle<TSource>(this IEnumerable<TSource> source)
        {
            // The source is enumerated by Count and again by each ElementAt call. The source must
            // therefore yield the same order every time it is read.
            int count = source.Count();
            if (count == 0)
                yield break;

            int[] indexes = new int[count];
            for (int i = 0; i < indexes.Length; i++)
                indexes[i] = i;

            // Each step swaps slot i with a slot chosen by Rand.UniformRangeInt(i, count) and
            // yields that element at once. The last slot needs no swap.
            for (int i = 0; i < count - 1; i++)
            {
                int r = Rand.UniformRangeInt(i, count);
                int t = indexes[i];
                indexes[i] = indexes[r];
                indexes[r] = t;

                yield return source.ElementAt(indexes[i]);
            }

            yield return source.ElementAt(indexes[count - 1]);
        }

        public static TSource PreviousOrDefault<TSource>(this IEnumerable<TSource> source, TSource value)
        {
            // Reversing makes the first match the last occurrence, and Skip(1) moves to the
            // element before it. For [1,2,3,2,5] with value 2 the result is 3. No match, or a
            // match in first place, gives default. value must be non-null, since Equals is called
            // on it.
            return source.Reverse().SkipWhile(el => !value.Equals(el)).Skip(1).FirstOrDefault();
        }

        public static TSource PreviousOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return source.Reverse().SkipWhile(el => !predicate(el)).Skip(1).FirstOrDefault();
        }

        public static TSource NextOrDefault<TSource>(this IEnumerable<TSource> source, TSource value)
        {
            // Returns the element after the first match. For [1,2,3,2,5] with value 2 the result
            // is 3, and a missing or final match gives default.
            return source.SkipWhile(el => !value.Equals(el)).Skip(1).FirstOrDefault();
        }

        public static TSource NextOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return source.SkipWhile(el => !predicate(el)).Skip(1).FirstOrDefault();
        }

        public static IEnumerable<IEnumerable<T>> Clump<T>(this IEnumerable<T> source, int size)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // A size of zero or less is treated as 1.
            size = Math.Max(size, 1);
            var clumps = new T[size];
            int index = 0;
            foreach (T item in source)
            {
                clumps[index++] = item;
                if (index == size)
                {
                    yield return clumps;
                    // A new array is made after each yield, so clumps already handed out are not
                    // overwritten.
                    clumps = new T[size];
                    index = 0;
                }
            }

            if (index > 0)
                yield return clumps.Take(index);
        }

        public static IEnumerable<IEnumerable<T>> ClumpByWeight<T>(this IEnumerable<T> source, int maxClumpElements,
            int maxClumpWeight, Func<T, int> elementWeightPredicate)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // A non-positive or Int32.MaxValue limit only changes the initial list capacity to 20.
            // It is not a limit on clump size.
            int allocSize = maxClumpElements > 0 && maxClumpElements < Int32.MaxValue ? maxClumpElements : 20;

            var clumps = new List<T>(allocSize);
            int clumpElements = 0;
            int clumpWeight = 0;

            foreach (T item in source)
            {
                int elWeight = elementWeightPredicate(item);

                // A clump is closed before an item that would push it past the element count or
                // the weight limit. The clump must be non-empty, so an item heavier than the limit
                // still forms a clump of its own. With weights 3, 4, 2 and a limit of 6 the clumps
                // are [3], [4,2].
                if (clumps.Count > 0 && (clumpElements + 1 > maxClumpElements || clumpWeight + elWeight > maxClumpWeight))
                {
                    yield return clumps;
                    clumpWeight = 0;
                    clumpElements = 0;
                    clumps = new List<T>(allocSize);
                }

                clumpElements++;
                clumpWeight += elWeight;
                clumps.Add(item);
            }

            if (clumps.Count > 0)
                yield return clumps;
        }

        /// <summary>
        /// CurrWeight and SumWeight are scratch state written during enumeration. The same
        /// instances should not be shared by two enumerations running at once.
        /// </summary>
        public class ClumpWeightDef<T>
        {
            public int MaxWeight;
            public Func<T, int> ElemWeight;
            internal int CurrWeight;
            internal int SumWeight;
        }

        public static IEnumerable<IEnumerable<T>> ClumpByWeights<T>(this IEnumerable<T> source, int maxClumpElements,
            params ClumpWeightDef<T>[] weights)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (weights == null)
                throw new ArgumentNullException(nameof(source));

            int allocSize = maxClumpElements > 0 && maxClumpElements < Int32.MaxValue ? maxClumpElements : 20;

            var clumps = new List<T>(allocSize);
            int clumpElements = 0;

            foreach (var w in weights)
                w.SumWeight = 0;

            foreach (T item in source)
            {
                foreach (var w in weights)
                    w.CurrWeight = w.ElemWeight(item);

                // A clump is closed when any one of the weight definitions would exceed its own
                // MaxWeight.
                if (clumps.Count > 0 && (clumpElements + 1 > maxClumpElements || weights.Any(w => w.SumWeight + w.CurrWeight > w.MaxWeight)))
                {
                    yield return clumps;
                    clumpElements = 0;

                    foreach (var w in weights)
                        w.SumWeight = 0;

                    clumps = new List<T>(allocSize);
                }

                clumpElements++;
                foreach (var w in weights)
                    w.SumWeight += w.CurrWeight;
                
                clumps.Add(item);
            }

            if (clumps.Count > 0)
                yield return clumps;
        }

        public static Dictionary<TKey, TValue> PairsToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            // AddRange runs without overwrite, so duplicate keys throw.
            dictionary.AddRange(source);
            return dictionary;
        }

        public static Queue<T> ToQueue<T>(this IEnumerable<T> source)
        {
            return new Queue<T>(source);
        }

        /// <summary>
        /// Yields elements alternately from the front and the back. For example, [1,2,3,4,5]
        /// becomes 1, 5, 2, 4, 3.
        /// </summary>
        public static IEnumerable<T> TicTac<T>(this IEnumerable<T> source)
        {
            var buffer = source.ToArray();

            int leftIterator = 0;
            int rightIterator = buffer.Length - 1;
            int remaining = buffer.Length;
            bool right = false;

            while (remaining-- > 0)
            {
                yield return right ? buffer[rightIterator--] : buffer[leftIterator++];
                right = !right;
            }
        }
    }
}
