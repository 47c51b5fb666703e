namespace AM
{
	/// <summary>
	/// Sets whether pooled objects are reset on scene switch or kept.
	/// </summary>
	public enum PoolMode
	{
		ResetOnSceneSwitch,
		Persistent,

		/// <summary>
		/// Same mode as ResetOnSceneSwitch, under the name Pool uses.
		/// </summary>
		Scene = ResetOnSceneSwitch
	}
}
