/*
 * Keeps the local game save and a cloud copy, stored as player data, in step: on each sync attempt
 * it either uploads the local save, or replaces it with the downloaded one and restarts the app,
 * or just records that both already match. Initialize must run first. It wires many triggers
 * (authentication, level won, reconnect, currency and decoration changes, purchases and a regular
 * timer), and each of them calls TryToSync, which filters out offline, unauthenticated or busy
 * cases before starting Sync. Sync fetches the online save and stops syncing for good if that save
 * comes from a newer app version. It then compares hashes and otherwise asks ResolveSaveConflict
 * for a resolution, which may wait for the player to choose in a window. Sync counters, the last
 * sync time and the last synced hash are kept in PlayerPrefs, while m_syncing and
 * SyncDisabledReason are the shared state that gate every new attempt.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using UniRx.Async;
using MetaModel;
using Newtonsoft.Json;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class PlayfabCloudSaveService : MonoBehaviour, IBackendCloudSaveService
{
    /// <summary>
    /// Outcome of conflict resolution that Sync switches on. ABORT (and any unlisted value) fails
    /// the sync, SYNCED records success without any transfer, USE_LOCAL uploads, and both
    /// USE_ONLINE variants download the save and restart the app.
    /// </summary>
    public enum ConflictSaveResoultion
    {
        ABORT = 0,
        USE_LOCAL = 1,
        USE_ONLINE = 2,
        USE_ONLINE_WITH_NOTICE = 3,
        SYNCED = 4
    }

    #region keys

    /// <summary>
    /// PlayerPrefs keys. Their values survive app restarts, unlike SyncAttemptCount and
    /// SyncSuccessCount, which start at zero in every session.
    /// </summary>
    public const string PersistentSyncSuccessCountKey = "LandaBex.PlayfabCloudSaveService.PersistentSyncSuccessCount";
    public const string LastSyncedTimeStampKey = "LandaBex.PlayfabCloudSaveService.LastSyncTimestamp";
    public const string LastSyncedHashKey = "LandaBex.PlayfabCloudSaveService.LastSyncedHash";

    /// <summary>
    /// Put in front of every player-data key of the current save, in fetch, upload and clear
    /// requests alike.
    /// </summary>
    public const string CurrentSavePrefix = "Save.Current.";

    #endregion

    #region fields

    private Backend m_backend;
    private bool m_initialized;

    #region sync

    /// <summary>
    /// Seconds until the next automatic attempt, counted from the last time ScheduleRegularSync
    /// ran. Zero or a negative value turns regular sync off, because ScheduleRegularSync then
    /// returns before creating a timer.
    /// </summary>
    [SerializeField]
    [Sirenix.OdinInspector.LabelText("Auto-sync delay")]
    [Tooltip("Delay between auto sync attempts (in seconds).")]
    private float m_regularSyncDelay = 180;

    /// <summary>
    /// Holds the single pending regular-sync timer. It is disposed before a new one is created and
    /// when the app is about to restart.
    /// </summary>
    private IDisposable m_regularSyncSub;
    /// <summary>
    /// Non-null while a retry is queued behind a running sync, which limits the queue to one retry
    /// at a time.
    /// </summary>
    private IDisposable m_scheduledSub;

    /// <summary>
    /// Set just before Sync's first yield and reset by the DisposableAction in Sync; both TryToSync
    /// and Sync refuse to start while it is true.
    /// </summary>
    private bool m_syncing;
    /// <summary>
    /// Set by GetOnlineSave so that Sync can tell a failed request (null result, flag true) from
    /// having no online save at all (null result, flag false).
    /// </summary>
    private bool m_lastOnlineSaveFetchFailed;

    /// <summary>
    /// Written into the uploaded save's metadata by UploadSave. Sync clears it at the start of each
    /// attempt, and the resolution paths that upload set it to their reason.
    /// </summary>
    private string UploadReason { get; set; }

    /// <summary>
    /// True when the most recent ResolveSaveConflict handed the decision to the player.
    /// </summary>
    public bool WasLastResolveManual { get; private set; }

    #endregion

    #endregion

    #region properties

    /// <summary>
    /// Stored as a tick count in a string, because PlayerPrefs has no 64-bit type: a value is
    /// written as Ticks.ToString() and read back with Convert.ToInt64. Returns null when the key is
    /// absent, and assigning null deletes the key.
    /// </summary>
    public DateTime? LastSyncTimeStamp
    {
        get
        {
            if (PlayerPrefs.HasKey(LastSyncedTimeStampKey))
                return new DateTime(Convert.ToInt64(PlayerPrefs.GetString(LastSyncedTimeStampKey)));

            return null;
        }
        set
        {
            if (!value.HasValue)
            {
                PlayerPrefs.DeleteKey(LastSyncedTimeStampKey);
                return;
            }

            PlayerPrefs.SetString(LastSyncedTimeStampKey, value.Value.Ticks.ToString());
        }
    }

    /// <summary>
    /// Hash of the save last confirmed on both sides; null when it was never stored.
    /// ResolveSaveConflict compares it with the online hash to see whether the cloud copy has
    /// changed since the last sync.
    /// </summary>
    public string LastSyncedHash
    {
        get { return PlayerPrefs.GetString(LastSyncedHashKey, null); }
        set { PlayerPrefs.SetString(LastSyncedHashKey, value); }
    }

    /// <summary>
    /// Session-only counters. SyncAttemptCount == 0 is what lets the authentication trigger start
    /// the first sync of a session.
    /// </summary>
    public int SyncAttemptCount { get; private set; }
    public int SyncSuccessCount { get; private set; }
    
    /// <summary>
    /// Sync counts as disabled as soon as any reason string is set. No code here sets the reason
    /// back to null, so once disabled it stays disabled for the lifetime of this instance.
    /// </summary>
    private bool SyncDisabled
    {
        get
        {
            return (this.SyncDisabledReason != null);
        }
    }
    
    private string SyncDisabledReason { get; set; }
    
    /// <summary>
    /// Survives restarts and is clamped to zero or more on write. Zero means no sync has succeeded
    /// on this device, and in that case ResolveSaveConflict asks the player about any hash
    /// mismatch.
    /// </summary>
    public int PersistentSyncSuccessCount
    {
        get { return PlayerPrefs.GetInt(PersistentSyncSuccessCountKey); }
        private set
        {
            int val = Mathf.Max(0, value);
            PlayerPrefs.SetInt(PersistentSyncSuccessCountKey, val);
        }
    }
        
    #endregion

    /// <summary>
    /// After an account is unlinked, all counters and sync markers are reset, so a later link
    /// behaves like a first sync and any conflict goes to the player.
    /// </summary>
    private void OnAuthenticationUnlinked(BackendAuthenticationProviders _)
    {
        SyncAttemptCount = 0;
        SyncSuccessCount = 0;
        PersistentSyncSuccessCount = 0;

        LastSyncTimeStamp = null;
        LastSyncedHash = null;
    }

    #region IBackendCloudSaveService impl

    /// <summary>
    /// Must complete before syncing really starts, because Sync waits up to 10 seconds for
    /// m_initialized. The order is: listen for unlinks, wait for the loader and the meta systems,
    /// request a local save, then wire the triggers. Always returns true.
    /// </summary>
    public async UniTask<bool> Initialize(Backend manager)
    {
        m_backend = manager;

        // Listen for link removing. The save should be cleared if this happens,
        // but clearing the sync info resets sync attempt counters and prevents the sync,
        // in case the player links this account somewhere down the line (e.g. Apple ID).
        m_backend
            .OnAccountUnlink
            .Subscribe(OnAuthenticationUnlinked)
            .AddTo(this);
            
        while (!SceneLoader.Instantiated) await UniTask.Yield(); // await Early/loader load
        await MetaManager.WaitUntilInitialized();
        await MetaControllers.WaitUntilInitialized();

        // Requested before any trigger is wired, so the first comparison can read an up-to-date
        // local save.
        Meta.Instance.RequestSave();
            
        this.ScheduleSyncAttempts();

        m_initialized = true;
        return true;
    }

    /// <summary>
    /// Fire-and-forget: the clear result is discarded, and failures only show up in
    /// RemoveOnlineSave's log.
    /// </summary>
    public void ClearOnlineSave()
    {
        this.RemoveOnlineSave(CurrentSavePrefix).Forget();
    }

    public bool IsSyncing()
    {
        return m_syncing;
    }

    /// <summary>
    /// Entry point for every trigger. It returns true only when a Sync was actually started, and
    /// false when sync is disabled, the device is offline, the user is not authenticated, or a sync
    /// is already running. The diagnostic line is logged only when a reason is passed.
    /// </summary>
    public bool TryToSync(string reason = null)
    {
        if (this.SyncDisabled)
            return false;

        // The null-conditional chain makes a call made before Initialize (m_backend still null)
        // count as unauthenticated instead of throwing.
        var isAuthenticated = m_backend?.Auth?.IsAuthenticated() ?? false;
        var isSyncing = this.IsSyncing();
        var internetStatus = Application.internetReachability;

        if (!string.IsNullOrEmpty(reason))
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Sync attempt : {reason}");
            sb.Append($"(Authenticated={isAuthenticated}, IsSyncing={isSyncing}, NetworkReachability={internetStatus})");
            DevelopmentBase<Backend.Development>.Log(sb.ToString());
        }

        if (internetStatus == NetworkReachability.NotReachable)
            return false;

        if (!isAuthenticated)
            return false;

        if (isSyncing)
        {
            // Only one retry is queued; further calls that arrive while a retry is pending are
            // simply dropped.
            if (m_scheduledSub == null)
            {
                DevelopmentBase<Backend.Development>.Log($"Sync attempt point delayed because already syncing - will attempt again after current sync");
                // Polls every 2 s and takes the first tick on which no sync is running, then waits
                // 1 s more. Example: if the running sync ends 5 s after subscription, the 6 s tick
                // passes the filter and the retry runs at about 7 s.
                m_scheduledSub = Observable.Interval(TimeSpan.FromSeconds(2))
                    .Where(_ => !this.IsSyncing())
                    .Take(1)
                    .Delay(TimeSpan.FromSeconds(1))
                    .Subscribe(_ =>
                    {
                            // Cleared before the call, so that call can queue a fresh retry if
                            // another sync has started in the meantime.
                            m_scheduledSub = null;
                            this.TryToSync($"Scheduled after current sync");
                    })
                    .AddTo(this);
            }
            return false;
        }

        // Sync is not awaited and its result is dropped here, so a true return only means that an
        // attempt began.
        this.Sync().Forget();

        return true;
    }

    #endregion

    /// <summary>
    /// Registers every automatic trigger once and is called only from Initialize. Each trigger only
    /// calls TryToSync, so all gating stays in one place.
    /// </summary>
    private void ScheduleSyncAttempts()
    {
        // Fires only while no attempt has been made in this session, so later re-authentications
        // do not trigger a sync.
        m_backend
            .OnAuthenticated
            .Where(_ => SyncAttemptCount == 0)
            .Subscribe(_ => {
                this.TryToSync("First sync after authentication");
            })
            .AddTo(this);
            
        // After each won level, waits for the next change that leaves the loading screen hidden,
        // so the sync runs back in the meta scene and not during the transition. Take(1) makes
        // this a one-shot subscription for each win.
        var levelWonHandler = new Action<MetaMatch3Level>((level) =>
        {
            SceneLoader
                .EarlyInstance
                .OnLoadingScreenVisibilityChange
                .Where(_ => !SceneLoader.EarlyInstance.IsVisible)
                .Take(1)
                .Subscribe(_ => {
                    this.TryToSync("After level won and returned to meta");
                })
                .AddTo(this);
        });

        // LevelWon is a plain C# event, so the handler is removed when this component is
        // destroyed.
        this
            .OnDestroyAsObservable()
            .Subscribe(_ => MetaMatch3Level.LevelWon -= levelWonHandler);

        MetaMatch3Level.LevelWon += levelWonHandler;
            
        // Wired only if InternetManager exists at this moment. The 2 s throttle merges bursts of
        // state changes into one event, and an attempt runs only if the device is connected
        // afterwards.
        if (InternetManager.Instantiated)
            InternetManager
                .EarlyInstance
                .OnStateChanged
                .Throttle(TimeSpan.FromSeconds(2))
                .Where(_ => InternetManager.Initialized && InternetManager.Instance.IsConnected())
                .Subscribe(_ => 
                {
                    this.TryToSync("Internet reconnect.");
                })
                .AddTo(this);
            
        // Each change to the Count of flames, coins or lives triggers an attempt. A listener is
        // skipped when its object is missing.
        var flames = AM.Singleton<MetaControllers>.Instance.Flames.GetObject();
        if (flames != null) MetaDispatcher.AddObjectPropertyListener(flames, MetaProperties.Count, () =>
        {
            this.TryToSync("Dragon breath count changed");
        });

        var coins = AM.Singleton<MetaControllers>.Instance.Coins.GetObject();
        if (coins != null) MetaDispatcher.AddObjectPropertyListener(coins, MetaProperties.Count, () =>
        {
            this.TryToSync("Coins count changed");
        });

        var lives = AM.Singleton<MetaControllers>.Instance.Lives.GetObject();
        if (lives != null) MetaDispatcher.AddObjectPropertyListener(lives, MetaProperties.Count, () =>
        {
            this.TryToSync("Lives count changed");
        });

        // A type-wide listener: changing the selected variant of any decoration of this type
        // triggers an attempt.
        MetaDispatcher.AddTypePropertyListener(typeof(MetaDecorationWithVariants), MetaProperties.SelectedVariant, () =>
        {
            this.TryToSync("Meta decoration selected variant changed.");
        });

        // Only succeeded purchases whose product is a MetaIAPProduct trigger an attempt.
        ProductsController
            .EarlyInstance
            .OnPurchaseAsObservable()
            .Where(m => m.State == PurchaseMessage.PurchaseState.Succeeded && (m.Product is MetaIAPProduct))
            .Subscribe(_ => 
            {
                this.TryToSync("IAP purchased");
            })
            .AddTo(this);

        // Arms the first regular-sync timer.
        this.ScheduleRegularSync();
    }

    /// <summary>
    /// Creates a one-shot timer, not a repeating one. It is re-armed by OnSuccessfulSync, so
    /// regular attempts follow only the sync paths that call it. With the default of 180, the
    /// attempt fires 180 s later on a main-thread scheduler that ignores time scale.
    /// </summary>
    private void ScheduleRegularSync()
    {
        // Disposing first keeps at most one regular timer pending.
        m_regularSyncSub?.Dispose();

        if (m_regularSyncDelay <= 0)
            return;

        var syncDelay = TimeSpan.FromSeconds(m_regularSyncDelay);
        // DelayFrameSubscription(1) starts the timer one frame later.
        m_regularSyncSub = Observable.Timer(syncDelay, scheduler: Scheduler.MainThreadIgnoreTimeScale)
            .DelayFrameSubscription(1)
            .Subscribe(_ =>
            {
                this.TryToSync($"Regular sync every {syncDelay.TotalSeconds} second(s).");
            })
            .AddTo(this);

        DevelopmentBase<Backend.Development>.Log($"Scheduled next regular sync attempt in {syncDelay.TotalSeconds} second(s).");
    }

    /// <summary>
    /// Rechecks the TryToSync gates because it runs detached, then waits for initialization. Steps:
    /// fetch the full online save; fail if the fetch failed; disable syncing if that save is from a
    /// newer version; succeed at once if the hashes match; otherwise build a local save without the
    /// archive and either resolve a conflict or, when there is no online save, upload it as the
    /// first save.
    /// </summary>
    private async UniTask<bool> Sync()
    {
        if (this.SyncDisabled)
        {
            DevelopmentBase<Backend.Development>.Log("Sync attempt failed, because sync is disabled. Reason: " + this.SyncDisabledReason);
            return false;
        }
        
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            DevelopmentBase<Backend.Development>.LogWarning($"Error while syncing save - network is unreachable.");
            return false;
        }

        if (!m_backend.Auth.IsAuthenticated())
        {
            DevelopmentBase<Backend.Development>.LogError($"Error while syncing save - user is not authenticated.");
            return false;
        }

        if (m_syncing)
        {
            DevelopmentBase<Backend.Development>.LogWarning($"Attempting to sync while already syncing!");
            return false;
        }

        await UniTask.WaitUntil(() => m_initialized).Timeout(TimeSpan.FromSeconds(10));
            
        // UploadReason is reset so a reason from an earlier attempt is not written into this
        // upload.
        SyncAttemptCount++;
        UploadReason = null;

        // Set before the yield, so TryToSync calls made during that frame already see a sync in
        // progress.
        m_syncing = true;
        await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);
        
        try
        {
            // The DisposableAction resets m_syncing on every exit from this block, including early
            // returns and exceptions. The flag stays true while the conflict and notice windows
            // wait for the player, so triggers fired in that time queue a retry.
            using (new DisposableAction(() => m_syncing = false))
            {
                BackendSave metaOnlyOnlineSave = await this.GetOnlineSave(metaOnly: false);
                // A null result without the failure flag means no save exists online, and the code
                // goes on to the first upload.
                if (metaOnlyOnlineSave == null && m_lastOnlineSaveFetchFailed)
                {
                    DevelopmentBase<Backend.Development>.LogWarning("Error while syncing save - failed to retrieve online save.");
                    return false;
                }
                if (metaOnlyOnlineSave != null)
                {
                    #region player appVersion check

                    if (IsCloudSaveFromNewerAppVersion(metaOnlyOnlineSave))
                    {
                        // disable future syncs
                        AM.Singleton<WindowQueueManager>.EarlyInstance.OpenWhenPossible<MetaWindow_BackendSaveSyncDisabled>();
                        // Once a reason is set, every later TryToSync or Sync returns false
                        // straight away.
                        SyncDisabledReason = "Outdated client";
                        DevelopmentBase<Backend.Development>.LogWarning("Cloud sync disabled, because the cloud save is from a newer version of the game.");
                        return true; // avoid recording failure
                    }

                    #endregion

                    // Quick path: this local snapshot includes the archive, and if its hash equals
                    // the online hash, the attempt counts as a success with no conflict resolution
                    // and no upload.
                    var currentForMetaOnlySave = BackendSaveUtility.FromLocalSave(includeArchive: true, includeFilters: true, includeDisplayProfile: true);
                    if (currentForMetaOnlySave != null && currentForMetaOnlySave.meta.file.hash == metaOnlyOnlineSave.meta.file.hash)
                    {
                        this.SyncSuccessCount++;
                        this.PersistentSyncSuccessCount++;
                        this.LastSyncTimeStamp = AM.Singleton<MetaTimeManager>.Instantiated ? AM.Singleton<MetaTimeManager>.EarlyInstance.utcNow : DateTime.UtcNow;
                        DevelopmentBase<Backend.Development>.Log("Player is synced - online save is identical to local one.");
                        this.OnSuccessfulSync();
                        return true;
                    }
                }

                // The snapshot used for resolution and upload excludes the archive.
                BackendSave currentSave = BackendSaveUtility.FromLocalSave(includeArchive: false, includeFilters: true, includeDisplayProfile: true);

                // check if there is already some saved data online
                if (metaOnlyOnlineSave != null)
                {
                    #region conflict resolution

                    DevelopmentBase<Backend.Development>.Log($"Resolving save conflict.");
                    // Can take a long time, because the resolver may wait for a choice in a
                    // window.
                    var resolution = await this.ResolveSaveConflict(currentSave, metaOnlyOnlineSave);
                    DevelopmentBase<Backend.Development>.Log($"Online save resolution chosen: "+resolution);

                    switch (resolution)
                    {
                        #region SYNCED

                        // The hashes already match: success is recorded and the online hash is
                        // stored for later resolutions.
                        case ConflictSaveResoultion.SYNCED:
                            SyncSuccessCount++;
                            PersistentSyncSuccessCount++;
                            LastSyncTimeStamp = (AM.Singleton<MetaTimeManager>.Instantiated ? AM.Singleton<MetaTimeManager>.EarlyInstance.utcNow : DateTime.UtcNow);
                            LastSyncedHash = metaOnlyOnlineSave.meta.file.hash;
                            return true;

                        #endregion

                        #region USE_LOCAL

                        case ConflictSaveResoultion.USE_LOCAL:
                            // Asks for a fresh local save, waits until after late update, then
                            // rebuilds the snapshot so the upload carries the newest state.
                            MetaManager.RequestSaveIfHasInstance();
                            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);
                            currentSave = BackendSaveUtility.FromLocalSave(includeArchive: false, includeFilters: true, includeDisplayProfile: true);
                            var uploadLocalResult = await this.UploadSave(CurrentSavePrefix, currentSave);

                            if (uploadLocalResult)
                            {
                                this.SyncSuccessCount++;
                                this.PersistentSyncSuccessCount++;
                                this.LastSyncTimeStamp = (AM.Singleton<MetaTimeManager>.Instantiated ? AM.Singleton<MetaTimeManager>.EarlyInstance.utcNow : DateTime.UtcNow);
                                this.LastSyncedHash = currentSave?.meta.file.hash;
                                this.OnSuccessfulSync();
                            }

                            return uploadLocalResult;

                        #endregion

                        #region USE_ONLINE

                        case ConflictSaveResoultion.USE_ONLINE:
                            // Downloads the full save again, using the default metaOnly false, to
                            // get the data for the overwrite.
                            var onlineSave = await this.GetOnlineSave();

                            if (onlineSave == null)
                            {
                                Debug.LogError("Failed to retrieve online save with data.");
                                return false;
                            }

                            // On success the file is written and a restart is queued for the next
                            // frame. SyncDisabledReason is already set by then, so no other sync
                            // starts before the restart.
                            var overwriteResult = this.OverwriteSaveAndRestart(onlineSave);
                            if (!overwriteResult)
                            {
                                // A failed write disables all further syncing.
                                SyncDisabledReason = "Failed to load archive from downloaded save";
                                return false;
                            }

                            this.SyncSuccessCount++;
                            this.PersistentSyncSuccessCount++;
                            this.LastSyncTimeStamp = (AM.Singleton<MetaTimeManager>.Instantiated ? AM.Singleton<MetaTimeManager>.EarlyInstance.utcNow : DateTime.UtcNow);
                            this.LastSyncedHash = onlineSave.meta.file.hash;
                            this.OnSuccessfulSync();
                            return true;

                        #endregion

                        #region USE_ONLINE_WITH_NOTICE

                        case ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE:
                            // Waits until the loader is not initialized, or is neither loading nor
                            // visible, then 3 more frames, before showing the restart notice.
                            Func<bool> wait = () => !SceneLoader.Initialized || (!SceneLoader.Instance.IsLoading && !SceneLoader.Instance.IsVisible);
                            await UniTask.WaitUntil(wait);
                            await UniTask.DelayFrame(3);

                            var isWaiting = true;
                            var window = WindowManager.Instance.OpenWindow<MetaWindow_BackendRestartNotice>(
                                context: new MetaWindow_BackendRestartNotice.Context
                                {
                                    ContinueCallback = () => isWaiting = false
                                },
                                windowOpenResult: null,
                                windowOpenFail: null
                            );

                            
                            await UniTask.Yield(PlayerLoopTiming.Update);
                            // Any of three conditions ends the wait: Continue pressed, window
                            // missing, or window closed. Closing the window therefore also leads
                            // to the overwrite.
                            await UniTask.WaitUntil(() => !isWaiting || window == null || window.state == Window.State.CLOSED);

                            onlineSave = await this.GetOnlineSave();

                            if (onlineSave == null)
                            {
                                // Unlike the USE_ONLINE path, a failed download here disables all
                                // further syncing.
                                SyncDisabledReason = "Failed to retrieve online save with data.";
                                return false;
                            }

                            var overwriteResult2 = this.OverwriteSaveAndRestart(onlineSave);
                            if (!overwriteResult2)
                            {
                                SyncDisabledReason = "Failed to load archive from downloaded save";
                                return false;
                            }

                            this.SyncSuccessCount++;
                            this.PersistentSyncSuccessCount++;
                            this.LastSyncTimeStamp = (AM.Singleton<MetaTimeManager>.Instantiated ? AM.Singleton<MetaTimeManager>.EarlyInstance.utcNow : DateTime.UtcNow);
                            this.LastSyncedHash = onlineSave.meta.file.hash;
                            this.OnSuccessfulSync();
                            return true;
                        #endregion

                        #region ABORT
                        // Reached when the resolver found neither save or the player's choice
                        // mapped to ABORT.
                        case ConflictSaveResoultion.ABORT:
                            DevelopmentBase<Backend.Development>.LogError($"Error while resolving save conflict: system chose abort conflict resolution result.");
                            return false;

                        #endregion

                        default: return false;
                    }

                    #endregion
                }

                // upload save to the cloud
                DevelopmentBase<Backend.Development>.Log("Uploading first save to the cloud.");
                // Reached only when the fetch succeeded but no save exists online.
                UploadReason = "First upload.";
                var success = await this.UploadSave(CurrentSavePrefix, currentSave);
                if (success)
                {
                    this.SyncSuccessCount++;
                    this.PersistentSyncSuccessCount++;
                    this.LastSyncTimeStamp = (AM.Singleton<MetaTimeManager>.Instantiated ? AM.Singleton<MetaTimeManager>.EarlyInstance.utcNow : DateTime.UtcNow);
                    // The null-conditional operator matters only in form: UploadSave returns false
                    // for a null save, so this line runs only with a non-null one.
                    this.LastSyncedHash = currentSave?.meta.file.hash;
                    this.OnSuccessfulSync();
                }

                return success;
            }
        }
        catch (System.NullReferenceException ex)
        {
            DevelopmentBase<Backend.Development>.LogError($"NullReferenceException while syncing save: {ex.Source} {ex.Message}");
            return false;
        }
        catch (Exception ex)
        {
            DevelopmentBase<Backend.Development>.LogError($"Exception while syncing save: {ex.Message}");	
            return false;
        }
    }

    /// <summary>
    /// Returns true only when the cloud serialization version is above 1, or its app version parses
    /// as newer than Application.version. A missing, equal or unrecognized version gives false.
    /// Versions are compared by major, then minor, then patch in whole hundreds, so "2.3.1450"
    /// against "2.3.1399" is newer (14 &gt; 13), while "2.3.1499" against "2.3.1420" is not (14 =
    /// 14).
    /// </summary>
    private bool IsCloudSaveFromNewerAppVersion(BackendSave cloudSave)
    {
        DevelopmentBase<Backend.Development>.Log("Comparing app version & serialization version of cloud save against local save, to check if cloud save is from newer version.");

        if (cloudSave?.meta == null)
        {
            DevelopmentBase<Backend.Development>.LogWarning($"Version comparison result: {false}, reason: no cloud save provided.");
            return false;
        }

        // new serialization version -> always outdated or currently incompatible
        if (cloudSave.meta.serialization.Version > 1)
        {
            DevelopmentBase<Backend.Development>.Log($"Version comparison result: {true}, reason: cloud save serialization version is higher than local.");
            return true;
        }

        var cloudVersion = cloudSave.meta.player.appVersion;
        // A save without an app version is treated as older, so syncing goes on.
        if (string.IsNullOrWhiteSpace(cloudVersion))
        {
            DevelopmentBase<Backend.Development>.LogWarning($"Missing app version for BackendSave. Assuming save is older." + Environment.NewLine + cloudSave.meta.player);
            return false;
        }

        var currentVersion = Application.version;
        // Ordinal, case-insensitive equality ends the check early with false.
        if (currentVersion.Equals(cloudVersion, StringComparison.OrdinalIgnoreCase))
        {
            DevelopmentBase<Backend.Development>.Log($"Version comparison result: {false}, reason: versions are identical.");
            return false;
        }

        // The format asks for 1–2 digits, then 1–3 digits, then exactly 4 digits, for example
        // "1.12.0345".
        if (!Regex.IsMatch(cloudVersion, @"^\d{1,2}.\d{1,3}.\d{4,4}$"))
        {
            DevelopmentBase<Backend.Development>.LogWarning($"Unknown cloud save app version format. Assuming cloud save is from older app version. Cloud save app version: {cloudVersion}, expected: XX.YY.ZZZZ");
            return false;
        }
            
        if (!Regex.IsMatch(currentVersion, @"^\d{1,2}.\d{1,3}.\d{4,4}$"))
        {
            DevelopmentBase<Backend.Development>.LogWarning($"Unknown current app version format. Assuming current app version is newer. Current app version: {currentVersion}, expected: XX.YY.ZZZZ");
            return false;
        }

        string[] cloudVersionSplit = cloudVersion.Split('.');
        string[] currentVersionSplit = currentVersion.Split('.');

        // The TryParse results are ignored, so a part that does not parse compares as 0.
        int.TryParse(cloudVersionSplit[0], out int cloudMajorVersion);
        int.TryParse(currentVersionSplit[0], out int currentMajorVersion);
        if (cloudMajorVersion > currentMajorVersion)
        {
            DevelopmentBase<Backend.Development>.Log($"Version comparison result: {true}, reason: cloud major version is higher.");
            return true;
        }
        if (cloudMajorVersion < currentMajorVersion)
        {
            DevelopmentBase<Backend.Development>.Log($"Version comparison result: {false}, reason: cloud major version is lower.");
            return false;
        }

        int.TryParse(cloudVersionSplit[1], out int cloudMinorVersion);
        int.TryParse(currentVersionSplit[1], out int currentMinorVersion);
        if (cloudMinorVersion > currentMinorVersion)
        {
            DevelopmentBase<Backend.Development>.Log($"Version comparison result: {true}, reason: cloud minor version is higher.");
            return true;
        }
        if (cloudMinorVersion < currentMinorVersion)
        {
            DevelopmentBase<Backend.Development>.Log($"Version comparison result: {false}, reason: cloud minor version is lower.");
            return false;
        }

        int.TryParse(cloudVersionSplit[2], out int cloudPatchVersion);
        int.TryParse(currentVersionSplit[2], out int currentPatchVersion);
        // Integer division by 100 drops the last two digits, so 1401 and 1499 compare as equal.
        if (cloudPatchVersion / 100 > currentPatchVersion / 100)
        {
            DevelopmentBase<Backend.Development>.Log($"Version comparison result: {true}, reason: cloud patch version is higher.");
            return true;
        }

        DevelopmentBase<Backend.Development>.Log($"Version comparison result: {true}, reason: cloud version is lower.");
        return false;
    }

    /// <summary>
    /// Re-arms the regular timer, so the next automatic attempt counts from this success.
    /// </summary>
    private void OnSuccessfulSync()
    {
        this.ScheduleRegularSync();
    }

    /// <summary>
    /// Writes the save to the override path and, on success, cancels the queued retry and the
    /// regular timer, disables syncing and restarts with RELOAD_EXISTING_SAVE. Returns false only
    /// when the write fails, and leaves the timers untouched in that case.
    /// </summary>
    private bool OverwriteSaveAndRestart(BackendSave save)
    {
        if (!BackendSaveUtility.WriteToOverrideSavePath(save))
        {
            Debug.LogError("Failed to write online save to disk.");
            return false;
        }

        if (m_scheduledSub != null)
            m_scheduledSub.Dispose();

        if (m_regularSyncSub != null)
            m_regularSyncSub.Dispose();

        SyncDisabledReason = "Restarting to load save.";

        // Deferred to the next frame, so the caller still records its counters, timestamp and hash
        // before the restart.
        Observable.NextFrame()
            .Subscribe(_ => App.Restart("Restart to load downloaded save file.", mode: RestartMode.RELOAD_EXISTING_SAVE));

        return true;
    }
    
    /// <summary>
    /// Checks run in a fixed order and the first match wins: both saves null gives ABORT; only the
    /// local save gives USE_LOCAL; only the online save gives USE_ONLINE_WITH_NOTICE; a forced
    /// overwrite with a different hash gives USE_ONLINE_WITH_NOTICE; equal hashes give SYNCED; a
    /// first-ever sync asks the player; after that come the progress comparisons. Apart from the
    /// null checks, both saves must have metadata.
    /// </summary>
    private async UniTask<ConflictSaveResoultion> ResolveSaveConflict(BackendSave currentSave, BackendSave onlineSave)
    {
        this.WasLastResolveManual = false;
        // Read once here, before any counter changes during this attempt.
        var isFirstSync = this.PersistentSyncSuccessCount == 0;

        #region abort on both null

        if (currentSave == null && onlineSave == null)
        {
            DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.ABORT}, reason: currentSave==null && onlineSave==null");
            return ConflictSaveResoultion.ABORT;
        }

        #endregion

        #region use local to upload if second

        if (currentSave != null && onlineSave == null)
        {
            DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.USE_LOCAL}, reason: currentSave!=null && onlineSave== null");
            UploadReason = "currentSave!=null && onlineSave== null";
            return ConflictSaveResoultion.USE_LOCAL;
        }

        #endregion

        #region use online

        if (currentSave == null && onlineSave != null)
        {
            DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE}, reason: currentSave==null && onlineSave!= null");
            return ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE;
        }

        #endregion

        #region Forced overwrite check

        if (onlineSave.IsForcedOverwrite && !onlineSave.meta.file.hash.Equals(currentSave.meta.file.hash))
        {
            DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.SYNCED}, reason: onlineSave.IsForcedOverwrite==true");
            return ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE;
        }

        #endregion
            
        if (currentSave.meta.file.hash == onlineSave.meta.file.hash)
        {
            DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.SYNCED}, reason: currentSave.hash==onlineSave.hash");
            return ConflictSaveResoultion.SYNCED;
        }

        #region if first time syncing - ask user

        // With no earlier success on this device, any mismatch goes to the player.
        if (isFirstSync)
        {
            // user interaction
            return await this.ResolveSaveConflictByUser(currentSave, onlineSave);
        }

        #endregion

        DevelopmentBase<Backend.Development>.Log($"Resolving save conflict based on progress.");

        // Used only for logging; the device match does not affect the result.
        if (onlineSave.meta.device.uniqueIdentifier == SystemInfo.deviceUniqueIdentifier)
            DevelopmentBase<Backend.Development>.Log($"Save is from same device.");

        var lastSyncedHash = LastSyncedHash;
        // The online copy still equals what was last synced, so only the local save has changed
        // and it is uploaded. The comparison ignores case.
        if (!string.IsNullOrWhiteSpace(lastSyncedHash) && lastSyncedHash.Equals(onlineSave.meta.file.hash, StringComparison.OrdinalIgnoreCase))
        {
            DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.USE_LOCAL}, reason: onlineSave.hash==LastSyncedHash");
            UploadReason = "onlineSave.hash==LastSyncedHash";
            return ConflictSaveResoultion.USE_LOCAL;
        }

        // get counters
        var localLevel = currentSave.meta.progress.level;
        var localTotalIAPs = currentSave.meta.monetization.iapPurchaseCount;

        var onlineLevel = onlineSave.meta.progress.level;
        var onlineTotalIAPs = onlineSave.meta.monetization.iapPurchaseCount;

        // Level, coins and flames are checked in turn, and a metric matters only when the online
        // value is higher. Example: local level 40 with 2 purchases and online level 45 with 2
        // gives USE_ONLINE_WITH_NOTICE; with 1 online purchase the player decides. An online level
        // that is lower falls through to the coin check.
        if (onlineLevel > localLevel)
        {
            if (onlineTotalIAPs >= localTotalIAPs)
            {
                DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE}, reason: {nameof(onlineSave)}.{nameof(currentSave.meta.progress.level)}({onlineLevel}) > {nameof(currentSave)}.{nameof(currentSave.meta.progress.level)}({localLevel})");
                return ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE;
            }

            DevelopmentBase<Backend.Development>.Log($"Awaiting manual save conflict resolution, reason: {nameof(onlineSave)}.{nameof(currentSave.meta.progress.level)}({onlineLevel}) > {nameof(currentSave)}.{nameof(currentSave.meta.progress.level)}({localLevel}) && {nameof(onlineSave)}.{nameof(currentSave.meta.monetization.iapPurchaseCount)}({onlineTotalIAPs}) < {nameof(currentSave)}.{nameof(currentSave.meta.monetization.iapPurchaseCount)}({localTotalIAPs}) ");
            return await this.ResolveSaveConflictByUser(currentSave, onlineSave);
        }

        var localCoins = currentSave.meta.progress.coins;
        var onlineCoins = onlineSave.meta.progress.coins;
        if (onlineCoins > localCoins)
        {
            if (onlineTotalIAPs >= localTotalIAPs)
            {
                DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE}, reason: {nameof(onlineSave)}.{nameof(currentSave.meta.progress.coins)}({onlineCoins}) > {nameof(currentSave)}.{nameof(currentSave.meta.progress.coins)}({localCoins})");
                return ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE;
            }

            DevelopmentBase<Backend.Development>.Log($"Awaiting manual save conflict resolution, reason: {nameof(onlineSave)}.{nameof(currentSave.meta.progress.coins)}({onlineCoins}) > {nameof(currentSave)}.{nameof(currentSave.meta.progress.coins)}({localCoins}) && {nameof(onlineSave)}.{nameof(currentSave.meta.monetization.iapPurchaseCount)}({onlineTotalIAPs}) < {nameof(currentSave)}.{nameof(currentSave.meta.monetization.iapPurchaseCount)}({localTotalIAPs})");
            return await this.ResolveSaveConflictByUser(currentSave, onlineSave);
        }

        var localDragonFlames = currentSave.meta.progress.flames;
        var onlineDragonFlames = onlineSave.meta.progress.flames;
        if (onlineDragonFlames > localDragonFlames)
        {
            if (onlineTotalIAPs >= localTotalIAPs)
            {
                DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE}, reason: {nameof(onlineSave)}.{nameof(currentSave.meta.progress.flames)}({onlineDragonFlames}) > {nameof(currentSave)}.{nameof(currentSave.meta.progress.flames)}({localDragonFlames})");
                return ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE;
            }

            DevelopmentBase<Backend.Development>.Log($"Awaiting manual save conflict resolution, reason: {nameof(onlineSave)}.{nameof(currentSave.meta.progress.flames)}({onlineDragonFlames}) > {nameof(currentSave)}.{nameof(currentSave.meta.progress.flames)}({localDragonFlames}) && {nameof(onlineSave)}.{nameof(currentSave.meta.monetization.iapPurchaseCount)}({onlineTotalIAPs}) < {nameof(currentSave)}.{nameof(currentSave.meta.monetization.iapPurchaseCount)}({localTotalIAPs}) ");
            return await this.ResolveSaveConflictByUser(currentSave, onlineSave);
        }

        // Runs only if a sync time is stored. The online upload time, stored as UTC ticks, is
        // compared with the last sync time, and a later upload follows the same purchase-count
        // rule as above.
        var lastSyncedTimeStamp = LastSyncTimeStamp;
        if (lastSyncedTimeStamp.HasValue)
        {
            var lastSyncPointUTC = lastSyncedTimeStamp.Value;
            var onlineUploadTimeUTC = new DateTime(onlineSave.meta.timeData.uploadTime, DateTimeKind.Utc);
            // True when the online purchase count is at least the local one.
            var iapCountIncreased = onlineSave.meta.monetization.iapPurchaseCount >= currentSave.meta.monetization.iapPurchaseCount;

            if (onlineUploadTimeUTC > lastSyncPointUTC)
            {
                if (iapCountIncreased)
                {
                    DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE}, reason: onlineSave.uploadTime > currentSave.uploadTime");
                    return ConflictSaveResoultion.USE_ONLINE_WITH_NOTICE;
                }

                DevelopmentBase<Backend.Development>.Log($"Awaiting manual save conflict resolution, reason: onlineSave.uploadTime > currentSave.uploadTime && onlineSave.iapPurchaseCount < currentSave.iapPurchaseCount ");
                return await this.ResolveSaveConflictByUser(currentSave, onlineSave);
            }
        }

        // Fallback when no rule chose the online save: the local save is uploaded.
        DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {ConflictSaveResoultion.USE_LOCAL}, reason: last possible case.");
        UploadReason = "Last possible case in resolution.";
        return ConflictSaveResoultion.USE_LOCAL;
    }

    /// <summary>
    /// Throws when WindowManager is not initialized, and Sync's catch turns that into a failed
    /// sync. The queued window shows both sides' level and coins; the local timestamp is the
    /// current time, while the online timestamp is the upload time. The result is polled every 0.5
    /// s with no timeout, so m_syncing stays true until the player answers.
    /// </summary>
    private async UniTask<ConflictSaveResoultion> ResolveSaveConflictByUser(BackendSave currentSave, BackendSave onlineSave)
    {
        if (!WindowManager.Initialized)
            throw new InvalidOperationException("WindowManager has to be initialized for manual save conflict resolution");

        this.WasLastResolveManual = true;
        DevelopmentBase<Backend.Development>.Log("Awaiting manual user save conflict resolution");
        MetaWindow_BackendSaveConflictResolution.Result? result = null;
        WindowQueueManager
            .EarlyInstance
            .OpenWhenPossible<MetaWindow_BackendSaveConflictResolution>(context: new MetaWindow_BackendSaveConflictResolution.Context
            {
                localCoins = currentSave.meta.progress.coins,
                localCurrentLevel = currentSave.meta.progress.level,
                localTimestampUTC = (AM.Singleton<MetaTimeManager>.Instantiated ? AM.Singleton<MetaTimeManager>.EarlyInstance.utcNow : DateTime.UtcNow),
                onlineCoins = onlineSave.meta.progress.coins,
                onlineCurrentLevel = onlineSave.meta.progress.level,
                onlineTimestampUTC = new DateTime(onlineSave.meta.timeData.uploadTime, DateTimeKind.Utc),
                resultCallback = (MetaWindow_BackendSaveConflictResolution.Result x) => result = x
            });

        var waitTime = TimeSpan.FromSeconds(0.5f);
        while (result == null)
            await UniTask.Delay(waitTime);

        // The window's USE_LOCAL and USE_ONLINE map to the same names here, and anything else
        // gives ABORT. USE_ONLINE skips the restart notice because the player has already chosen.
        var resolution = PlayfabCloudSaveService.ConflictSaveResoultion.ABORT;
        switch (result.Value)
        {
            case MetaWindow_BackendSaveConflictResolution.Result.USE_LOCAL:
                resolution = PlayfabCloudSaveService.ConflictSaveResoultion.USE_LOCAL;
                UploadReason = "User choice.";
                break;

            case MetaWindow_BackendSaveConflictResolution.Result.USE_ONLINE:
                resolution = PlayfabCloudSaveService.ConflictSaveResoultion.USE_ONLINE;
                break;

            default:
                resolution = PlayfabCloudSaveService.ConflictSaveResoultion.ABORT;
                break;
        }

        DevelopmentBase<Backend.Development>.Log($"Save conflict resolution: {resolution}, reason: user choice");
        return resolution;
    }

    #region get/upload/remove

    /// <summary>
    /// metaOnly false requests both Meta.Key and Meta.Keys under CurrentSavePrefix, while true
    /// requests only Meta.Key. Keys are marked optional, and the failure flag is reset at the start
    /// of every call.
    /// </summary>
    private async UniTask<BackendSave> GetOnlineSave(bool metaOnly = false)
    {
        var keyList = BackendSaveUtility.ToRequestKeyList(meta: metaOnly ? BackendSave.Meta.Key : BackendSave.Meta.Key | BackendSave.Meta.Keys, prefix: CurrentSavePrefix);
        var getRequest = new GetPlayerDataRequest();
        m_lastOnlineSaveFetchFailed = false;
        getRequest.Run(new GetPlayerDataRequest.Input
        {
            Keys = keyList,
            Optional = true
        });
            
        await getRequest.WaitUntilCompleted();

        if (getRequest.Error != null)
        {
            Debug.LogException(getRequest.Error);
            m_lastOnlineSaveFetchFailed = true;
            return null;
        }

        // A request error returns null and marks the fetch as failed, so Sync does not treat it as having no online save.
        return BackendSaveUtility.FromDictionary(getRequest.Result, CurrentSavePrefix);
    }

    /// <summary>
    /// Stamps the upload time and the current UploadReason onto the given save object, turns it
    /// into a key/value dictionary under CurrentSavePrefix, and sends it. Returns true when the
    /// request finishes with no error.
    /// </summary>
    private async UniTask<bool> UploadSave(string prefix, BackendSave save)
    {
        if (save == null)
        {
            DevelopmentBase<Backend.Development>.LogError($"Trying to upload null save.");
            return false;
        }

        // time recorded at upload
        save.SetUploadTime(null);
        save.SetUploadReason(UploadReason);

        var saveData = BackendSaveUtility.ToDictionary(save, CurrentSavePrefix);

        var saveRequest = new UpdatePlayerDataRequest();
        saveRequest.Run(new UpdatePlayerDataRequest.Input
        {
            Data = saveData
        });

        await saveRequest.WaitUntilCompleted();
        
        if (saveRequest.Error == null)
        {
            DevelopmentBase<Backend.Development>.Log($"Uploaded online save.");
            return true;
        }

        Debug.LogException(saveRequest.Error);
        return false;
    }

    /// <summary>
    /// Clears the same key set that a full fetch requests. Returns true when the request finishes
    /// with no error and logs the exception otherwise.
    /// </summary>
    private async UniTask<bool> RemoveOnlineSave(string prefix)
    {
        var keyList = BackendSaveUtility.ToRequestKeyList(meta: BackendSave.Meta.Key | BackendSave.Meta.Keys, prefix: CurrentSavePrefix);
        var clearRequest = new ClearPlayerDataRequest();
        clearRequest.Run(new ClearPlayerDataRequest.Input
        {
            Keys = keyList
        });

        await clearRequest.WaitUntilCompleted();
        
        if (clearRequest.Error == null)
            return true;

        Debug.LogException(clearRequest.Error);
        return false;
    }

    #endregion

    /// <summary>
    /// Logs a multi-line snapshot of the sync state. The disabled reason is included only while
    /// sync is disabled, and the local hash is built with the archive included, as in Sync's quick
    /// comparison. An empty timestamp means no sync time is stored.
    /// </summary>
    public void PrintDebugInfo()
    {
        StringBuilder debugInfo = new StringBuilder();
        debugInfo.AppendLine($"IsInitialized: {m_initialized}");
        debugInfo.AppendLine($"{nameof(this.SyncDisabled)}: {this.SyncDisabled}");
            
        if (this.SyncDisabled)
        debugInfo.AppendLine($"{nameof(this.SyncDisabledReason)}: {this.SyncDisabledReason}");

        debugInfo.AppendLine($"{nameof(this.IsSyncing)}: {this.IsSyncing()}");
        debugInfo.AppendLine($"{nameof(this.SyncAttemptCount)}: {this.SyncAttemptCount}");
        debugInfo.AppendLine($"{nameof(this.SyncSuccessCount)}: {this.SyncSuccessCount}");
        debugInfo.AppendLine($"{nameof(this.PersistentSyncSuccessCount)}: {this.PersistentSyncSuccessCount}");

        var lastSyncedTime = this.LastSyncTimeStamp.HasValue ? this.LastSyncTimeStamp.Value.ToString("yyyy-MM-dd HH:mm:ss.fff") : string.Empty;
        debugInfo.AppendLine($"{nameof(this.LastSyncTimeStamp)}: {lastSyncedTime}");
        debugInfo.AppendLine($"{nameof(this.LastSyncedHash)}: {this.LastSyncedHash}");

        var save = BackendSaveUtility.FromLocalSave(includeArchive: true, includeFilters: true, includeDisplayProfile: true);
        if (save != null)           
            debugInfo.AppendLine("Local save hash: " + save.meta.file.hash);

        debugInfo.AppendLine("Device ID: " + SystemInfo.deviceUniqueIdentifier);

        DevelopmentBase<Backend.Development>.Log($"{debugInfo.ToString()}");
    }
}
