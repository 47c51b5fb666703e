namespace MetaModel
{
	/// <summary>
	/// How long an NPC scenario step lasts.
	/// </summary>
	public enum NPCScenarioDurationMode
	{
		UseAnimationLength,
		UseCustomDuration,
		CalculateFromCommentLength
	}
}
