/*
 * Declares three enums: an Inc/Dec/Set action kind, a graded comparison result and an object
 * category.
 */
namespace AM.MetaSystem
{
    public enum MetaActionType
    {
        Inc = 0,
        Dec = 1,
        Set = 2,
    }

    public enum MetaCompareResult
    {
        DifferentOrNull,
        SameObjectType,
        SamePropertySet,
        SameObject,
        Same
    }

    public enum MetaObjectCategory
    {
        BuiltIn,
        Persistent,
        Runtime
    }
}
