// Stand-in for Odin's Sirenix.Utilities.StringExtensions (the string helpers the game calls).
namespace Sirenix.Utilities
{
	public static class StringExtensions
	{
		public static bool IsNullOrWhitespace(this string str)
		{
			return string.IsNullOrWhiteSpace(str);
		}
	}
}
