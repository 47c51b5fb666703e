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
		Hard,

		// Other names callers use for the modes above.
		Immediately = Soft,
		Force = Hard,
		Full = Hard,
		RELOAD_EXISTING_SAVE = Hard
	}
}
