/*
 * Condition that sets IsTrue to true when it initializes.
 */
namespace MetaModel
{
    public class MetaConditionAlwaysTrue : MetaCondition
    {
        protected override void OnInitialize()
        {
            IsTrue.Value = true;
        }
    }
}
