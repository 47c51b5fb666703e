/*
 * Implements the backend auth service on PlayFab's client API, signing in with a custom ID.
 * Initialize stores the Backend and hooks its OnAuthenticated subject, so after each sign-in a
 * 30-minute timer signs in again with the remembered ID to renew the session ticket. Authenticate
 * dispatches by provider and brackets the attempt with the Authenticating flag and the backend's
 * start and authenticated events. Success means holding both a PlayFab ID and a session ticket.
 * The remembered login ID lives in PlayerPrefs and ties auto-login, the refresh and unlink to the
 * same custom ID.
 */
using System;
using System.Text;
using PlayFab;
using PlayFab.ClientModels;
using UniRx;
using UniRx.Async;
using UnityEngine;

public class PlayfabAuthService : MonoBehaviour, IBackendAuthService {
    /// <summary>
    /// Static and cleared only by OnFBHandleLoginResult; AuthenticateWithFacebook polls it once per
    /// frame.
    /// </summary>
    private static bool s_waitingForFacebook;

    private bool m_initialized;

    [SerializeField] private bool m_rememberLogin = true;
    [SerializeField] private bool m_setPlayfabDisplayName = true;

    public const string kAuthRememberedLoginID = "PlayfabAuthService.AuthRememberedLoginID";

    private Backend m_backend;
    private IDisposable m_refreshSub;

    private string RememberedLoginID {
        // Returns null when the key is absent. Setting null, empty or whitespace deletes the key
        // instead of storing the value.
        get => PlayerPrefs.GetString(kAuthRememberedLoginID, null);
        set {
            if (string.IsNullOrWhiteSpace(value)) {
                PlayerPrefs.DeleteKey(kAuthRememberedLoginID);
                return;
            }

            PlayerPrefs.SetString(kAuthRememberedLoginID, value);
        }
    }

    public string PlayfabID {
        get;
        private set;
    }

    /// <summary>
    /// Holds the ID of the account last cleared by UnlinkAccount; PrintDebugInfo reads it.
    /// </summary>
    public string PreviousPlayfabID {
        get;
        private set;
    }

    public string SessionTicket {
        get;
        private set;
    }

    public string FacebookAccessToken {
        get;
        private set;
    }

    public string FacebookUserId {
        get;
        private set;
    }

    public bool Authenticating {
        get;
        private set;
    }

    public string FacebookName {
        get;
        private set;
    }

    public async UniTask<bool> Initialize(Backend manager) {
        await UniTask.Yield();
        m_backend = manager;
        SetupSessionRefresh(m_backend);
        // m_initialized gates Authenticate, which refuses to run until this has completed.
        return m_initialized = true;
    }

    private void SetupSessionRefresh(Backend backend) {
        // Each authentication disposes the previous timer before starting a new one, so only one
        // refresh loop runs at a time. The outer subscription is tied to this component by AddTo.
        backend.OnAuthenticated.Subscribe(_ => {
            m_refreshSub?.Dispose();
            // Interval's first tick comes 30 minutes after sign-in. Forget lets each refresh run
            // without the timer awaiting it.
            m_refreshSub = Observable.Interval(TimeSpan.FromMinutes(30)).Subscribe(__ => {
                RefreshSessionTicket().Forget();
            });
        }).AddTo(this);
    }

    private async UniTask RefreshSessionTicket() {
        if (RememberedLoginID == null) {
            return; // we can't refresh if we don't have backend account...
        }

        // Waits for any running sign-in or unlink to finish, because both set Authenticating.
        await UniTask.WaitUntil(() => !IsAuthenticating());
        Backend.Development.Log("Refreshing session ticket.");
        // The refresh bypasses Authenticate, so it raises no backend events and does not set
        // Authenticating.
        var result = await AuthenticateWithAutoLogin();
        Backend.Development.Log(result ? "Succesfully refreshed session ticket." : "Failed to refresh session ticket");
    }

