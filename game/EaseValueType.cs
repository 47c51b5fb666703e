/// <summary>
/// Kinds of value an easing can drive, from float to string.
/// </summary>
public enum EaseValueType
{
    Float,
    Color,
    Vector3,
    Vector2,
    String
}
