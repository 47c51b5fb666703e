using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using DG.Tweening;
using LinqToGameObject;
using MetaModel;
using Sirenix.OdinInspector;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using AM;
using Random = UnityEngine.Random;

/// <summary>
/// All behaviour comes from the prefab and LandaBexWindow.
/// </summary>
[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Map/MetaWindow_MainLoop.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Map/MetaWindow_MainLoop.unity")]
public class MetaWindow_MainLoop : LandaBexWindow
{
}