    public async UniTask<bool> Authenticate(BackendAuthenticationProviders provider) {
        if (!m_initialized) {
            Backend.Development.LogError("Can not perform authentication using an uninitialized auth service.");
            return false;
        }

        // Being already signed in counts as success without a PlayFab request.
        if (IsAuthenticated()) {
            Backend.Development.LogWarning("Requesting authentication on authenticated user!");
            return true;
        }

        var authResult = false;
        // Authenticating stays true for the whole attempt. While it is set, RefreshSessionTicket
        // waits and UnlinkAccount refuses.
        Authenticating = true;
        m_backend.OnAuthenticationStart.OnNext(provider);

        try {
            switch (provider) {
                case BackendAuthenticationProviders.AutoLogin:
                    authResult = await AuthenticateWithAutoLogin();
                    break;
                case BackendAuthenticationProviders.DeviceId:
                    authResult = await AuthenticateWithDeviceId();
                    break;
                case BackendAuthenticationProviders.Facebook:
                    authResult = await AuthenticateWithFacebook();
                    break;
                default:
                    throw new InvalidOperationException(
                        string.Format("Requested authentication with unsupported provider: {0}", provider));
            }
        } catch (Exception e) {
            Development.LogException(e);
        }

        if (authResult) {
            m_backend.OnAuthenticated.OnNext(provider);
        }

        Authenticating = false;

        // The return value reflects whether an ID and a ticket are held, not authResult directly.
        return IsAuthenticated();
    }

    private async UniTask<bool> AuthenticateWithAutoLogin() {
        // Only a non-blank remembered ID is tried; otherwise auto-login fails at once without a
        // request.
        if (!string.IsNullOrWhiteSpace(RememberedLoginID)) {
            var wait = true;
            // Signs in again with the remembered custom ID; no new account is made for it.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest {
                CustomId = RememberedLoginID,
                CreateAccount = false
            }, result => {
                PlayfabID = result.PlayFabId;
                SessionTicket = result.SessionTicket;
                wait = false;
            }, error => {
                Backend.Development.LogWarning("Failed to login with remembered login ID: " + error.GenerateErrorReport());
                wait = false;
            });
            // Both callbacks clear wait, so this resumes on success or error. An error changes
            // neither the ID nor the ticket.
            await UniTask.WaitUntil(() => !wait);

