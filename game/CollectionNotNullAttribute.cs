/// <summary>
/// Sealed validation marker; its base() call sets Error as the message type.
/// </summary>
public sealed class CollectionNotNullAttribute : BaseValidationAttribute
{
	public CollectionNotNullAttribute() : base()
	{
	}
}
