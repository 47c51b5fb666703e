namespace MetaModel
{
	/// <summary>
	/// Where a collectable (a dragon or a skin) stands in the player's collection.
	/// </summary>
	public enum CollectionState
	{
		NotCollected,
		Locked,
		Collected,
		CollectedNotSeen,
		CollectedSeen
	}
}
