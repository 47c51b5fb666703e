// ReSharper disable InconsistentNaming

namespace AM
{
	/// <summary>
	/// Describes which locale parts matched during comparison.
	/// </summary>
	public enum LocaleMatch
	{
		None,
		Language,
		Script,
		Region,
		All = Language | Script | Region
	}
}
