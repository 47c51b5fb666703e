/*
 * A condition that passes exactly when the shared preferences flag EnjoyGameWindowAllow is set.
 */
using MetaModel;

public class ActionConditionEnjoyGameWindowAllow : ActionCondition
{
    protected override bool IsTrue()
    {
        return MetaPreferences.Instance.EnjoyGameWindowAllow;
    }
}
