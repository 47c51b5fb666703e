/// <summary>
/// Validation marker adding nothing; its implicit constructor calls base(), so severity is Error.
/// </summary>
public class NotEmptyOrWhitespaceAttribute : BaseValidationAttribute
{
}
