/*
 * Loads the chest's prefab lazily, places an instance under a parent transform and exposes
 * animation playback on it. OnObjectChanged releases any previous handle and acquires a new one.
 * OnLazyLoaded then instantiates the prefab, replacing the old instance, and caches its
 * LootboxAnimationLogic for PlayAnimation.
 */
using AM;
using AM.LazySystem;
using AM.MetaSystem;
using MetaModel;
using System;
using UnityEngine;

public class MetaRandomContentChestInfoView : MetaView<MetaRandomContentChest>, ILazyListener
{
	[SerializeField] private Transform m_prefabParent;
	public string IdleAnimation = "Idle";
	public string OpenAnimation = "Open";

	private LazyAsset<GameObject>.Handle m_currentHandle;
	private GameObject m_currentInstance;

	private LootboxAnimationLogic m_lootboxAnimationLogic;

	#region UI Methods
	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();

		var metaChest = GetObject();
		if (metaChest == null)
		{
			return;
		}

		if (m_prefabParent && metaChest.ChestPrefab)
		{
			// The old handle is released first, so only one prefab load is held at a time.
			if (m_currentHandle != null)
			{
				m_currentHandle.Lazy.Release(ref m_currentHandle, this);
				m_currentHandle = null;
			}

			metaChest.ChestPrefab.Acquire(ref m_currentHandle, this);
		}
	}

	public void OnLazyLoaded(LazyObject.Handle handle)
	{
		// Loads for a handle that has since been replaced are ignored.
		if (handle == m_currentHandle)
		{
			if(m_currentInstance != null)
			{
				UnityEngine.Object.Destroy(m_currentInstance);
			}

			m_currentInstance = m_currentHandle.Asset.InstantiateObject<GameObject>();

			// The instance's own local scale is restored after reparenting, and its position is
			// reset to the parent's origin.
			var oldScale = m_currentInstance.transform.localScale;
			m_currentInstance.transform.SetParent(m_prefabParent);
			m_currentInstance.transform.localPosition = Vector3.zero;
			m_currentInstance.transform.localScale = oldScale;

			m_lootboxAnimationLogic = m_currentInstance.GetComponent<LootboxAnimationLogic>();
		}
	}

	public void OnDestroy()
	{
		if (m_currentHandle != null)
		{
			m_currentHandle.Lazy.Release(ref m_currentHandle, this);
			m_currentHandle = null;
		}
	}
	#endregion

	#region External Calls
	public void PlayAnimation(string animationName, bool loop)
	{
		if (m_lootboxAnimationLogic == null)
		{
			// Calls before the instance has loaded, or with a prefab lacking the component, do
			// nothing.
			return;
		}

		m_lootboxAnimationLogic.PlayAnimation(animationName, loop);
	}
	#endregion
}
