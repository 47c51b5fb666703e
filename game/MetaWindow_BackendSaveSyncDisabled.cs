/*
 * Declares a window with no behaviour beyond what LandaBexWindow provides; its attributes bind it
 * to its prefab and scene.
 */
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_BackendSaveSyncDisabled.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Backend/MetaWindow_BackendSaveSyncDisabled.unity")]
public class MetaWindow_BackendSaveSyncDisabled : LandaBexWindow
{
}
