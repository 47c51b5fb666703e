/*
 * Condition that reads the EnjoyGameWindowAllow flag from the meta preferences.
 */
using MetaModel;

public class WorldConditionEnjoyGameWindowAllow : WorldConditionBase
{
    protected override bool IsTrue()
    {
        return MetaPreferences.Instance.EnjoyGameWindowAllow;
    }
}
