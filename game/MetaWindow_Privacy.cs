/*
 * Shows links to the privacy, terms-of-service, imprint and Unity data-privacy pages, and can
 * return to the settings window. Button listeners are attached in OnWindowOpened and cleared in
 * OnWindowClosing. Each handler then does one of three things: it opens a stored localized URL
 * with Application.OpenURL, it asks Unity's DataPrivacy API for a URL at runtime, or it swaps this
 * window for MetaWindow_Settings through WindowManager. The stored-URL handlers do nothing when
 * their localized string is empty. The runtime fetch reports failure in a
 * MetaWindow_SimpleInformation window.
 */
using AM.LocaleSystem;
using AM.WindowSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

/// <summary>
/// Window for the privacy and legal settings.
/// </summary>
[AM.StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/System/MetaWindow_Privacy.prefab"), AM.StaticPrefabScene("Assets/_Scenes/MetaWindows/System/MetaWindow_Privacy.unity")]
public class MetaWindow_Privacy : LandaBexWindow
{
    /// <summary>
    /// The first button opens m_unityDataPrivacyUrl directly. The second button fetches its URL
    /// from Unity at runtime and uses the failure text below when that fetch fails.
    /// </summary>
    [Header("Unity Privacy Policy")]
    [SerializeField] private Button m_unityDataPrivacyButton = null;
    /// <summary>
    /// Shown in front of the failure reason, which is appended with no separator, so any spacing or
    /// punctuation has to be part of this text.
    /// </summary>
    [SerializeField] private LocaleString m_unityDataPrivacyURLFailedText = null;
    [SerializeField] private LocaleString m_unityDataPrivacyURLFailedOKButtonText = null;
    /// <summary>
    /// Opened as-is by OnUnityDataPrivacy; a null or empty value leaves the first button with no
    /// effect.
    /// </summary>
    [SerializeField] private LocaleString m_unityDataPrivacyUrl = null;
    [SerializeField] private Button m_unityDataPrivacyButton2 = null;
    [SerializeField] private LocaleString m_unityDataPrivacyURLFailedText2 = null;
    [SerializeField] private LocaleString m_unityDataPrivacyURLFailedOKButtonText2 = null;

    [Header("Terms of Service")]
    [SerializeField] private Button m_termsOfServiceViewButton = null;
    [SerializeField] private Button m_termsOfServiceRevokeButton = null;
    [SerializeField] private LocaleString m_termsOfServiceUrl = null;

    [Header("Privacy Policy")]
    [SerializeField] private Button m_privacyPolicyViewButton = null;
    [SerializeField] private Button m_privacyPolicyRevokeButton = null;
    [SerializeField] private LocaleString m_privacyPolicyUrl = null;

    [Header("Imprints")]
    [SerializeField] private Button m_imprintsButton = null;
    [SerializeField] private LocaleString m_imprintsURL = null;

    [Header("BackToSettings")]
    [SerializeField] private Button m_backButton = null;

    //header
    [Header("Terms of Service Confirmation Window")]
    [SerializeField] private LocaleString m_tosWindowTitle = null;
    [SerializeField] private LocaleString m_tosWindowSubtitle = null;
    [SerializeField] private LocaleString m_tosWindowInformation = null;
    [SerializeField] private LocaleString m_tosWindowContinue = null;
    [SerializeField] private LocaleString m_tosWindowCancel = null;

    //header
    [Header("Privacy Policy Confirmation Window")]
    [SerializeField] private LocaleString m_privacyWindowTitle = null;
    [SerializeField] private LocaleString m_privacyWindowSubtitle = null;
    [SerializeField] private LocaleString m_privacyWindowInformation = null;
    [SerializeField] private LocaleString m_privacyWindowContinue = null;
    [SerializeField] private LocaleString m_privacyWindowCancel = null;

    //header
    [Header("Terms of Service Final Confirmation Window")]
    [SerializeField] private LocaleString m_tosFinalWindowTitle = null;
    [SerializeField] private LocaleString m_tosFinalInformation = null;
    [SerializeField] private LocaleString m_tosFinalInputInformation = null;
    [SerializeField] private LocaleString m_tosFinalInputPlaceholderText = null;
    [SerializeField] private LocaleString m_tosFinalConfirmationCode = null;
    [SerializeField] private LocaleString m_tosFinalContinueButtonText = null;
    [SerializeField] private LocaleString m_tosFinalCancelButtonText = null;

    //header
    [Header("Privacy Policy Final Confirmation Window")]
    [SerializeField] private LocaleString m_privacyFinalWindowTitle = null;
    [SerializeField] private LocaleString m_privacyFinalInformation = null;
    [SerializeField] private LocaleString m_privacyFinalInputInformation = null;
    [SerializeField] private LocaleString m_privacyFinalInputPlaceholderText = null;
    [SerializeField] private LocaleString m_privacyFinalConfirmationCode = null;
    [SerializeField] private LocaleString m_privacyFinalContinueButtonText = null;
    [SerializeField] private LocaleString m_privacyFinalCancelButtonText = null;

    //header
    [Header("Failed Window")]
    [SerializeField] private LocaleString m_failedWindowText = null;
    [SerializeField] private LocaleString m_failedWindowOkButtonText = null;

    //header
    [Header("Unity info Window")]
    [SerializeField] private LocaleString m_unityGDPRInfo = null;
    [SerializeField] private LocaleString m_unityGDPRInfoOK = null;

    #region SETUP

    /// <inheritdoc/>
    public override void OnWindowOpened()
    {
        // Each button is optional: an unassigned (null) field skips its listener through the
        // null-conditional call.
        m_privacyPolicyRevokeButton?.onClick.AddListener(OnPrivacyPolicyRevoke);
        m_privacyPolicyViewButton?.onClick.AddListener(OnPrivacyPolicyView);
        m_termsOfServiceRevokeButton?.onClick.AddListener(OnTermsOfServiceRevoke);
        m_termsOfServiceViewButton?.onClick.AddListener(OnTermsOfServiceView);
        m_unityDataPrivacyButton?.onClick.AddListener(OnUnityDataPrivacy);
        m_unityDataPrivacyButton2?.onClick.AddListener(OnUnityDataPrivacy2);
        m_imprintsButton?.onClick.AddListener(OnImprints);
        m_backButton?.onClick.AddListener(OnBack);
    }

    /// <inheritdoc/>
    public override void OnWindowClosing()
    {
        // RemoveAllListeners clears every listener on these buttons, including any added
        // elsewhere, not only the ones attached in OnWindowOpened.
        m_privacyPolicyRevokeButton?.onClick.RemoveAllListeners();
        m_privacyPolicyViewButton?.onClick.RemoveAllListeners();
        m_termsOfServiceRevokeButton?.onClick.RemoveAllListeners();
        m_termsOfServiceViewButton?.onClick.RemoveAllListeners();
        m_unityDataPrivacyButton?.onClick.RemoveAllListeners();
        m_imprintsButton?.onClick.RemoveAllListeners();
        m_backButton?.onClick.RemoveAllListeners();
    }

    #endregion

    #region ACTIONS

    void OnImprints()
    {
        // Relies on LocaleString converting to string; a null or empty localized URL makes the
        // button do nothing.
        if (!string.IsNullOrEmpty(m_imprintsURL))
        {
            Application.OpenURL(m_imprintsURL);
        }
    }

    /// <summary>
    /// Shows the unity data privacy page.
    /// </summary>
    private void OnUnityDataPrivacy()
    {
        if (!string.IsNullOrEmpty((string)m_unityDataPrivacyUrl))
        {
            Application.OpenURL((string)m_unityDataPrivacyUrl);
        }
    }

    /// <summary>
    /// Fetches the unity data privacy page.
    /// </summary>
    private void OnUnityDataPrivacy2()
    {
        // Asks Unity's DataPrivacy API for the page URL; the result arrives later, either as a URL
        // through OnUnityURLReceived or as a reason string through OnUnityURLFailure.
        DataPrivacy.FetchPrivacyUrl(OnUnityURLReceived, OnUnityURLFailure);
    }

    /// <summary>
    /// Open the failure window.
    /// </summary>
    /// <param name="reason">The failure reason.</param>
    private void OnUnityURLFailure(string reason)
    {
        // If WindowManager is not initialized, the failure is dropped with no message. For
        // example, the text "Could not load: " and the reason "timeout" produce "Could not load:
        // timeout".
        if (WindowManager.Initialized)
            WindowManager.Instance.OpenWindow<MetaWindow_SimpleInformation>(new SimpleInformationWindowContext((string)m_unityDataPrivacyURLFailedText + reason, (string)m_unityDataPrivacyURLFailedOKButtonText));
    }

    /// <summary>
    /// Opens the Url returned form the Unity API.
    /// </summary>
    /// <param name="url">The unity data privacy page URL.</param>
    private void OnUnityURLReceived(string url)
    {
        // The fetched URL is opened without the empty check that the stored URLs get.
        Application.OpenURL(url);
    }

    /// <summary>
    /// Shows the terms of service page.
    /// </summary>
    private void OnTermsOfServiceView()
    {
        // Uses the same empty check as the other stored URLs, so a missing localization disables
        // the button silently.
        if (!string.IsNullOrEmpty(m_termsOfServiceUrl))
        {
            Application.OpenURL(m_termsOfServiceUrl);
        }
    }

    /// <summary>
    /// Handles the terms of service revoke button.
    /// </summary>
    private void OnTermsOfServiceRevoke()
    {
        if (WindowManager.Initialized)
        {
            
        }
    }

    /// <summary>
    /// Shows the privacy policy page.
    /// </summary>
    private void OnPrivacyPolicyView()
    {
        // A null or empty localized policy URL makes this button do nothing.
        if (!string.IsNullOrEmpty(m_privacyPolicyUrl))
        {
            Application.OpenURL(m_privacyPolicyUrl);
        }
    }

    /// <summary>
    /// Handles the privacy policy revoke button.
    /// </summary>
    private void OnPrivacyPolicyRevoke()
    {
        if (WindowManager.Initialized)
        {

        }
    }

    private void OnBack()
    {
        if (WindowManager.Initialized)
        {
            // Closes this window before opening settings. MetaWindow_Settings opens this window
            // the same way, so the two replace each other rather than stacking.
            WindowManager.Instance.CloseWindow(this, null);
            WindowManager.Instance.OpenWindow<MetaWindow_Settings>();
        }
    }

    #endregion
}
