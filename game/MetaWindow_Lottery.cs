/*
 * Runs a spin-the-wheel lottery window whose configuration comes from the window context and whose
 * buttons, inactive-wheel overlay and wait group are redrawn by UpdateLotteryVisuals. Watching a
 * reward advert sets WatchedAdvert, which unlocks the spin button. SpinCoroutine then locks input,
 * counts the attempt, animates the wheel onto a random base prize, claims it and starts the renew
 * timer. Every AttemptsToGetBigReward-th attempt also claims a bonus prize, whose window opens
 * when the prize window closes. Update polls the renew time each frame, and connectivity changes
 * mark the view dirty so it is redrawn.
 */
using Utils;
using System;
using System.Linq;
using UniRx;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using DG.Tweening;
using Unity.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_Lottery.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_Lottery.unity")]
public class MetaWindow_Lottery : LandaBexWindow
{
    [Header("Wheel configuration")]

    [SerializeField]
    private float m_spinCount = 13f;
    [SerializeField]
    private float m_spinTime = 3.5f;
    [SerializeField]
    private Ease m_spinEase = Ease.OutQuint;

    [Header("Lottery preferences")]

    [SerializeField]
    private RectTransform m_lotteryWheel;

    [SerializeField]
    private RectTransform m_lotteryWheelTick;

    [SerializeField]
    private Button m_spinButton;

    [SerializeField]
    private Button m_advertButton;

    [SerializeField]
    private GameObject m_fakeButton;

    [SerializeField]
    private GameObject m_prizesParent;

    [SerializeField]
    private LotteryInactiveWheel m_inactiveWheel;

    [SerializeField]
    private GameObject[] m_watchVideoGroup;

    [SerializeField]
    private GameObject[] m_spinWheelGroup;

    [SerializeField]
    private GameObject[] m_waitGroup;

    [SerializeField]
    private AudioSample m_spinSound;

    [Header("ProgressBar configuration")]

    [SerializeField]
    private SimpleProgressBar m_progressBar;

    [SerializeField]
    private GameObject m_finalEffect;

    [SerializeField]
    private float m_finalEffectDuration = 1f;

    [SerializeField]
    private AudioSample m_finalEffectSound;

    // Resources
    private MetaLotteryConfiguration m_lotteryConfiguration;
    /// <summary>
    /// Set by SetupSpinAnimation and read after the spin, so it is only valid once a spin has been
    /// set up.
    /// </summary>
    private int m_drawnPrizeIndex = -1;
    /// <summary>
    /// False while a spin is running. UpdateLotteryVisuals then hides both action groups.
    /// </summary>
    private bool m_inputEnabled = true;

    // Renew time
    private bool m_renewing;
    /// <summary>
    /// Set from the connectivity subscription so Update redraws on the next frame.
    /// UpdateLotteryVisuals clears it.
    /// </summary>
    private bool m_dirty;

    /////////////////////////////////////////////////////////////////////////////////////
    /// WINDOW
    /////////////////////////////////////////////////////////////////////////////////////

    protected override void Start()
    {
        base.Start();
        // A direct cast, so a context of any other type throws instead of returning.
        LotteryWindowContext context = (LotteryWindowContext)this.context;
        if (context == null)
        {
            return;
        }
        // The configuration must be set before the calls below, which all read it.
        this.m_lotteryConfiguration = context.Configuration;
        UpdateAttemptsBar(false);

        InitializeProducts();
        InitializeViews(context.Configuration);

        UpdateLotteryVisuals();

        InternetManager.Instance.OnStateChanged.Subscribe((_) => { m_dirty = true; });
    }

    /// <summary>
    /// Click handlers are attached on open rather than in Start.
    /// </summary>
    public override void OnWindowOpened()
    {
        Helpers.AddListenerOnClick(this.m_advertButton, this.PlayAdvert);
        Helpers.AddListenerOnClick(this.m_spinButton, this.StartSpin);
    }

