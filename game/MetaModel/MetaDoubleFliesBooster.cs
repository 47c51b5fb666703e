namespace MetaModel
{
	/// <summary>
	/// Booster type distinguished by class only.
	/// </summary>
	public class MetaDoubleFliesBooster : MetaBooster
	{
	}
}
