namespace MetaModel
{
	/// <summary>
	/// Extra behaviour of an NPC scenario step.
	/// </summary>
	public enum SpecialScenarioBehaviour
	{
		None,
		InvisibleNPC
	}
}
