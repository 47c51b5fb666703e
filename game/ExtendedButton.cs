using UnityEngine.UI;

/// <summary>
/// The game's base for buttons that build on Unity's Button; it adds nothing of its own.
/// </summary>
public class ExtendedButton : Button
{
}
