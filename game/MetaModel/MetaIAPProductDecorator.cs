namespace MetaModel
{
	/// <summary>
	/// The decoration an IAP product is shown with; a decorator view shows the group whose decorator
	/// matches the product's. The game names no decoration, so only the plain one is here.
	/// </summary>
	public enum MetaIAPProductDecorator
	{
		None
	}
}
