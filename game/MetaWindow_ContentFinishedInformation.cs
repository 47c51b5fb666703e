/*
 * A window type with no members of its own; its behaviour comes from LandaBexWindow and the prefab
 * and scene its attributes name.
 */
using AM.Extensions;
using AM.WindowSystem;
using LinqToGameObject;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using AM;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_ContentFinishedInformation.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/MetaWindow_ContentFinishedInformation.unity")]
public class MetaWindow_ContentFinishedInformation : LandaBexWindow
{
}
