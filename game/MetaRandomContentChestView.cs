/*
 * Shows a random-content chest with its icon, plus either an unlock progress bar tied to the cost
 * resource's count or an opened or not-opened description. OnObjectChanged does per-object setup:
 * it drops any earlier resource-count registration, acquires the prefab handle and registers for
 * count changes of the cost resource type. OnChanged then refreshes the icon and description on
 * every change. Clicking a closed chest opens its info window.
 */
using AM;
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.SceneSystem;
using AM.WindowSystem;
using MetaModel;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;

public class MetaRandomContentChestView : MetaView<MetaRandomContentChest>, ILazyListener
{
	[SerializeField] private LazyImage m_chestIcon;
	[SerializeField] private UnityEngine.UI.Button m_interactButton;

	[Space]
	[SerializeField] private Transform m_unlockDescriptionParent;
	[SerializeField] private GameObject m_unlockDescriptionNotOpened;
	[SerializeField] private GameObject m_unlockDescriptionOpened;

	[Space]
	[SerializeField] private Transform m_unlockProgressParent;
	[SerializeField] private SimpleProgressBar m_progressBar;
	[SerializeField] private MetaResourceFakeView m_resourceValueFakeView;
	[SerializeField] private TextMeshProUGUI m_progressMaxValue;

	private LazyAsset<GameObject>.Handle m_lazyPrefabHandle;

	/// <summary>
	/// Holds the resource type registered with MetaDispatcher so the same type can be unregistered
	/// later; null means no registration is active.
	/// </summary>
	System.Type referenceToCleanup = null;

	/// <summary>
	/// Cached by OnObjectChanged and read by OnChanged and the progress bar; OnInteract reads
	/// GetObject directly instead.
	/// </summary>
	MetaRandomContentChest obj;

	#region UI Methods
	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();

		// Unregistered before the new object is read, so a previous chest's resource does not keep
		// updating this bar.
		CleanMetaDispatcher();

		obj = GetObject();
		if (obj == null)
			return;

		// The handle is held until OnDestroy releases it.
		obj.ChestPrefab.Acquire(ref m_lazyPrefabHandle, this);

		// A chest with a positive cost in a resource shows the progress bar; otherwise OnChanged
		// shows the description instead.
		if (obj.CostValue > 0 && obj.CostResource != null)
		{
			referenceToCleanup = obj.CostResource.GetType();
			MetaDispatcher.AddTypePropertyDependency(obj.CostResource.GetType(), MetaProperties.Count, OnResourceCountChanged);

			m_unlockProgressParent?.gameObject.SetActive(true);
			m_unlockDescriptionParent?.gameObject.SetActive(false);

			m_progressMaxValue.SetText(obj.CostValue.ToString());

			m_resourceValueFakeView.SetObject(obj.CostResource);

			// The first bar fill runs one frame after the fake view receives its resource.
			RefreshProgressBarNextFrame();
		}

		m_interactButton?.onClick?.RemoveAllListeners();
		m_interactButton?.onClick?.AddListener(OnInteract);
	}

	protected override void OnChanged()
	{
		base.OnChanged();

		if(obj == null)
		{
			return;
		}

		if (m_chestIcon)
		{
			// An opened chest uses its opened icon; every other state uses the closed icon.
			bool opened = (obj.ChestState == MetaRandomContentChest.State.Opened);
			m_chestIcon.sprite = opened ? obj.ChestOpenedIcon : obj.ChestIcon;
		}

		if (obj.CostValue <= 0 || obj.CostResource == null)
		{
			m_unlockProgressParent?.gameObject.SetActive(false);
			m_unlockDescriptionParent?.gameObject.SetActive(true);

			bool opened = (obj.ChestState == MetaRandomContentChest.State.Opened);
			Utils.Helpers.SetActive(m_unlockDescriptionNotOpened, !opened);
			Utils.Helpers.SetActive(m_unlockDescriptionOpened, opened);
		}
	}

	private void OnInteract()
	{
		if (!WindowManager.Initialized)
			return;

		var chest = GetObject();

		if (chest == null)
			return;

		// Only closed chests open the info window; clicks in other states are ignored.
		if (chest.ChestState == MetaRandomContentChest.State.Closed)
		{
			var windowManager = WindowManager.Instance;
			windowManager.OpenWindow<MetaWindow_RandomContentChestInfo>(context: chest);
		}
	}

	private void OnDestroy()
	{
		// The prefab handle and the resource-count registration are both released when the view is
		// destroyed.
		m_lazyPrefabHandle?.Lazy?.Release(ref m_lazyPrefabHandle, this);
		CleanMetaDispatcher();
	}

	public void OnLazyLoaded(LazyObject.Handle handle)
	{
	}

	private void OnResourceCountChanged()
	{
		RefreshProgressBar();
	}

	private void CleanMetaDispatcher()
	{
		if (referenceToCleanup != null)
		{
			MetaDispatcher.RemTypePropertyDependency(referenceToCleanup, MetaProperties.Count, OnResourceCountChanged);
			referenceToCleanup = null;
		}
	}

	public void RefreshProgressBar(bool animate = false)
	{
		if (m_progressBar != null)
		{
			// Progress is (resource count + the fake view's added value) / cost. A count of 30, an
			// added value of 10 and a cost of 80 give 0.5.
			int resToAdd = m_resourceValueFakeView?.AddedValue ?? 0;
			m_progressBar.SetProgress((float)(obj.CostResource.Count + resToAdd) / (float)obj.CostValue, animate);
		}
	}

	public void RefreshProgressBarNextFrame(bool animate = false)
	{
		// The subscription is added to this component, so a pending refresh is dropped if the
		// component is destroyed first.
		Observable.TimerFrame(1).Subscribe(x =>
		{
			RefreshProgressBar(animate);
		}).AddTo(this);
	}
	#endregion
}
