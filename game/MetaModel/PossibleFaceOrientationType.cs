namespace MetaModel
{
	/// <summary>
	/// The directions an NPC may face at a point of interest.
	/// </summary>
	public enum PossibleFaceOrientationType
	{
		Left,
		Right,
		Both,
		Higher
	}
}
