/*
 * Drives the collapsible settings panel in the match-3 HUD: music and sound toggles, the quit
 * button, and the panel's open and close animation. Awake chooses between the real and the
 * inactive quit button from the current level. Start syncs the toggles with the audio settings,
 * wires the listeners, and makes the panel non-interactive while a tutorial fader is active.
 * Opening or closing kills the previous tweens and builds new ones. Quitting first collapses the
 * panel and opens the quit window only while the board game is unfinished.
 */
using AM;
using AM.AudioSystem;
using AM.WindowSystem;
using LandaBex;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class Match3SettingsHUD : MonoBehaviour
{
    [SerializeField] private Toggle m_settingsVisibleToggle;
    [SerializeField] private Toggle m_musicToggle;
    [SerializeField] private Toggle m_soundsToggle;
    [SerializeField] private Button m_quitButton;
    [SerializeField] private GameObject m_quitButtonInactive;
    [SerializeField] private Image m_panelImage;
    [SerializeField] private CanvasGroup m_canvasGroup;

    private Sequence m_musicAnim;
    private Sequence m_soundsAnim;
    private Sequence m_quitAnim;
    RectTransform rt;

    private void Awake()
    {
        // Levels 1 and 2 of the main path get the inactive placeholder in place of a working quit
        // button.
        var isFirstRandomLevel = MetaMatch3Level.CurrentLevel.Path.PathType == MetaLevelPathType.Main &&
                                 MetaMatch3Level.CurrentLevel.Number <= 2;
        Helpers.SetActive(m_quitButtonInactive, isFirstRandomLevel);
        Helpers.SetActiveGameObject(m_quitButton, !isFirstRandomLevel);
    }

    private void Start()
    {
        m_settingsVisibleToggle.onValueChanged.AddListener(ToggleSettingsVisibility);
        if (m_musicToggle)
        {
            // Each toggle is set from the saved audio setting before its listener is added, so
            // this initial assignment does not flip the setting.
            m_musicToggle.isOn = AudioManager.MusicAllowed;
            m_musicToggle.onValueChanged.AddListener(t => ToggleMusic());
        }

        if (m_soundsToggle)
        {
            m_soundsToggle.isOn = AudioManager.SoundAllowed;
            m_soundsToggle.onValueChanged.AddListener(t => ToggleSfx());
        }

        rt = m_panelImage.GetComponent<RectTransform>();
        if (m_quitButton)
        {
            m_quitButton.onClick.AddListener(ShowQuitWindow);
        }

        // The tutorial fader hookup is skipped when there is no tutorial manager or no canvas
        // group to block.
        if (!TutorialHelperManager.Instantiated || !m_canvasGroup)
            return;
        Singleton<TutorialHelperManager>.EarlyInstance.FaderActivityChanged += onFaderActivityChanged;
        // Applies the current fader state once, since the event only reports later changes.
        onFaderActivityChanged(Singleton<TutorialHelperManager>.EarlyInstance.FaderActive);
        // Unsubscribes on destroy, but only if the tutorial manager still exists at that point.
        this.OnDestroyAsObservable().Subscribe(_ =>
        {
            if (Singleton<TutorialHelperManager>.Instantiated)
                Singleton<TutorialHelperManager>.EarlyInstance.FaderActivityChanged -= onFaderActivityChanged;
        });

        // Reads FaderActive from the manager and ignores the argument, so the canvas group is
        // interactable exactly when the fader is off.
        void onFaderActivityChanged(bool a)
        {
            if (m_canvasGroup != null)
            {
                m_canvasGroup.interactable =
                    !Singleton<TutorialHelperManager>.EarlyInstance.FaderActive;
            }
        }
    }

    private void ToggleSettingsVisibility(bool visible)
    {
        // Opening and closing are ignored while a tutorial fader or input blocker is active.
        if (Singleton<TutorialHelperManager>.Instance.FaderActive ||
            Singleton<TutorialHelperManager>.Instance.InputBlockerActive)
        {
            return;
        }
        // Killing the running tweens first keeps rapid toggling from stacking conflicting scale,
        // fade and size tweens.
        KillTweens();
        m_musicAnim = DOTween.Sequence();
        m_soundsAnim = DOTween.Sequence();
        m_quitAnim = DOTween.Sequence();
        if (visible)
        {
            // Each button's parent squashes to 0.8×1.2, stretches to 1.1×0.9, then settles at 1
            // over 0.5s in total.
            m_soundsAnim.Append(m_soundsToggle.transform.parent.DOScale(new Vector3(0.8f, 1.2f), 0.2f));
            m_soundsAnim.Append(m_soundsToggle.transform.parent.DOScale(new Vector3(1.1f, 0.9f), 0.2f));
            m_soundsAnim.Append(m_soundsToggle.transform.parent.DOScale(new Vector3(1f, 1f), 0.1f));

            m_musicAnim.Append(m_musicToggle.transform.parent.DOScale(new Vector3(0.8f, 1.2f), 0.2f));
            m_musicAnim.Append(m_musicToggle.transform.parent.DOScale(new Vector3(1.1f, 0.9f), 0.2f));
            m_musicAnim.Append(m_musicToggle.transform.parent.DOScale(new Vector3(1f, 1f), 0.1f));
            // The delays stagger the buttons: sounds at 0s, music at 0.1s, quit at 0.2s.
            m_musicAnim.SetDelay(0.1f);

            m_quitAnim.Append(m_quitButton.transform.parent.DOScale(new Vector3(0.8f, 1.2f), 0.2f));
            m_quitAnim.Append(m_quitButton.transform.parent.DOScale(new Vector3(1.1f, 0.9f), 0.2f));
            m_quitAnim.Append(m_quitButton.transform.parent.DOScale(new Vector3(1f, 1f), 0.1f));
            m_quitAnim.SetDelay(0.2f);

            // The panel fades in and widens to 205×53 over the same 0.5s.
            m_panelImage.DOFade(1, 0.5f);
            rt.DOSizeDelta(new Vector2(205, 53), 0.5f);

            return;
        }


        // Closing shrinks all three buttons to zero and collapses the panel to 77×53 in 0.2s,
        // faster than opening.
        m_musicAnim.Append(m_musicToggle.transform.parent.DOScale(new Vector3(0f, 0f), 0.2f));

        m_soundsAnim.Append(m_soundsToggle.transform.parent.DOScale(new Vector3(0f, 0f), 0.2f));

        m_quitAnim.Append(m_quitButton.transform.parent.DOScale(new Vector3(0f, 0f), 0.2f));

        m_panelImage.DOFade(0, 0.2f);
        rt.DOSizeDelta(new Vector2(77, 53), 0.2f);
    }

    private void KillTweens()
    {
        // The panel's size and fade tweens are not kept in fields, so they are stopped through
        // their targets here.
        rt.DOKill();
        m_panelImage.DOKill();
        m_musicAnim?.Kill();
        m_soundsAnim?.Kill();
        m_quitAnim?.Kill();
    }

    private void ShowQuitWindow()
    {
        if (m_settingsVisibleToggle != null)
        {
            // Turning the toggle off fires its listener and so collapses the panel before the quit
            // window opens.
            m_settingsVisibleToggle.isOn = false;
        }

        if (M3_Board.Instance.GameFinished == false)
        {
            Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_LevelQuit>(null, null, null, true);
        }
    }

    private void ToggleMusic()
    {
        // The toggle's new value is ignored: the stored setting is flipped and the toggle is then
        // re-synced to it.
        AudioManager.MusicAllowed = !AudioManager.MusicAllowed;
        if (m_musicToggle)
        {
            m_musicToggle.isOn = AudioManager.MusicAllowed;
        }
    }

    private void ToggleSfx()
    {
        AudioManager.SoundAllowed = !AudioManager.SoundAllowed;
        if (m_soundsToggle)
        {
            m_soundsToggle.isOn = AudioManager.SoundAllowed;
        }
    }
}