    private void InitializeViews(MetaLotteryConfiguration configuration)
    {
        Array.ForEach(this.gameObject.GetComponents<MetaView>(),
            (MetaView t) => { t.SetObject(configuration); });
    }

    private Tweener SetupSpinAnimation()
    {
        // Picks the winning slot before the animation is built, so the result is fixed when the
        // wheel starts turning.
        m_drawnPrizeIndex = UnityEngine.Random.Range(0, m_lotteryConfiguration.BasePrizes.Length);
        // Keeps the starting angle within one turn so the subtraction below does not change the
        // number of turns.
        m_lotteryWheel.localEulerAngles = new Vector3(m_lotteryWheel.localEulerAngles.x, m_lotteryWheel.localEulerAngles.y, m_lotteryWheel.localEulerAngles.z % 360);

        var currentZRotation = m_lotteryWheel.localEulerAngles.z;
        // Subtracting the current angle makes the wheel land on 45° × index whatever its start.
        // For example, 13 turns, index 2 and a start of 30° give -14×360 + 90 - 30 = -4980. Adding
        // that to 30 gives -4950, which is 90° modulo 360.
        var finalZRotation = (-(m_spinCount + 1) * 360 + 45f * m_drawnPrizeIndex) - currentZRotation;

        // LocalAxisAdd applies the angle as a relative rotation, so the large negative value
        // produces the full number of turns.
        return m_lotteryWheel
            .DOLocalRotate(new Vector3(0, 0, finalZRotation), m_spinTime, RotateMode.LocalAxisAdd)
            .SetEase(m_spinEase);
    }

