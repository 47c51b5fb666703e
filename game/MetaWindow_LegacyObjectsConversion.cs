using System.Collections;
using AM;
using AM.WindowSystem;
using UnityEngine;
using MetaModel;
using Utils;

/// <summary>
/// Window that notifies about converting items to the new system.
/// </summary>
[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/System/MetaWindow_LegacyObjectsConversion.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/System/MetaWindow_LegacyObjectsConversion.unity")]
public class MetaWindow_LegacyObjectsConversion : LandaBexWindow
{
	#region Inspector Assigned

	[SerializeField]
	private LazyMetaObject lazyProductSingleWand;

	[SerializeField]
	private LazyMetaObject lazyProductSingleCross;

	[SerializeField]
	private int wandLockedWindowWidth = 769;

	[SerializeField]
	private int wandUnlockedWindowWidth = 1024;

	[SerializeField]
	private RectTransform windowFrameToScale;

	[SerializeField]
	private GameObject wandUnlockedInfoGroup;
	
	#endregion

	/// <summary>
	/// Save keys that hold counts from the old power-up system.
	/// </summary>
	private const string shuffleKey = "PU_Shuffle";
	private const string columnKey = "PU_DestroyColumn";
	private const string rowKey = "PU_DestroyRow";

	private int crossToAdd;

	private bool wandLocked; // This flow assumes we can't unlock wand in this window due to design decision - either we just got it, or earlier, and are free to be shown the wand info element at opening

	public override IEnumerator WindowBeforeOpen()
	{
		yield return base.WindowBeforeOpen();

		ResourceController wandController = Singleton<MetaControllers>.Instance.Get(MetaResourceType.Wand);
		// A missing wand object, or one that is not a MetaTool, counts as locked.
		wandLocked = (wandController.GetObject() as MetaTool)?.Locked ?? true;
		
		Helpers.SetActive(wandUnlockedInfoGroup, !wandLocked);
		// The wider frame makes room for the wand info group.
		windowFrameToScale.sizeDelta = new Vector2(wandLocked ? wandLockedWindowWidth : wandUnlockedWindowWidth, windowFrameToScale.sizeDelta.y);

		HandleLegacyShuffleCube();
		
		HandleLegacyColumnRow();

		if (!wandLocked)
		{
			HandleNewWand();
		}
	}

	public override void OnWindowOpened()
	{
		ScriptableObject.CreateInstance<MetaProduct>();
	}

	public override void OnWindowClosing()
	{
		base.OnWindowClosing();

		// Shows what was granted. The wand amount of 3 matches HandleNewWand, and it is 0 while
		// the wand is locked.
		if (crossToAdd > 0 || !wandLocked)
		{
			Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_ShopPrize>(
				new ShopProductContentWindowContext(
					new[] { lazyProductSingleCross.MetaObject as MetaProductContent, lazyProductSingleWand.MetaObject as MetaProductContent },
					new[] { crossToAdd, wandLocked ? 0 : 3 }
				));
		}
	}

	/// <summary>
	/// For most users, the value won't exist and this function will do nothing.
	/// </summary>
	private void HandleLegacyShuffleCube()
	{
		// Any value of 0 or more is treated as present and marked handled.
		if (MetaPreferences.Instance.ReadLegacyKey(shuffleKey) >= 0)
		{
			MetaPreferences.Instance.LegacyKeyHandled(shuffleKey);	
		}
	}

	private void HandleLegacyColumnRow()
	{
		int destroyColItems = MetaPreferences.Instance.ReadLegacyKey(columnKey);
		int destroyRowItems = MetaPreferences.Instance.ReadLegacyKey(rowKey);

		// Column and row count both map to cross: as we do not have the original column/row breakdown of count -
		// the player gets as many crosses as they had col/row items combined, to cover both tool types.
		// Additionally 1 is added to pave over the 'cross' that the player previously did already have.
		crossToAdd = Mathf.Max(0, destroyColItems) + Mathf.Max(0, destroyRowItems) + 1;

		ResourceController crossController = Singleton<MetaControllers>.Instance.Get(MetaResourceType.Cross);
		// The current count is replaced, not added to, so running this again gives the same total.
		crossController.CheatTake(crossController.Count());
		crossController.Add(crossToAdd);

		if (destroyColItems > 0)
		{
			MetaPreferences.Instance.LegacyKeyHandled(columnKey);	
		}
		if (destroyRowItems > 0)
		{
			MetaPreferences.Instance.LegacyKeyHandled(rowKey);
		}
	}

	private void HandleNewWand()
	{
		// The wand count is reset to exactly 3.
		ResourceController wandController = Singleton<MetaControllers>.Instance.Get(MetaResourceType.Wand);
		wandController.CheatTake(wandController.Count());
		wandController.Add(3);
	}
}
