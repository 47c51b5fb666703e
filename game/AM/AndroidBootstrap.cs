/*
 * On Android, when the OBB is required but not mounted, this bootstrap step holds the startup
 * sequence and shows one of three message panels, chosen by the WRITE_EXTERNAL_STORAGE permission
 * state. Each panel's action button starts a coroutine. That coroutine either requests the
 * permission or opens system settings, fetches the OBB once permission is granted, toggles the
 * activity if the file is present but unmounted, and then checks the state again. Invoke yields
 * until the state reaches OK, so later steps run only after the OBB is mounted or is not needed.
 * The quit buttons end the application.
 */
using AM.Android;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// 1. (Android Only) Missing OBB
//      a. (Android Only) Ask for permissions if missing
//      b. Fetch missing OBB
// 2. (Android Only) Permission was added to manifest
//      a. Open settings until we have permissions
//      b. Fetch missing OBB
namespace AM
{
    public class AndroidBootstrap : BootstrapElement
    {
        /// <summary>
        /// Serializable group of one panel root and two buttons. Any field left unassigned is
        /// skipped, so a panel may have no action button or no quit button.
        /// </summary>
        [Serializable]
        private class MessageHandler
        {
            [SerializeField] private GameObject m_Root;
            [SerializeField] private Button m_ActionButton;
            [SerializeField] private Button m_QuitButton;

            /// <summary>
            /// Hides the root before wiring the buttons, so no panel is visible until ShowMessage
            /// chooses one.
            /// </summary>
            public void Init(UnityEngine.Events.UnityAction onAction, UnityEngine.Events.UnityAction onQuit) {
                SetActive(false);
                if (null != m_ActionButton) {
                    m_ActionButton.onClick.AddListener(onAction);
                }
                if (null != m_QuitButton) {
                    m_QuitButton.onClick.AddListener(onQuit);
                }
            }

            public void SetActive(bool active) {
                if (null != m_Root) {
                    m_Root.SetActive(active);
                }
            }
        }

        // Base Key 64 digits HEX string
        [SerializeField, TextArea]
        private string m_AndroidKey;
        
        [Space(5)]
        [SerializeField]
        private MessageHandler m_AndroidOBBMissing;

        [Space(5)]
        [SerializeField]
        private MessageHandler m_AndroidOBBNoPermission;

        [Space(5)]
        [SerializeField]
        private MessageHandler m_AndroidOBBPermissionDenied;

        /// <summary>
        /// CheckState never returns HandlingAction. It is passed only to ShowMessage, to hide every
        /// panel while an action coroutine runs, and m_state keeps its earlier value meanwhile.
        /// </summary>
        private enum State
        {
            OK,
            HandlingAction,
            AndroidOBBMissing,
            AndroidOBBNoPermission,
            AndroidOBBPermissionDenied
        }

        /// <summary>
        /// Written only by HandleState and polled every frame by the WaitUntil in Invoke.
        /// </summary>
        private State m_state;

        /// <summary>
        /// Bootstrap calls this for every element before any Invoke, so the panels are hidden and
        /// wired by the time HandleState shows one.
        /// </summary>
        protected override void Initialize() {
            m_AndroidOBBMissing.Init(OnAndroidOBBMissingAction, OnAndroidQuit);
            m_AndroidOBBNoPermission.Init(OnAndroidOBBNoPermissionAction, OnAndroidQuit);
            m_AndroidOBBPermissionDenied.Init(OnAndroidOBBPermissionDeniedAction, OnAndroidQuit);
        }

        protected override IEnumerator Invoke() {
           
            HandleState();

            if (State.OK == m_state) {
                yield break;
            }                
            
            // This wait ends only when a later HandleState, run at the end of an action coroutine,
            // finds the state OK. Otherwise a panel reappears and the user must act again.
            yield return new WaitUntil(() => m_state == State.OK);
        }

        private State CheckState() {
            // Returns OK unless this is Android, the OBB is required, and it is not mounted.
            // Granted maps to the OBB-missing panel, DeniedForever to the denied panel, and any
            // other state to the no-permission panel.
            if (Platform.IsRunningOnAndroid && OBBManager.IsOBBRequired && !OBBManager.IsObbMounted) {
                var permissionState = PermissionManager.GetPermissionState(Permission.WRITE_EXTERNAL_STORAGE);
                if (PermissionState.Granted == permissionState) {
                    return State.AndroidOBBMissing;
                }
                if (PermissionState.DeniedForever == permissionState) {
                    return State.AndroidOBBPermissionDenied;
                }
                return State.AndroidOBBNoPermission;
            }
            return State.OK;
        }

