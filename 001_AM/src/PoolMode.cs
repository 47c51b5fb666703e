namespace AM
{
	/// <summary>
	/// Sets whether pooled objects are reset on scene switch or kept.
	/// </summary>
	public enum PoolMode
	{
		ResetOnSceneSwitch,
		Persistent
	}
}
