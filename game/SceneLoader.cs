/*
 * Drives scene switches on top of the base scene loader, keeps the bundle of each loaded scene
 * acquired, and runs a loading canvas with progress and error panels. The public switch methods
 * map a scene kind to a configured scene name and hand it to SwitchToSceneByName. OnWillSwitch
 * acquires bundles for the main and additive scenes and waits for them; OnDidSwitch releases the
 * previous handles and promotes the new ones. OnShowLoading and OnHideLoading change upload
 * budgets, music hold, sleep timeout and visibility events together. UpdateErrors turns manager
 * error flags into one ErrorType, which ShowError records and shows once loading ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.BundleSystem;
using AM.LazySystem;
using AM.SceneSystem;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

[StaticPrefab("Assets/Bundles/Sync/Prefabs/Singletons/(Singleton)SceneLoader.prefab")]
public class SceneLoader : AM.SceneSystem.SceneLoader<SceneLoader>, ILazyListener
{
	private enum ErrorType
	{
		None,
		Connection,
		OutOfSpace,
		Other,
	}

	private enum ProgressMode
	{
		None,
		Loading,
		Starting,
		Downloading,
	}

    public enum TDSceneType
    {
		Bootstrap,
		Sync,
		Meta,
		Gameplay,
        Empty,
    }
    
    public enum Priority
    {
        Default = 0,
        Forced = 1
    }
    
	[SerializeField, Header("Scenes")]
	private string m_bootstrapScene;

    [SerializeField]
	private string m_syncScene;

    [SerializeField]
	private string m_metaScene;

    [SerializeField]
	private string m_gameplayScene;

    [SerializeField]
	private string m_intro1Scene;

    [SerializeField]
	private string m_intro2Scene;

	[SerializeField]
	private string m_emptyScene;

	[SerializeField, Header("UI")]
	private Canvas m_loadingCanvas;
	
	[SerializeField, Header("Errors")]
	private GameObject m_connectionError;

	[SerializeField]
	private GameObject m_syncError;

	[SerializeField]
	private GameObject m_otherError;

	[SerializeField]
	private GameObject m_outOfSpaceError;

	[SerializeField, Header("Loading optimization")]
	private bool m_optimizeLoadingTimes = true;

	[SerializeField]
	private int m_additionalLoadingTimeSlice = 2;

	[SerializeField]
	private int m_additionalLoadingBufferSize;

	/// <summary>
	/// Handle for the bundle of the scene now loaded. It is released only in OnDidSwitch or
	/// OnFinalize, so the old scene's bundle stays loaded until the new scene is in.
	/// </summary>
	private LazyBundle.Handle m_currentSceneBundleHandle;

	/// <summary>
	/// Handle acquired in OnWillSwitch for the scene being switched to. OnDidSwitch moves it into
	/// m_currentSceneBundleHandle.
	/// </summary>
	private LazyBundle.Handle m_targetSceneBundleHandle;

	private List<LazyBundle.Handle> m_currentAdditiveSceneBundleHandles = new List<LazyBundle.Handle>();

	/// <summary>
	/// OnDidSwitch swaps this list with the current list, so the two lists are reused and never
	/// reallocated.
	/// </summary>
	private List<LazyBundle.Handle> m_targetAdditiveSceneBundleHandles = new List<LazyBundle.Handle>();

	/// <summary>
	/// Lets the per-frame poll in OnInitialize re-run UpdateErrors at most about once a second.
	/// </summary>
	private float m_lastErrorUpdateTime;

	private SleepTimeoutManager.SleepTimeoutRequest m_sleepTimeoutRequest;

	private Subject<bool> m_onLoadingScreenVisibilityChange;

	/// <summary>
	/// Latest error found by UpdateErrors. It can differ from m_currentError, which is the error
	/// the panels actually show.
	/// </summary>
	private ErrorType m_error = ErrorType.None;

	private ErrorType m_currentError = ErrorType.None;

	[Space(20f), ReadOnly]
	public readonly FloatReactiveProperty Progress = new FloatReactiveProperty();
    
	public bool InBootstrap => CurrentSceneName == m_bootstrapScene;
	public bool InSync => CurrentSceneName == m_syncScene;
	public bool InMeta => CurrentSceneName == m_metaScene;
	/// <summary>
	/// activeSelf checks only the canvas object's own flag, which OnShowLoading and OnHideLoading
	/// set.
	/// </summary>
	public bool IsVisible => m_loadingCanvas != null && m_loadingCanvas.gameObject.activeSelf;

	/// <summary>
	/// The other In* properties compare CurrentSceneName. This one asks SceneManager whether the
	/// gameplay scene is loaded at all.
	/// </summary>
	public bool InGameplay
	{
		get
		{
			Scene scene = SceneManager.GetSceneByName(m_gameplayScene);
			return scene.IsValid() && scene.isLoaded;
		}
	}

	/// <summary>
	/// The subject is created on first access. Until something subscribes, the show and hide hooks
	/// send no events.
	/// </summary>
	public IObservable<bool> OnLoadingScreenVisibilityChange => m_onLoadingScreenVisibilityChange ?? (m_onLoadingScreenVisibilityChange = new Subject<bool>());

	/// <summary>
	/// Bootstrap and Sync throw here, while SwitchToSync below still reaches the sync scene
	/// directly.
	/// </summary>
	public void SwitchTo(TDSceneType sceneType, Priority priority, object context = null)
	{
		switch (sceneType)
		{
			case TDSceneType.Meta:
				SwitchToMeta(priority, context);
				break;
			case TDSceneType.Gameplay:
				SwitchToGameplay(priority, context);
				break;
			case TDSceneType.Empty:
				SwitchToEmpty(priority, context);
				break;
			case TDSceneType.Bootstrap:
				throw new InvalidOperationException("Switching to Bootstrap is not allowed. Use App.Reset instead.");
			case TDSceneType.Sync:
				throw new InvalidOperationException("Switching to Sync is not allowed. Use App.Reset instead.");
			default:
				throw new ArgumentOutOfRangeException(nameof(sceneType), sceneType, null);
		}
	}
    
	public void SwitchToSync(Priority priority)
	{
		SwitchToSceneByName(m_syncScene, (int)priority);
	}

	public void SwitchToMeta(Priority priority, object context)
	{
		SwitchToSceneByName(m_metaScene, (int)priority, context);
	}

	public void SwitchToGameplay(Priority priority, object context, string[] additiveSceneNamesOverride = null)
	{
		SwitchToSceneByName(m_gameplayScene, (int)priority, context, additiveSceneNamesOverride);
	}

	public void SwitchToEmpty(Priority priority, object context, string[] additiveSceneNamesOverride = null)
	{
		SwitchToSceneByName(m_emptyScene, (int)priority, context, additiveSceneNamesOverride);
	}
    
	public void SwitchToIntro1(Priority priority)
	{
		SwitchToSceneByName(m_intro1Scene, (int)priority);
	}
	
	public void SwitchToIntro2(Priority priority)
	{
		SwitchToSceneByName(m_intro2Scene, (int)priority);
	}

	protected override void OnShowLoading()
	{
		base.OnShowLoading();

		// Example: a slice of 2 with the default addition of 2 becomes 4 on show and 2 again on
		// hide. The Min and Max bounds keep the slice within 2..33 and the buffer within 8..512.
		if (m_optimizeLoadingTimes)
		{
			QualitySettings.asyncUploadTimeSlice =
				Mathf.Min(33, QualitySettings.asyncUploadTimeSlice + m_additionalLoadingTimeSlice);
			QualitySettings.asyncUploadBufferSize =
				Mathf.Min(512, QualitySettings.asyncUploadBufferSize + m_additionalLoadingBufferSize);
		}

		if (m_loadingCanvas != null)
		{
			m_loadingCanvas.gameObject.SetActive(true);
			m_loadingCanvas.enabled = true;
		}

		Progress.Value = 0f;

		// Disposes an earlier request first, so showing the screen twice does not leave one open.
		m_sleepTimeoutRequest?.Dispose();
		m_sleepTimeoutRequest = SleepTimeoutManager.EarlyInstance.Request(-1);

		AM.AudioSystem.AudioManager.HoldMusic = true;

		m_onLoadingScreenVisibilityChange?.OnNext(true);
	}

	protected override void OnHideLoading()
	{
		base.OnHideLoading();

		if (m_optimizeLoadingTimes)
		{
			QualitySettings.asyncUploadTimeSlice =
				Mathf.Max(2, QualitySettings.asyncUploadTimeSlice - m_additionalLoadingTimeSlice);
			QualitySettings.asyncUploadBufferSize =
				Mathf.Max(8, QualitySettings.asyncUploadBufferSize - m_additionalLoadingBufferSize);
		}

		if (m_loadingCanvas != null)
		{
			m_loadingCanvas.enabled = false;
			m_loadingCanvas.gameObject.SetActive(false);
		}

		if (m_sleepTimeoutRequest != null)
		{
			m_sleepTimeoutRequest.Dispose();
			m_sleepTimeoutRequest = null;
		}

		AM.AudioSystem.AudioManager.HoldMusic = false;

		// An error recorded while loading is put on screen now. ShowError re-checks InGameplay and
		// IsLoading before deciding what to show.
		if (m_currentError != m_error)
		{
			ShowError(m_error);
		}

		m_onLoadingScreenVisibilityChange?.OnNext(false);
	}

	protected override void OnProgress(float progress)
	{
		base.OnProgress(progress);

		// Skips setting Progress when the value is within float.Epsilon of the current one.
		if (Progress.HasValue && Math.Abs(Progress.Value - progress) <= float.Epsilon)
		{
			return;
		}

		Progress.Value = progress;
	}

	/// <summary>
	/// Returning null means the main scene has no bundle and there is nothing to wait for. Additive
	/// scenes without a bundle are skipped. Otherwise the returned WaitUntil holds the switch until
	/// every acquired handle reports Done.
	/// </summary>
	protected override IEnumerator OnWillSwitch(string fromScenePath, string toScenePath, string[] additiveScenePaths)
	{
		m_targetSceneBundleHandle = AcquireSceneBundle(toScenePath);
		if (m_targetSceneBundleHandle == null)
		{
			return null;
		}

		foreach (string scenePath in additiveScenePaths ?? Enumerable.Empty<string>())
		{
			LazyBundle.Handle handle = AcquireSceneBundle(scenePath);
			if (handle == null)
			{
				continue;
			}

			m_targetAdditiveSceneBundleHandles.Add(handle);
		}
		
		return new WaitUntil(() => 
			m_targetSceneBundleHandle.Done &&
			m_targetAdditiveSceneBundleHandles.All(handle => handle.Done));
	}

	/// <summary>
	/// Returns null when no bundle contains the scene. Acquire fills the handle and registers this
	/// object as the listener.
	/// </summary>
	private LazyBundle.Handle AcquireSceneBundle(string scenePath)
	{
		LazyBundle bundleWithScene = BundleManager.Instance.GetBundleWithScene(scenePath);
		if (bundleWithScene == null)
		{
			return null;
		}

		LazyBundle.Handle handle = null;
		Development.LogFormat("Acquiring Bundle '{0}' for scene '{1}'", bundleWithScene.BundleName, scenePath);
		bundleWithScene.Acquire(ref handle, this);
		return handle;
	}

	/// <summary>
	/// Releases the old scene's handles before promoting the target ones. The swapped-in target
	/// list is the old current list, which ReleaseAdditiveBundles has already emptied.
	/// </summary>
	protected override IEnumerator OnDidSwitch(string fromScenePath, string toScenePath)
	{
		ReleaseBundle(ref m_currentSceneBundleHandle);
		ReleaseAdditiveBundles(m_currentAdditiveSceneBundleHandles);

		m_currentSceneBundleHandle = m_targetSceneBundleHandle;
		m_targetSceneBundleHandle = null;
		
		var handleListCache = m_currentAdditiveSceneBundleHandles;
		m_currentAdditiveSceneBundleHandles = m_targetAdditiveSceneBundleHandles;
		m_targetAdditiveSceneBundleHandles = handleListCache;
		m_targetAdditiveSceneBundleHandles.Clear();

		if (m_currentError != m_error)
		{
			ShowError(m_error);
		}
		
		return null;
	}

	/// <summary>
	/// A scene path known to BundleManager wins; otherwise the base lookup is used.
	/// </summary>
	protected override string ResolveScenePathFromName(string sceneName)
	{
		if (BundleManager.Instance.GetBundleWithSceneName(sceneName, out string scenePath) != null)
		{
			return scenePath;
		}

		return base.ResolveScenePathFromName(sceneName);
	}

	protected override IEnumerator OnInitialize()
	{
		IEnumerator baseInitialization = base.OnInitialize();
		if (baseInitialization != null)
		{
			yield return baseInitialization;
		}

		// Subscribes only to managers that already exist. UpdateErrors still reads
		// BundleManager.EarlyInstance directly.
		if (BundleManager.Instantiated)
		{
			BundleManager.EarlyInstance.ErrorFlagsChanged += UpdateErrors;
		}
		if (SpaceKeeper.Instantiated)
		{
			SpaceKeeper.EarlyInstance.ErrorFlagsChanged += UpdateErrors;
		}
		if (InternetManager.Instantiated)
		{
			InternetManager.EarlyInstance.ErrorFlagsChanged += UpdateErrors;
		}
		
		UpdateErrors();
		Cheats.AddCheats(this);

		// While the canvas is visible, errors are re-evaluated on any frame more than one second
		// after the last evaluation. AddTo ends the subscription with this object.
		this.UpdateAsObservable().Subscribe(_ => 
		{
			if (!IsVisible)
			{
				return;
			}

			if (Time.realtimeSinceStartup - m_lastErrorUpdateTime > 1f)
			{
				UpdateErrors();
			}
		}).AddTo(this);
	}

	protected override void OnFinalize()
	{
		base.OnFinalize();
		
		Cheats.RemCheats(this);

		// Both current and target handles are released, which also covers a switch that acquired
		// bundles but never reached OnDidSwitch.
		ReleaseBundle(ref m_currentSceneBundleHandle);
		ReleaseBundle(ref m_targetSceneBundleHandle);
		ReleaseAdditiveBundles(m_currentAdditiveSceneBundleHandles);
		ReleaseAdditiveBundles(m_targetAdditiveSceneBundleHandles);

		if (BundleManager.Instantiated)
		{
			BundleManager.EarlyInstance.ErrorFlagsChanged -= UpdateErrors;
		}
		if (SpaceKeeper.Instantiated)
		{
			SpaceKeeper.EarlyInstance.ErrorFlagsChanged -= UpdateErrors;
		}
		if (InternetManager.Instantiated)
		{
			InternetManager.EarlyInstance.ErrorFlagsChanged -= UpdateErrors;
		}

		// The subject is completed and disposed, then nulled, so a later access to the property
		// creates a fresh one.
		if (m_onLoadingScreenVisibilityChange != null)
		{
			m_onLoadingScreenVisibilityChange.OnCompleted();
			m_onLoadingScreenVisibilityChange.Dispose();
			m_onLoadingScreenVisibilityChange = null;
		}
	}

	public void OnLazyLoaded(LazyObject.Handle handle)
	{
	}

	private void ReleaseBundle(ref LazyBundle.Handle handle)
	{
		if (handle != null)
		{
			Development.LogFormat("Releasing Bundle '{0}'", handle.Lazy.BundleName);
			handle.Lazy.Release(ref handle, this);
		}
	}

	/// <summary>
	/// Releases each handle in the list, then empties the list so the handles are not released
	/// twice.
	/// </summary>
	private void ReleaseAdditiveBundles(List<LazyBundle.Handle> handles)
	{
		if (handles == null)
		{
			return;
		}
		
		for (int i = 0, n = handles.Count; i < n; i++)
		{
			LazyBundle.Handle handle = handles[i];
			Development.LogFormat("Releasing additive Bundle '{0}'", handle.Lazy.BundleName);
			handle.Lazy.Release(ref handle, this);
		}
		
		handles.Clear();
	}
	
	/// <summary>
	/// Order of precedence: out of space, then connection, then restore-skipped, then none. A
	/// connection problem counts only while some non-built-in required bundle is unavailable. Being
	/// offline with every required bundle present therefore yields None. The time stamp feeds the
	/// one-second poll.
	/// </summary>
	private void UpdateErrors()
	{
		BundleErrorFlags bundleErrors = BundleManager.EarlyInstance.ErrorFlags;

		var internetError = (bundleErrors & BundleErrorFlags.ErrorFlag_ConnectionError) != 0;
		internetError |= (bundleErrors & BundleErrorFlags.ErrorFlag_BundleDownloadError) != 0;
		
		internetError |= InternetManager.Initialized && !InternetManager.Instance.IsConnected();
		if (internetError)
		{
			internetError &= BundleManager.Initialized && BundleManager.Instance.Bundles.Any(b => !b.IsBuiltIn && b.RequestLevel == LazyRequestLevel.Required && b.Availability != LazyAvailability.Available);
		}
		var otherError = (bundleErrors & BundleErrorFlags.ErrorFlag_RestoreSkipped) != 0;

		if ((SpaceKeeper.Initialized && !SpaceKeeper.Instance.HasEnoughFreeSpace()) ||
			(bundleErrors & BundleErrorFlags.ErrorFlag_OutOfSpace) != 0)
		{
			ShowError(ErrorType.OutOfSpace);
		}
		else if (internetError)
		{
			ShowError(ErrorType.Connection);
		}
		else if (otherError)
		{
			ShowError(ErrorType.Other);
		}
		else
		{
			ShowError(ErrorType.None);
		}
	    
		m_lastErrorUpdateTime = Time.realtimeSinceStartup;
	}
    
	private void ShowError(ErrorType error)
	{
		// Compares with both the shown error and m_error; a call with the error already on screen
		// and recorded leaves m_error as it was.
		if (m_currentError == error && m_error == error)
		{
			return;
		}

		m_error = error;
		// During gameplay outside a scene load, panels stay hidden but m_error still records the
		// error. OnHideLoading and OnDidSwitch show it later.
		m_currentError = (InGameplay && !IsLoading) ? ErrorType.None : error;
		
		if (m_connectionError != null)
		{
			m_connectionError.SetActive(ErrorType.Connection == m_currentError);
		}
		if (m_otherError != null)
		{
			m_otherError.SetActive(ErrorType.Other == m_currentError);
		}
		if (m_outOfSpaceError != null)
		{
			m_outOfSpaceError.SetActive(ErrorType.OutOfSpace == m_currentError);
		}
	}

	/// <summary>
	/// Does nothing until both SceneLoader and BundleManager are initialized; the same holds for
	/// OnLazyDownloadFinish.
	/// </summary>
	public static void OnLazyDownloadStart()
	{
		if (!Initialized || !BundleManager.Initialized)
		{
			return;
		}

		Instance.ShowOrHideDownloadScreen(nameof(OnLazyDownloadStart));
	}

	public static void OnLazyDownloadFinish()
	{
		if (!Initialized || !BundleManager.Initialized)
		{
			return;
		}
		
		Instance.ShowOrHideDownloadScreen(nameof(OnLazyDownloadFinish));
	}

	/// <summary>
	/// Shows the screen when a required non-built-in bundle is unavailable and the screen is
	/// hidden. Hides it only when nothing is pending, the screen is visible and no scene load runs,
	/// so a scene load keeps its screen.
	/// </summary>
	private void ShowOrHideDownloadScreen(string @event)
	{
		var isDownloading = BundleManager.Instance.Bundles.Any(b => b.RequestLevel == LazyRequestLevel.Required && b.Availability != LazyAvailability.Available && !b.IsBuiltIn);
		
		var loaderVisible = Instance.IsVisible;
		
		var shouldShowDownloadScreen = isDownloading && !loaderVisible;
		var shouldHideDownloadScreen = !isDownloading && loaderVisible && !IsLoading;

		if (!shouldHideDownloadScreen && !shouldShowDownloadScreen)
		{
			return;
		}
		
		Development.Log($"{@event}: isDownloading={isDownloading}, loaderVisible={loaderVisible}, shouldShow={shouldShowDownloadScreen}, shouldHide={shouldHideDownloadScreen}");
		
		if (shouldShowDownloadScreen)
		{
			OnShowLoading();
		}
		else if (shouldHideDownloadScreen)
		{
			OnHideLoading();
		}
	}
}