            if (IsAuthenticated()) {
                return true;
            }
        }

        return false;
    }

    private async UniTask<bool> AuthenticateWithFacebook() {
        var loginID = RememberedLoginID;

        // With remember-login on, a remembered ID plus an existing session count as signed in.
        if (m_rememberLogin && !string.IsNullOrWhiteSpace(loginID) && IsAuthenticated()) {
            return true;
        }

        // Without a token, this waits until s_waitingForFacebook is cleared, then requires a token
        // to be present.
        if (FacebookAccessToken == null) {
            s_waitingForFacebook = true;

            while (s_waitingForFacebook) {
                await UniTask.Yield();
            }

            if (FacebookAccessToken == null) {
                // player denied publish permissions
                Backend.Development.LogWarning(
                    "Failed to login with Facebook - user refused to log in with Facebook.");
                return false;
            }

            Backend.Development.Log("Successfully logged into Facebook.");
        }

        var wait = true;
        await UniTask.WaitUntil(() => !wait);

        if (!string.IsNullOrWhiteSpace(FacebookName)) {
            wait = true;
            await UniTask.WaitUntil(() => !wait);
        }

        return IsAuthenticated();
    }

    private void OnFBHandleLoginResult() {
        s_waitingForFacebook = false;
    }

    private async UniTask<bool> AuthenticateWithDeviceId() {
        var waiting = true;
        var success = false;

        // The device ID is the custom ID of the device's account, made on the first sign-in. It is
        // remembered as the login ID, so auto-login and the session refresh sign in with it again.
        var deviceId = SystemInfo.deviceUniqueIdentifier;
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest {
            CustomId = deviceId,
            CreateAccount = true
        }, result => {
            PlayfabID = result.PlayFabId;
            SessionTicket = result.SessionTicket;
            // The ID is saved only when m_rememberLogin is set; without it, auto-login and the
            // refresh have no ID to use.
            if (m_rememberLogin) {
                RememberedLoginID = deviceId;
            }
            success = true;
            waiting = false;
        }, error => {
            Backend.Development.LogError("Failed to login with device ID: " + error.GenerateErrorReport());
            waiting = false;
        });

        // Polls once per frame until either callback runs. Only the result callback sets success.
        while (waiting) {
            await UniTask.Yield();
        }

        return success;
    }

    public bool IsAuthenticated() {
        // A successful login sets both values, and unlink clears both.
        return PlayfabID != null && SessionTicket != null;
    }

    public bool IsInitialized() {
        return m_initialized;
    }

    public bool IsAuthenticating() {
        return Authenticating;
    }

    public async UniTask<bool> UnlinkAccount(
        BackendAuthenticationProviders provider) {
        // Refuses while a sign-in is running, because both change the same ID and ticket.
        if (IsAuthenticating()) {
            Backend.Development.LogError("Can not unlink account while authenticating.");
            return false;
        }

        // Only Facebook is accepted as the provider, although the request below acts on the
        // remembered custom ID.
        if (provider != BackendAuthenticationProviders.Facebook) {
            Backend.Development.LogError(string.Format("Unlink provider not supported: {0}", provider));
            return false;
        }

        // Set here so a refresh waiting on IsAuthenticating holds off until the unlink ends.
        Authenticating = true;

        // Without a remembered ID nothing is unlinked on the server. The local session is cleared,
        // and no unlink event is raised.
        if (RememberedLoginID == null) {
            // consider current account to be logged out
            RememberedLoginID = null;
            PreviousPlayfabID = PlayfabID;
            PlayfabID = null;
            SessionTicket = null;
            FacebookAccessToken = null;
            Authenticating = false;
            return true;
        }

        var wait = true;
        var success = false;
        // Removes the remembered custom ID from the account, so this device no longer signs in to
        // it.
        PlayFabClientAPI.UnlinkCustomID(new UnlinkCustomIDRequest {
            CustomId = RememberedLoginID
        }, result => {
            success = true;
            wait = false;
        }, error => {
            Backend.Development.LogError("Failed to unlink account: " + error.GenerateErrorReport());
            wait = false;
        });
        await UniTask.WaitUntil(() => !wait);

        // On failure the session is kept and only the busy flag is cleared.
        if (!success) {
            Authenticating = false;
            return false;
        }

        RememberedLoginID = null;
        PreviousPlayfabID = PlayfabID;
        PlayfabID = null;
        SessionTicket = null;
        FacebookAccessToken = null;
        Authenticating = false;
        Backend.Instance.OnAccountUnlink.OnNext(provider);

        Backend.Development.Log("Logged out of Playfab.");

        return true;
    }

    public void PrintDebugInfo() {
        var test = new StringBuilder();
        test.AppendLine(string.Format("IsInitialized: {0}", m_initialized));
        test.AppendLine(string.Format("IsAuthenticated: {0}", IsAuthenticated()));
        test.AppendLine(string.Format("IsAuthenticating: {0}", IsAuthenticating()));
        test.AppendLine("Playfab ID: " + PlayfabID);
        test.AppendLine("Previous Playfab ID: " + PreviousPlayfabID);
        // The ticket, custom ID and token are printed only as <hidden> or null, never as their
        // values.
        test.AppendLine("Session Ticket: " + (SessionTicket != null ? "<hidden>" : "null"));
        test.AppendLine("Remembered login custom ID: " + (RememberedLoginID != null ? "<hidden>" : "null"));
        test.AppendLine("FacebookAccessToken: " + (FacebookAccessToken != null ? "<hidden>" : "null"));
        test.AppendLine("FacebookName: " + FacebookName);
        Backend.Development.Log(test.ToString());
    }
}
