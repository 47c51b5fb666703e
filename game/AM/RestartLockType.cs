namespace AM
{
	/// <summary>
	/// Chooses which scene state a restart lock preserves.
	/// </summary>
	public enum RestartLockType
	{
		/// <summary>
		/// Holds current scene as restart state.
		/// </summary>
		HoldCurrentScene,

		/// <summary>
		/// Holds empty restart state — load first available scene.
		/// </summary>
		HoldEmptyRestartScene
	}
}
