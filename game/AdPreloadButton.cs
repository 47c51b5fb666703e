/*
 * A button type deriving from ExtendedButton that adds no members of its own.
 */
using UnityEngine.UI;

public class AdPreloadButton : ExtendedButton
{
}
