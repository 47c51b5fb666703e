/// <summary>
/// Comparison operators from Less to GreaterOrEqual, with no not-equal option.
/// </summary>
public enum Operators
{
	Less,
	LessOrEqual,
	Equal,
	Greater,
	GreaterOrEqual
}