    private Sequence SetupTickAnimation()
    {
        var sequence = DOTween.Sequence();
        // The pointer swings with slowly lengthening steps and shrinking angles before coming to
        // rest at 0. It lasts about 2.7 s, so it finishes before the default 3.5 s wheel spin.
        sequence.Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 25), 0.1f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 15), 0.1f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 25), 0.11f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 15), 0.11f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 25), 0.12f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 15), 0.12f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 25), 0.13f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 15), 0.13f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 25), 0.14f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 15), 0.14f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 25), 0.15f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 15), 0.15f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 20), 0.16f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 10), 0.16f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 15), 0.17f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 5), 0.17f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 10), 0.18f)).
            Append(m_lotteryWheelTick.DORotate(new Vector3(0, 0, 0), 0.36f));
        return sequence;
    }

    private void InitializeProducts()
    {
        // Prize slots are matched to BasePrizes by descendant order, so the slot order under
        // m_prizesParent must follow the prize order.
        MetaContext[] items = m_prizesParent.gameObject
            .Descendants()
            .OfComponent<MetaContext>()
            .ToArray();

        // On a mismatch the slots are left unset, but the window keeps running.
        if (items.Length != m_lotteryConfiguration.BasePrizes.Length)
        {
            Development.LogError("Lottery not initialized, prize count doesn't match prize slots count");
            return;
        }

        for (var i = 0; i < m_lotteryConfiguration.BasePrizes.Length; i++)
        {
            // Only the first content entry of each prize is shown on its slot.
            items[i].SetObject(m_lotteryConfiguration.BasePrizes[i].Content.First());
        }
    }

    private void UpdateLotteryVisuals()
    {
        // When InternetManager is not initialized, the view behaves as if it were connected.
        var hasInternet = !InternetManager.Initialized || InternetManager.Instance.IsConnected();
        var canSpin = m_lotteryConfiguration.WatchedAdvert && hasInternet;
        // With internet, exactly one of spin or advert is offered, depending on whether an advert
        // was watched.
        var canRequestForAdvert = !canSpin && hasInternet;

        // A running renew timer blocks both actions even when connected.
        var anyActionsAllowed = (canSpin || canRequestForAdvert) && (!m_renewing);
        var buttonInteractable = anyActionsAllowed && m_inputEnabled;

        Helpers.SetActive(m_spinWheelGroup, buttonInteractable && canSpin);
        Helpers.SetActive(m_watchVideoGroup, buttonInteractable && canRequestForAdvert);

        // The inactive overlay is only shown when input is enabled. During a spin the else branch
        // runs instead and hides it.
        if (!anyActionsAllowed && m_inputEnabled)
        {
            // The default reason applies when no action is allowed and the timer is not renewing.
            var reason = LotteryInactiveWheel.Reason.ConnectionError;
            if (m_renewing)
            {
                if (m_lotteryConfiguration.AreDailyAttemptsUsed())
                {
                    reason = LotteryInactiveWheel.Reason.UsedAllAttempts;
                }
                else
                {
                    reason = LotteryInactiveWheel.Reason.Renewing;
                }
            }
            else if (hasInternet)
            {
                Development.LogError("Unknown reason to disable lottery wheel" + Environment.NewLine +
                    $"Connected={hasInternet}, " +
                    $"WatchedAdvert={m_lotteryConfiguration.WatchedAdvert}, AllowSpin={canSpin}, AllowAdvert = {canRequestForAdvert}, " +
                    $"AdvertAvailable= , " +
                    $"Renewing={m_renewing}, AnyActionsAllowed={anyActionsAllowed}, ButtonsVisible={buttonInteractable}, " +
                    $"InternetReachability={Application.internetReachability}");
            }

            if (m_inactiveWheel != null)
            {
                m_inactiveWheel.Enable(reason);
            }
            // The wait group appears only for the Renewing reason, not when all daily attempts are
            // used.
            Helpers.SetActive(m_waitGroup, reason == LotteryInactiveWheel.Reason.Renewing);
        }
        else
        {
            if (m_inactiveWheel != null)
            {
                m_inactiveWheel.Disable();
            }
            Helpers.SetActive(m_waitGroup, false);
        }

        m_dirty = false;
    }

    public void SetCloseButtonsInteractable(bool interactable)
    {
        for (int i = 0; i < CloseButtons.Length; ++i)
        {
            // Skips unassigned or destroyed buttons through Unity's object bool conversion.
            if (CloseButtons[i])
            {
                CloseButtons[i].interactable = interactable;
            }
        }
    }

    private void SetInputActive(bool active)
    {
        // Close buttons are locked together with the action buttons, so the window cannot be
        // closed mid-spin.
        m_inputEnabled = active;

        SetCloseButtonsInteractable(m_inputEnabled);

        UpdateLotteryVisuals();
    }

    private void PlayAdvert()
    {
        // If no reward video is available, the click does nothing.
        if (AppicHub.IsRewardVideoAvailable())
        {
            AppicHub.ShowRewardVideo(
                () =>
                {
                    // Only the first callback is handled. It unlocks spinning and redraws at once.
                    m_lotteryConfiguration.WatchedAdvert = true;
                    Development.Log("OnWatched Advert");

                    UpdateLotteryVisuals();
                },
                null,
                null);
        }
    }

    private void StartSpin()
    {
        // The coroutine runs to its first yield before OnSpin is raised, so input is already
        // locked and the attempt counted by then.
        StartCoroutine(SpinCoroutine());
        MetaLotteryConfiguration.OnSpin.OnNext(Unit.Default);
    }

    private MetaProductContent[] GetPrizesAsList(MetaProduct prize)
    {
        return prize.Content;
    }

    private void ClaimPrize(MetaProduct prize)
    {
        // Without an initialized ProductsController the prize is not granted.
        if (ProductsController.Initialized)
        {
            ProductsController.Instance.Purchase(prize);
        }
    }

    private void UpdateAttemptsBar(bool animate)
    {
        // The position within the current reward cycle. For example, 7 attempts with a cycle of 5
        // gives 2, so the bar shows 0.4.
        var currentAttempt = m_lotteryConfiguration.DailyAttempts % m_lotteryConfiguration.AttemptsToGetBigReward;
        // Reaching a multiple of the cycle during a spin fills the bar completely and plays the
        // final effect, instead of dropping the bar to 0.
        if (currentAttempt == 0 && animate)
        {
            m_progressBar.SetProgress(1f, true);
            StartCoroutine(FinalEffect());
        }
        else
        {
            m_progressBar.SetProgress((float)currentAttempt / (float)m_lotteryConfiguration.AttemptsToGetBigReward, animate);
        }
    }

    private System.Collections.IEnumerator FinalEffect()
    {
        // Waits before the effect starts so it follows the bar fill.
        yield return new WaitForSeconds(2);

        AudioManager.PlayOnce(m_finalEffectSound);
        if (m_finalEffect != null)
        {
            m_finalEffect.SetActive(true);
        }

        yield return new WaitForSeconds(m_finalEffectDuration);
    }

    private System.Collections.IEnumerator SpinCoroutine()
    {
        SetInputActive(false);
        Helpers.SetActive(m_fakeButton, true);
        AudioManager.PlayOnce(m_spinSound);

        // Incremented before the bar update so the bar includes this spin.
        m_lotteryConfiguration.DailyAttempts++;
        UpdateAttemptsBar(true);

        // The tick sequence runs alongside the spin and is not awaited.
        SetupTickAnimation();
        // SetupSpinAnimation also draws m_drawnPrizeIndex, which the claim below depends on.
        yield return SetupSpinAnimation().WaitForCompletion();

        yield return new WaitForSeconds(0.3f);
        Helpers.SetActive(m_fakeButton, false);

        ClaimPrize(m_lotteryConfiguration.BasePrizes[m_drawnPrizeIndex]);

        // Clearing the flag means the next spin needs another advert.
        m_lotteryConfiguration.WatchedAdvert = false;
        m_lotteryConfiguration.NextRefillTime = MetaTimeManager.Instance.localNow.AddMinutes(m_lotteryConfiguration.LotteryRenewTime);
        // Set directly so the redraw in SetInputActive already shows the renew state. Update later
        // recomputes it from TimeLeft.
        m_renewing = true;

        SetInputActive(true);
        Action<Window, object> onClose = null;

        var attempt = m_lotteryConfiguration.DailyAttempts;
        var attemptsToGetBigReward = m_lotteryConfiguration.AttemptsToGetBigReward;
        // A non-positive cycle gives a bonus on every spin. Otherwise it comes on every multiple,
        // for example attempts 5 and 10 with a cycle of 5.
        if (attemptsToGetBigReward <= 0 || attempt % attemptsToGetBigReward == 0)
        {
            var bonusPrize = m_lotteryConfiguration.BonusPrizes[UnityEngine.Random.Range(0, m_lotteryConfiguration.BonusPrizes.Length)];
            ClaimPrize(bonusPrize);
            // The bonus is claimed now, but its window opens and the bar resets only after the
            // prize window closes.
            onClose = (_, __) =>
            {
                WindowManager.Instance.OpenWindow<MetaWindow_LotteryBonusPrize>(new LotteryBonusPrizeWindowContext(bonusPrize));
                UpdateAttemptsBar(false);
            };
        }

        var wonPrize = m_lotteryConfiguration.BasePrizes[m_drawnPrizeIndex];
        var prizeAsList = GetPrizesAsList(wonPrize);

        var context = new LotteryPrizeWindowContext(prizeAsList);

        if (WindowManager.Initialized)
        {
            WindowManager.Instance.OpenWindow<MetaWindow_LotteryPrize>(context, onClose);
        }

        UpdateLotteryVisuals();
    }

    private void Update()
    {
        // Redraws only when renewing flips or the view is marked dirty, not on every frame.
        var previousRenewing = m_renewing;
        m_renewing = m_lotteryConfiguration.TimeLeft.TotalMilliseconds > 0;
        if (m_dirty || previousRenewing != m_renewing)
        {
            UpdateLotteryVisuals();
            if (!m_renewing)
            {
                // When the renew time ends, the bar is redrawn without animation. This covers a
                // cycle that wrapped back to 0.
                UpdateAttemptsBar(false);
            }
        }
    }
}
