/*
 * A grid cell bound to a dragon that shows either a locked widget, with "???" as the name and the
 * default skin's locked icon, or a collected widget, with the dragon's name and selected skin's
 * icon. OnInitialize wires the button and subscribes to the window manager's WindowClosed event,
 * and OnDestroy unsubscribes only while the manager is still initialized. The exclamation mark is
 * recomputed on object change, on data change and after any window closes, so it reflects changes
 * made in a window opened from this cell. Clicking a locked dragon shakes the cell and toggles an
 * info timer, which the next click or touch anywhere stops through Update. Clicking an unlocked
 * dragon opens the presentation window over the current one.
 */
using System.Linq;
using AM.LazySystem;
using AM.MetaSystem;
using AM.WindowSystem;
using DG.Tweening;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Displays a grid item for the SnapGridView from the Dragons windows of the meta
/// </summary>
public class MetaDragonGridView : MetaView<MetaNPCDragon>
{
    /// <summary>
    /// The main button of the element
    /// </summary>
    [SerializeField] private Button m_Button = default;

    /// <summary>
    /// Dragon name
    /// </summary>
    [SerializeField] private TextMeshProUGUI m_dragonName = default;

    /// <summary>
    /// Punch strength in degrees around the Z axis for the locked shake.
    /// </summary>
    [Header("Animation parameters")] [SerializeField]
    private float lockedShakeRotationForce = 5f;

    /// <summary>
    /// Duration in seconds of the locked shake.
    /// </summary>
    [SerializeField] private float lockedShakeRotationTime = 0.5f;

    /// <summary>
    /// Displayed when the dragon is unlocked
    /// </summary>
    [Header("Dragon unlocked")]
    [SerializeField] private Transform m_collectedWidget = default;

    [SerializeField] private LazyImage m_collectedImage = default;

    [SerializeField] private GameObject m_exclamationMark = default;

    /// <summary>
    /// Displayed when the dragon is not unlocked
    /// </summary>
    [Header("Dragon locked")]
    [SerializeField] private Transform m_lockedWidget = default;
    [SerializeField] private CanvasGroup m_unlockInfo = default;
    [SerializeField] private LazyImage m_lockedImage = default;
    [SerializeField] private Timer m_dragonLockedInfoTimer = default;

    protected override void OnInitialize()
    {
        Helpers.AddListenerOnClick(m_Button, OnDragonViewClicked);
        WindowManager.Instance.WindowClosed += RefreshOnWindowClosed;
    }

    private void RefreshOnWindowClosed(Window obj)
    {
        RefreshMarks();
    }

    /// <summary>
    /// Hides the description timer if the user clicks anywhere in the screen
    /// </summary>
    public void Update()
    {
        if (m_dragonLockedInfoTimer != null && m_dragonLockedInfoTimer.TimerWorking)
        {
            bool clicked = Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.touches.Any(t => t.phase == TouchPhase.Began));
            if (clicked)
            {
                m_dragonLockedInfoTimer.StopTimer();
            }
        }
    }

    /// <summary>
    /// False for a missing or locked dragon; true if the dragon itself is not collected; otherwise
    /// true only if some unlocked skin is collected but not yet seen.
    /// </summary>
    public bool HasExclamationMark()
    {
        var dragon = GetObject();
        if (dragon == null || dragon.Locked)
            return false;

        if (dragon.MyCollectionState == CollectionState.NotCollected)
            return true;
        else
            return dragon.Skins.Any(x => x.Locked == false && x.MyCollectionState == CollectionState.CollectedNotSeen);
    }

    protected override void OnObjectChanged()
    {
        var dragon = GetObject();

        if (dragon == null)
        {
            return;
        }

        // Widgets switch
        Helpers.SetActiveGameObject(m_collectedWidget, !dragon.Locked);
        // The two widgets are kept mutually exclusive by the same Locked flag.
        Helpers.SetActiveGameObject(m_lockedWidget, dragon.Locked);

        // Name
        Helpers.SetText(m_dragonName, dragon.Locked ? "???" : dragon.ObjectName);

        // Image switch
        if (dragon.Locked)
        {
            m_lockedImage.sprite = dragon.DefaultSkin?.LockedIcon;
        }
        else
        {
            m_collectedImage.sprite = dragon.SelectedSkin?.Icon;
        }

        RefreshMarks();
    }

    /// <summary>
    /// Refreshes the name, image and marks like OnObjectChanged but does not switch the widgets, so
    /// the locked and collected widgets only flip when the bound object changes.
    /// </summary>
    protected override void OnChanged()
    {
        var dragon = GetObject();

        if (dragon == null)
        {
            return;
        }

        // Update name
        Helpers.SetText(m_dragonName, dragon.Locked ? "???" : dragon.ObjectName);

        // Image switch
        if (dragon.Locked)
        {
            m_lockedImage.sprite = dragon.DefaultSkin?.LockedIcon;
        }
        else
        {
            m_collectedImage.sprite = dragon.SelectedSkin?.Icon;
        }

        RefreshMarks();
    }

    private void OnDragonViewClicked()
    {
        var dragon = GetObject();
        if (dragon == null)
        {
            return;
        }

        if (dragon.Locked)
        {
            // Punch effect
            DOTween.Kill(transform, true);
            // Killing with completion first snaps any running punch to its end, so repeated taps
            // restart from rest instead of stacking rotations; 10 is the vibrato count.
            transform.DOPunchRotation(Vector3.forward * lockedShakeRotationForce, lockedShakeRotationTime, 10);

            // Timer to display unlock information
            if (m_dragonLockedInfoTimer != null)
            {
                // A second tap while the info is showing hides it instead of restarting it.
                if (m_dragonLockedInfoTimer.TimerWorking)
                {
                    m_dragonLockedInfoTimer.StopTimer();
                }
                else
                {
                    m_dragonLockedInfoTimer.StartTimer();
                }
            }
        }
        else
        {
            WindowManager.Instance.OpenWindow<MetaWindow_DragonPresentation>(new NPCSkinSelectionContext(dragon),showOver:true);
        }
    }

    private void RefreshMarks()
    {
        Helpers.SetActive(m_exclamationMark, HasExclamationMark());
    }

    private void OnDestroy()
    {
        // The manager may already be gone during teardown, so it is only touched while
        // initialized.
        if (WindowManager.Initialized)
            WindowManager.Instance.WindowClosed -= RefreshOnWindowClosed;
    }
}
