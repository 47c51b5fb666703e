/*
 * Sets the save archive version for the game's meta manager. When configured, it also suspends
 * autosave while the scene loader's loading screen is visible, re-evaluating one frame after each
 * visibility change.
 */
using System.Collections;
using AM.MetaSystem;
using AM.SaveSystem;
using UniRx;
using UnityEngine;

public class Meta : MetaManager
{
	#region Config

	[SerializeField] private bool m_disableSavingDuringLoading;

	#endregion

	public static new Meta Instance => (Meta)MetaManager.Instance;

	public static new Meta EarlyInstance => (Meta)MetaManager.EarlyInstance;

	public override ArchiveVersion SaveVersion => MetaVersion.Current;

	protected override IEnumerator OnInitialize()
	{
		if (m_disableSavingDuringLoading)
		{
			// Seeds the flag from the current visibility, since the subscription below only reacts
			// to later changes.
			SuspendAutoSave = SceneLoader.EarlyInstance.IsVisible;

			SceneLoader.EarlyInstance.OnLoadingScreenVisibilityChange
				.Where(_ => m_disableSavingDuringLoading)
				.DelayFrame(1)
				.Subscribe(_ =>
				{
					// The callback runs a frame late, so the loader's existence is checked again
					// before reading it.
					if (SceneLoader.Instantiated)
					{
						SuspendAutoSave = SceneLoader.EarlyInstance.IsVisible;
					}
				})
				.AddTo(this);
		}

		return base.OnInitialize();
	}
}
