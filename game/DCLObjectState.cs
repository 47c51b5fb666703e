/// <summary>
/// Load states of a DCL object, where Undefined is the default zero value.
/// </summary>
public enum DCLObjectState
{
    Undefined,
    Unloaded,
    Loaded,
    Buffer
}
