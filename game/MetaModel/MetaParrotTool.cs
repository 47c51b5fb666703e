namespace MetaModel
{
	/// <summary>
	/// Tool type distinguished by class only.
	/// </summary>
	public class MetaParrotTool : MetaTool
	{
	}
}
