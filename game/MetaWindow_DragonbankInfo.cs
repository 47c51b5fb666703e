/*
 * An informational map window that takes all its behaviour from LandaBexWindow; its closing
 * override only passes the call on to the base class.
 */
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

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Map/MetaWindow_DragonbankInfo.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Map/MetaWindow_DragonbankInfo.unity")]
public class MetaWindow_DragonbankInfo : LandaBexWindow
{
	public override void OnWindowClosing()
	{
		base.OnWindowClosing();
	}
}
