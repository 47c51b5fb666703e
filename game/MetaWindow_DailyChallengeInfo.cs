/*
 * Declares a daily challenge info window that adds no code of its own; its attributes bind it to a
 * prefab and a scene.
 */
using AM.WindowSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

using AM;
using AM.LazySystem;
using AM.MetaSystem;
using UniRx;
using MetaModel;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_DChInfo.prefab"), StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_DChInfo.unity")]
public class MetaWindow_DailyChallengeInfo : LandaBexWindow
{

}
