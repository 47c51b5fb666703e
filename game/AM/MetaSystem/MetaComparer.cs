/*
 * Rates how alike two meta objects are by combining a check on the object references with a check
 * on their property dictionaries.
 */
namespace AM.MetaSystem
{
	internal static class MetaComparer
	{
		internal static MetaCompareResult Compare(MetaObject o1, MetaPropertyDictionary p1, MetaObject o2, MetaPropertyDictionary p2)
		{
			if (o1 == null || o2 == null)
			{
				return MetaCompareResult.DifferentOrNull;
			}

			if (o1.GetType() != o2.GetType())
			{
				return MetaCompareResult.DifferentOrNull;
			}

			// The lower enum value of the two results is returned, so two distinct instances never
			// report a value above SameObject, however their properties compare.
			var maxResult = o1 == o2 ? MetaCompareResult.Same : MetaCompareResult.SameObject;
			var metaResult = Compare(p1, p2);

			return (MetaCompareResult)System.Math.Min((int)maxResult, (int)metaResult);
		}

		private static MetaCompareResult Compare(MetaPropertyDictionary p1, MetaPropertyDictionary p2)
		{
			if (p1 == null && p2 == null)
			{
				return MetaCompareResult.Same;
			}

			// A null dictionary counts as empty, so null against an empty dictionary is Same. Past
			// the next check at least one count is non-zero and the counts are equal, so both
			// dictionaries are non-null when KeyHash is read.
			var count1 = p1 != null ? p1.Count : 0;
			var count2 = p2 != null ? p2.Count : 0;
			if (count1 == 0 && count2 == 0)
			{
				return MetaCompareResult.Same;
			}

			if (count1 != count2)
			{
				return MetaCompareResult.SameObjectType;
			}

			if (p1.KeyHash != p2.KeyHash)
			{
				return MetaCompareResult.SameObjectType;
			}

			if (p1.GetHashCode() != p2.GetHashCode())
			{
				return MetaCompareResult.SameObject;
			}

			return MetaCompareResult.Same;
		}
	}
}