        private void HandleState() {
            m_state = CheckState();
            ShowMessage(m_state);            
        }

        /// <summary>
        /// Activates exactly one panel for the three problem states and none for OK or
        /// HandlingAction.
        /// </summary>
        private void ShowMessage(State message) {
            m_AndroidOBBMissing.SetActive(State.AndroidOBBMissing == message);
            m_AndroidOBBNoPermission.SetActive(State.AndroidOBBNoPermission == message);
            m_AndroidOBBPermissionDenied.SetActive(State.AndroidOBBPermissionDenied == message);
        }

        /// <summary>
        /// The Missing state comes from a Granted permission, so the ask step returns at once and
        /// the flow goes straight to fetching.
        /// </summary>
        private void OnAndroidOBBMissingAction() {
            ShowMessage(State.HandlingAction);
            StartCoroutine(AndroidOBBAskForPermissionsAndFetchCoroutine());
        }

        private void OnAndroidOBBNoPermissionAction() {
            ShowMessage(State.HandlingAction);
            StartCoroutine(AndroidOBBAskForPermissionsAndFetchCoroutine());
        }

        /// <summary>
        /// Opens system settings rather than requesting the permission, because the permission
        /// state is DeniedForever.
        /// </summary>
        private void OnAndroidOBBPermissionDeniedAction() {
            ShowMessage(State.HandlingAction);
            StartCoroutine(AndroidOBBOpenSettingsAndFetchCoroutine());
        }

        private void OnAndroidQuit() {
            Application.Quit();
        }

        /// <summary>
        /// Yields five frames, giving the preceding platform call time to take effect before the
        /// next step reads the state.
        /// </summary>
        private IEnumerator WaitABitCoroutine() {
            for (var i = 0; i < 5; i++) {
                yield return null;
            }
        }

        /// <summary>
        /// The steps run in order: request, fetch (skipped unless granted), reload (skipped unless
        /// present but unmounted), then a final HandleState that either releases Invoke or shows a
        /// panel again.
        /// </summary>
        private IEnumerator AndroidOBBAskForPermissionsAndFetchCoroutine() {
            yield return AndroidOBBAskForPermissionsCoroutine();
            yield return AndroidOBBFetchCoroutine();
            yield return AndroidOBBReloadCoroutine();
            HandleState();
        }

        /// <summary>
        /// Same as the request path, except that the first step opens settings. If the permission
        /// is still not granted after five frames, the fetch step is skipped.
        /// </summary>
        private IEnumerator AndroidOBBOpenSettingsAndFetchCoroutine() {
            yield return AndroidOBBOpenSettingsCoroutine();
            yield return AndroidOBBFetchCoroutine();
            yield return AndroidOBBReloadCoroutine();
            HandleState();
        }

        private IEnumerator AndroidOBBOpenSettingsCoroutine() {
            Platform.OpenSettings();
            yield return WaitABitCoroutine();
        }

        /// <summary>
        /// Skips the request when the state is Granted. Otherwise it waits for the callback,
        /// whatever result it carries; without a callback it waits forever.
        /// </summary>
        private IEnumerator AndroidOBBAskForPermissionsCoroutine() {
            if (PermissionState.Granted == PermissionManager.GetPermissionState(Permission.WRITE_EXTERNAL_STORAGE)) {
                yield break;
            }

            // Null means no answer has arrived yet. Both true and false end the wait, and the
            // fetch step checks the permission state again itself.
            bool? result = null;
            PermissionManager.RequestPermission(Permission.WRITE_EXTERNAL_STORAGE,
                x => result = x);

            yield return new WaitUntil(() => result.HasValue);
        }

        /// <summary>
        /// Fetches only when the permission state is Granted.
        /// </summary>
        private IEnumerator AndroidOBBFetchCoroutine() {
            if (PermissionState.Granted != PermissionManager.GetPermissionState(Permission.WRITE_EXTERNAL_STORAGE)) {
                yield break;
            }

            // The key is set before Fetch so that the fetch can use it.
            OBBManager.Key = m_AndroidKey;
            OBBManager.Fetch();
            yield return WaitABitCoroutine();
        }

        /// <summary>
        /// Toggles the activity only when the OBB file exists but is not mounted. The caller's
        /// HandleState then reads IsObbMounted again after five frames.
        /// </summary>
        private IEnumerator AndroidOBBReloadCoroutine() {
            if (OBBManager.IsObbMounted) {
                yield break;
            }

            if (!OBBManager.IsObbPresent) {
                yield break;
            }
            
            Platform.ToggleActivity();
            yield return WaitABitCoroutine();
        }
    }
}
