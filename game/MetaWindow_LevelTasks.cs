/*
 * A level tasks window that shows briefly and then closes itself after a configurable delay.
 * Before opening, it swaps to the level's UI skin, and it handles cancel input with a fixed
 * priority of 5.
 */
using AM.AudioSystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using LandaBex;
using AM.Extensions;
using DG.Tweening;
using LinqToGameObject;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UniRx;
using TMPro;
using AM;
using MetaModel;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_LevelTasks.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_LevelTasks.unity")]
public class MetaWindow_LevelTasks : MetaWindow_LevelBase, IInputCancelPriorityHandler
{
	[Header("Level tasks properties")]
	[SerializeField] private float m_autoCloseTime = 2f;
	[SerializeField] private WindowChangingSkin changingSkin;

	public override void OnWindowOpening()
	{
		base.OnWindowOpening();

		// The timer starts at opening, so with the default 2 seconds the close comes two seconds
		// later. It closes only if the window is still in the Opened state, so a window already
		// closing or closed is left alone.
		this.InvokeAction(m_autoCloseTime, () =>
		{
			if (state == Window.State.Opened)
				CloseWindow();
		});
	}

    public override bool OnCancel()
	{
        return true;
	}

	public int GetCancelPriority()
	{
		return 5;
	}

    public override IEnumerator WindowBeforeOpen()
    {
        if (changingSkin && Level != null)
        {
            changingSkin.Change(Level.UiSkinName);
        }

        return null;
    }
}
