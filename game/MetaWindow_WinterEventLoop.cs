/*
 * A winter event map window with no members of its own; its behaviour comes from LandaBexWindow
 * and the prefab and scene its attributes name.
 */
using AM.Extensions;
using AM.WindowSystem;
using LinqToGameObject;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using AM;
using AM.Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Map/MetaWindow_WinterEventLoop.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Map/MetaWindow_WinterEventLoop.unity")]
public class MetaWindow_WinterEventLoop : LandaBexWindow
{
}
