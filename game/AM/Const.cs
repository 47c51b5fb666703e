/*
 * Holds shared constants; NaturalLogOf2 equals Mathf.Log(2f), already computed.
 */
namespace AM
{
	public static class Const
	{
		public const float NaturalLogOf2 = 0.6931472f; // Mathf.Log(2f);
	}
}
