/*
 * A singleton that owns the game's backend services. During initialization it takes the auth and
 * cloud-save components found on the same GameObject and runs their async setups concurrently.
 * OnInitialize's coroutine resumes only when both have finished. Other code reaches the services
 * through Auth and CloudSave, watches auth events through lazily created subjects, and uses thin
 * wrappers for sign-in, unlinking, connectivity checks and sync requests. Either service may be
 * missing, so most members check for null first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using AM;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Backend : Singleton<Backend> {
    public const string SaveRestartReason = "Restart to load downloaded save file.";

    /// <summary>
    /// The provider used for the optional sign-in during initialization, when m_loginOnInitialize
    /// is set.
    /// </summary>
    [SerializeField] private BackendAuthenticationProviders m_authProvider =
        BackendAuthenticationProviders.DeviceId;

    private Subject<BackendAuthenticationProviders> m_onAuthenticated;
    private Subject<BackendAuthenticationProviders> m_onAuthenticationStart;

    private Subject<BackendAuthenticationProviders> m_onUnlink;

    [SerializeField] private bool m_loginOnInitialize;

    /// <summary>
    /// The subject is created on first access. The auth service pushes OnAuthenticationStart and
    /// OnAuthenticated through these subjects, and OnAccountUnlink after a successful unlink.
    /// </summary>
    public Subject<BackendAuthenticationProviders> OnAuthenticated {
        get { return m_onAuthenticated ?? (m_onAuthenticated = new Subject<BackendAuthenticationProviders>()); }
    }

    public Subject<BackendAuthenticationProviders> OnAuthenticationStart {
        get {
            return m_onAuthenticationStart ?? (m_onAuthenticationStart = new Subject<BackendAuthenticationProviders>());
        }
    }

    public Subject<BackendAuthenticationProviders> OnAccountUnlink {
        get { return m_onUnlink ?? (m_onUnlink = new Subject<BackendAuthenticationProviders>()); }
    }

    public IBackendAuthService Auth { get; private set; }
    public IBackendCloudSaveService CloudSave { get; private set; }

    public bool IsAuthenticated => Auth != null && Auth.IsAuthenticated();
    public bool IsAuthenticating => Auth != null && Auth.IsAuthenticating();
    public bool IsSyncing => CloudSave != null && CloudSave.IsSyncing();

    public bool IsSynchronizing() {
        // && binds tighter than ||, so this is true if either service is busy.
        return Auth != null && Auth.IsAuthenticating() || CloudSave != null && CloudSave.IsSyncing();
    }

    protected override IEnumerator OnInitialize() {
        // Initialize backend components
        var initCoroutines = new List<UniTask>(1);
        Auth = GetComponent<IBackendAuthService>();
        if (Auth != null) {
            var authInit = InitAuthService();
            initCoroutines.Add(authInit);
        }

        CloudSave = GetComponent<IBackendCloudSaveService>();
        if (CloudSave != null) {
            var cloudSaveInit = InitCloudSave();
            initCoroutines.Add(cloudSaveInit);
        }

        // Resumes once every setup task in the list has completed.
        yield return UniTask.WhenAll(initCoroutines).ToCoroutine();
    }

    private async UniTask InitCloudSave() {
        var cloudSaveInitResult = await CloudSave.Initialize(this);
        // A failed setup is only logged. CloudSave stays assigned, so callers still see a non-null
        // service whose Initialize reported failure.
        if (!cloudSaveInitResult) {
            Development.LogError("Failed to initialize cloud save service.");
            return;
        }

        Development.Log("Cloud save service initialized.");
    }

    public async UniTask InitAuthService() {
        var authServiceInitResult = await Auth.Initialize(this);
        if (!authServiceInitResult) {
            Development.LogError("Failed to initialize authentication service.");
            return;
        }

        Development.Log("Authentication service initialized.");

        // The startup sign-in runs only after a successful auth setup. It uses the
        // inspector-chosen provider, and its result is logged, not returned.
        if (m_loginOnInitialize) {
            Development.Log("Performing user authentication on startup.");
            var authResult = await Auth.Authenticate(m_authProvider);
            Development.Log(authResult ? "Authenticated user." : "Failed to authenticate user on startup.");
        }
    }

    /// <summary>
    /// Returns without doing anything when already signed in. The bool from Authenticate is
    /// discarded, so the outcome is visible only through IsAuthenticated.
    /// </summary>
    public async UniTask RequestAuthentication(BackendAuthenticationProviders provider) {
        if (IsAuthenticated) {
            return;
        }

        // Auth is null when no auth component was found; then there is nothing to request.
        if (Auth == null) {
            return;
        }

        await Auth.Authenticate(provider);
    }

    public async UniTask UnlinkAccount(BackendAuthenticationProviders provider) {
        await Auth.UnlinkAccount(provider);
    }

    public async UniTask<bool> PerformConnectivityCheck() {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            // As a shortcut, skip the check if we're not connected to anything.
            return false;
        }

        // Without an initialized InternetManager there is nothing to wait on, so the check counts
        // as failed.
        if (!InternetManager.Initialized) {
            return false;
        }

        try {
            // Waits up to two seconds for InternetManager to report a connection; a timeout maps
            // to false.
            await InternetManager.Instance.WaitUntilConnectedTask().Timeout(TimeSpan.FromSeconds(2));
            return true;
        } catch (TimeoutException) {
            return false;
        }
    }

    /// <summary>
    /// Static, so callers need no instance check; before initialization the request is dropped.
    /// </summary>
    public static void RequestSyncIfHasInstance() {
        if (!Initialized) {
            return;
        }

        // The cloud-save component may be absent even once the backend is initialized.
        Instance.CloudSave?.TryToSync("Request through backend");
    }

    public void RequestOnlineSaveClear() {
        CloudSave?.ClearOnlineSave();
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method from builds compiled without the
    /// DEVELOPMENT symbol.
    /// </summary>
    [Conditional("DEVELOPMENT")]
    public void PrintDebugInfo() {
        try {
            if (Auth != null) {
                Development.Log("Auth service debug info:");
                Auth.PrintDebugInfo();
            }

            if (CloudSave != null) {
                Development.Log("Cloud save service debug info:");
                CloudSave.PrintDebugInfo();
            }
        } catch (Exception e) {
            Development.LogException(e);
        }
    }

    [DevelopmentChannel("Backend", Color = "green")]
    internal class Development : DevelopmentBase<Development> { }
}
