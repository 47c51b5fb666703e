// ReSharper disable UnusedMember.Global

namespace AM
{
	/// <summary>
	/// Restart strength, where None means no restart.
	/// </summary>
	public enum RestartMode
	{
		None,
		Soft,
		Hard
	}
}
