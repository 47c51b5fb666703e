/*
 * A winter event level explore window whose pay animation shows the explore cost as a negative
 * change on a resource view. It activates each ticket fly-to item and waits for the slowest flight
 * plus a delay.
 */
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using LandaBex;
using LinqToGameObject;
using Sirenix.OdinInspector;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MetaModel;
using AM;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_WinterEventLevelExplore.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_WinterEventLevelExplore.unity")]
public class MetaWindow_WinterEventLevelExplore : MetaWindow_LevelExplore 
{
	[SerializeField] private FlyTo[] m_ticketsFlyTo;
	[SerializeField] private MetaResourceFakeView m_resourceFakeView;

	[SerializeField] float m_delayAfterFlyTo = 1f;

	protected override IEnumerator PayAnimation()
    {
		if (m_ticketsFlyTo == null)
			yield break;

		//apply values to view resource
		if (m_resourceFakeView != null && Level.Path.ExploreCost != null)
        {
			m_resourceFakeView.AddedValue = -Level.Path.ExploreCost.ClaimCost;
        }

		//fly to with sound for each item
		var maxFlyTime = 0f;
		foreach (FlyTo item in m_ticketsFlyTo)
		{
			Utils.Helpers.SetActiveGameObject(item, true);
			// This keeps the longest flight time, so 0.6 and 0.9 seconds with the default 1 second
			// delay give a 1.9 second wait.
			maxFlyTime = maxFlyTime < item.GetFlyTime() ? item.GetFlyTime() : maxFlyTime;
		}

		yield return new WaitForSeconds(maxFlyTime + m_delayAfterFlyTo);
    }
}
