/*
 * Condition that sets IsTrue to false when it initializes.
 */
namespace MetaModel
{
    public class MetaConditionAlwaysFalse : MetaCondition
    {
        protected override void OnInitialize()
        {
            IsTrue.Value = false;
        }
    }
}
