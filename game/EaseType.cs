/// <summary>
/// Whether an easing uses an ease function or a curve.
/// </summary>
public enum EaseType
{
    Ease,
    Curve
}
