/*
 * Drives the settings screen: audio and notification toggles, a version label, rename and language
 * windows, a store rating link, a feedback link that carries encoded diagnostics, and a switch to
 * the privacy window. Listeners are wired once in Start. OnEnable, and later app pause and focus
 * events, pull the current audio flags and notification permission into the toggles. The toggle
 * handlers ignore the value each toggle reports and flip the stored setting instead, then write
 * the stored result back to the control.
 */
using AM.AudioSystem;
using AM.LocaleSystem;
using AM.WindowSystem;
using UniRx;
using MetaModel;
using System;
using TMPro;
using UnityEngine;
using Utils;
using System.Linq;
using AM.MetaSystem;

/// <summary>
/// Settings window.
/// </summary>
[AM.StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/System/MetaWindow_Settings.prefab"), AM.StaticPrefabScene("Assets/_Scenes/MetaWindows/System/MetaWindow_Settings.unity")]
public class MetaWindow_Settings : LandaBexWindow
{
    /// <summary>
    /// OnRate appends Application.identifier to this prefix to form the store page link.
    /// </summary>
    public const string AndroidMarketURL = "market://details?id=";
    public const string IOSMarketURL = "itms-apps://itunes.apple.com/app/apple-store/id0000000000?mt=8";

    [Header("Debug")]
    [SerializeField] private TextMeshProUGUI m_versionText = null;

    #region TOGGLES

    [Header("Toggles")]
    [SerializeField] private UnityEngine.UI.Toggle m_musicButton = null;
    [SerializeField] private UnityEngine.UI.Toggle m_sfxButton = null;
    [SerializeField] private UnityEngine.UI.Toggle m_notificationButton = null;

    #endregion

    [Header("Game")]
    [SerializeField] private UnityEngine.UI.Button m_changeNameButton = null;
    [SerializeField] private LocaleString m_renameWindowTitle = null;
    [SerializeField] private UnityEngine.UI.Button m_changeLanguageButton = null;

    #region PRIVACY
    [Header("Privacy settings")]
    [SerializeField] private UnityEngine.UI.Button m_openPrivacySettingsButton = null;
    #endregion

    [Header("Rate in store")]
    [SerializeField] private UnityEngine.UI.Button m_rateButton = null;

    #region FEEDBACK

    [Header("Feedback")]
    [SerializeField] private UnityEngine.UI.Button m_supportButton = null;
    [SerializeField] private LocaleString m_supportURL = null;

    /// <summary>
    /// Builds a JSON-style text of diagnostics, Base64-encodes it and substitutes it into the
    /// support URL. A null, empty or whitespace-only URL does nothing.
    /// </summary>
    private void OnFeedback()
    {
        if(!string.IsNullOrWhiteSpace(m_supportURL))
        {
            // With no main path, level stays null and the dictionary records -1.
            MetaMatch3Level level = MetaLevelPath.MainPath?.CurrLevel;
            var quest = MetaModel.MetaPreferences.Instance?.LastFinishedQuest;

            // A null Backend instance or null Auth yields a null id; an Auth object of another
            // type makes the cast throw.
            var playfabId = ((PlayfabAuthService)Backend.Instance?.Auth)?.PlayfabID;

            // A missing quest gives an empty string.
            var dict = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "UserID", "" },
                { "PlayfabUserID", playfabId },
                { "AppVersion", Application.version },
                { "Platform", Application.platform.ToString() },
                { "SystemVersion", SystemInfo.operatingSystem },
                { "Match3Level", (level != null ? level.m_number : -1).ToString() },
                { "Quest", quest ? quest.name : string.Empty },
            };

            var sb = new System.Text.StringBuilder();
            sb.Append("{");
            foreach (var pair in dict)
            {
                // Each pair is written as a new line of the form "Key": "Value", always followed
                // by a comma.
                sb.Append(Environment.NewLine + "\"" + pair.Key + "\": \"" + pair.Value + "\",");
            }
            // Drops the comma after the last pair. For example, two pairs A=1 and B=2 give {, then
            // "A": "1", then "B": "2", and the closing brace goes on a new line.
            sb.Length--;
            sb.Append(Environment.NewLine + "}");
            var rawJson = sb.ToString();
            // Base64 of the UTF-8 bytes keeps the payload to URL-friendly characters, apart from
            // the +, / and = symbols.
            var data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(rawJson));
                
            // The localized URL is the format string, so it must contain {0} to carry the data;
            // any other stray braces make string.Format throw.
            Application.OpenURL(string.Format(m_supportURL, data));
        }
    }

    #endregion

    private void OnRate()
    {
        Application.OpenURL(AndroidMarketURL + Application.identifier);
    }

    protected override void Start()
    {
        base.Start();
        // The handlers discard the reported bool and flip the stored flag themselves.
        m_musicButton?.onValueChanged.AddListener(_ => ToggleMusic());
        m_sfxButton?.onValueChanged.AddListener(_ => ToggleSfx());
        m_notificationButton?.onValueChanged.AddListener(_ => ToggleNotifications());
        m_openPrivacySettingsButton?.onClick.AddListener(OnOpenPrivacySettings);
        m_supportButton?.onClick.AddListener(OnFeedback);
        m_rateButton?.onClick.AddListener(OnRate);
        m_changeNameButton?.onClick.AddListener(OpenChangeNameWindow);
        m_changeLanguageButton?.onClick.AddListener(ChangeLanguage);
    }

    /// <inheritdoc/>
    public override void OnWindowClosing()
    {
        m_musicButton?.onValueChanged.RemoveAllListeners();
        m_sfxButton?.onValueChanged.RemoveAllListeners();
        m_notificationButton?.onValueChanged.RemoveAllListeners();
        m_openPrivacySettingsButton?.onClick.RemoveAllListeners();
        m_supportButton?.onClick.RemoveAllListeners();
        m_rateButton?.onClick.RemoveAllListeners();
    }

    protected void OnEnable()
    {
        // DevelopmentBase.Do decides whether the " (dev)" suffix is appended.
        string verString = "ver. " + Application.version;
        DevelopmentBase.Do(() =>
        {
            verString += " (dev)";
        });
        Helpers.SetText(m_versionText, verString);

        if (m_sfxButton)m_sfxButton.isOn = AM.AudioSystem.AudioManager.SoundAllowed;
        if (m_musicButton)m_musicButton.isOn = AM.AudioSystem.AudioManager.MusicAllowed;

        UpdateNotificationsToggle();
    }
    
    private void ToggleMusic()
    {
        // Flips the stored flag and then syncs the toggle to it, so the control always shows what
        // AudioManager holds.
        AM.AudioSystem.AudioManager.MusicAllowed = !AM.AudioSystem.AudioManager.MusicAllowed;
        if(m_musicButton)m_musicButton.isOn = AM.AudioSystem.AudioManager.MusicAllowed;
    }

    private void ToggleSfx()
    {
        AM.AudioSystem.AudioManager.SoundAllowed = !AM.AudioSystem.AudioManager.SoundAllowed;
        if(m_sfxButton)m_sfxButton.isOn = AM.AudioSystem.AudioManager.SoundAllowed;
    }

    private void ToggleNotifications()
    {
        if (!NotificationManager.Initialized)
            return;
        // Reads the combined state and sets the in-game flag to its opposite.
        var isEnabled = NotificationManager.Permissions.AreNotificationsEnabled();
        NotificationManager.Permissions.AreNotificationsEnabledInGame = !isEnabled;
        // The in-game flag can be on while system permission is off. In that case
        // MetaWindow_Notifications opens, and the toggle is refreshed 0.25 s after that window
        // returns.
        if (NotificationManager.Permissions.AreNotificationsEnabledInGame && !NotificationManager.Permissions.AreNotificationsEnabledInSystem())
        {
            WindowManager.EarlyInstance.OpenWindow<MetaWindow_Notifications>(null, (w, r) =>
            {
                UpdateNotificationsToggle(0.25f);
            });
        }
        else
        {
            UpdateNotificationsToggle();
        }
    }

    void UpdateNotificationsToggle(float delay = 0)
    {
        if (m_notificationButton == null)
            return;

        if (delay > 0)
        {
            // A positive delay schedules one later call with delay 0 through a UniRx timer, and
            // the method returns without updating now.
            Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(_ => UpdateNotificationsToggle());
            return;
        }

        var isEnabled = NotificationManager.Permissions.AreNotificationsEnabled();
        m_notificationButton.SetValue(isEnabled);
        // An optional ImageToggle on the same object is refreshed to match the permission state.
        var imageToggle = m_notificationButton.GetComponent<ImageToggle>();
        if (imageToggle != null)
        {
            imageToggle.RefreshToggle(isEnabled);
        }
    }

    #region PRIVACY

    private void OnOpenPrivacySettings()
    {
        if (WindowManager.Initialized)
        {
            // Mirrors OnBack in MetaWindow_Privacy: this window closes first, then the privacy
            // window opens.
            WindowManager.Instance.CloseWindow(this, null);
            WindowManager.Instance.OpenWindow<MetaWindow_Privacy>();
        }
    }

    #endregion

    private void OpenChangeNameWindow()
    {
        if (WindowManager.Initialized)
            WindowManager.Instance.OpenWindow<MetaWindow_NameObject>(new NameObjectContext(m_renameWindowTitle, MetaModel.MetaPreferences.Instance),
                (w, o) =>
                {
                    // Requests a save whenever the rename window closes, whatever it returns.
                    MetaManager.RequestSaveIfHasInstance();
                });
    }

    /// <summary>
    /// Notification permission can change outside the app, so the toggle is re-read when the app
    /// pauses or resumes and when it gains or loses focus.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        UpdateNotificationsToggle();
    }

    void OnApplicationFocus(bool hasFocus)
    {
        UpdateNotificationsToggle();
    }

    void ChangeLanguage()
    {
        if (WindowManager.Initialized)
            WindowManager.Instance.OpenWindow<MetaWindow_Language>();
    }
}
