/*
 * A UI Text subclass whose Awake only calls the base, adding no behaviour of its own.
 */
using UnityEngine.UI;

public class Touchable : Text
{
    protected override void Awake()
    {
        base.Awake();
    }
}
