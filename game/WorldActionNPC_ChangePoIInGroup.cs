/*
 * Action whose only effect is an error log saying to use WorldActionNPC_ChangePoIGroup instead of
 * this type.
 */
using AM;
using AM.ActionSystem;
using AM.LocaleSystem;
using LazyUtils;
using MetaModel;
using UnityEngine;

public class WorldActionNPC_ChangePoIInGroup : WorldActionBase
{
    protected override void ExecuteAction()
    {
        Debug.LogError($"{nameof(WorldActionNPC_ChangePoIInGroup)} is no longer valid. Use {nameof(WorldActionNPC_ChangePoIGroup)} instead!");
    }
}
