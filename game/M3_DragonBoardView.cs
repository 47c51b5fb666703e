/*
 * Drives the dragon companion beside the match-3 board. Once the event system is ready it does one
 * of three things: it loads the selected dragon's prefab and wires board events to its animations,
 * it shows a tappable egg when no dragon is selected, or it hides itself. Move, purchase and
 * game-end events from M3_EventSystem, plus progress and conversion events from the sibling
 * M3_ConvertOrbToSpecialBonus, feed the charge bar, the ready effect, the next-bonus icon and
 * PlayDragonAnim. PlayDragonAnim maps an animation type to a clip name, queues it behind a running
 * throw, and follows one-shot clips with a looping idle. Clip start and end callbacks are relayed
 * to subscribers through OnAnimationStart and OnAnimationEnd.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MetaModel;

using UniRx.Async;
using UniRx;
using Utils;

/// <summary>
/// Guarantees that the GetComponent call in Start finds an M3_ConvertOrbToSpecialBonus on the same
/// GameObject.
/// </summary>
[RequireComponent(typeof(M3_ConvertOrbToSpecialBonus))]
public class M3_DragonBoardView : MonoBehaviour
{
    /// <summary>
    /// Animation kinds requested by callers and published to subscribers; PlayDragonAnim maps each
    /// kind to an m3_* clip name, and Idle and IdleFruit are the only kinds played looping.
    /// </summary>
    public enum DragonAnimationType
    {
        Intro,
        Idle,
        Happy,
        IntroFruit,
        IdleFruit,
        HappyFruit,
        Throw
    }

    [SerializeField] private Transform m_dragonParent;
    [SerializeField] private Button m_button;
    [SerializeField] private Animator m_dragonEgg;
    [SerializeField] private GameObject m_progressBarGroup;
    [SerializeField] private SimpleProgressBar m_chargeProgressBar;
    [SerializeField] private GameObject m_dragonReadyFX;
    [SerializeField] private Image m_nextBonusIcon;
    [SerializeField] private Sprite bombIcon;
    [SerializeField] private Sprite horizontalIcon;
    [SerializeField] private Sprite verticalIcon;


    /// <summary>
    /// Minimum seconds of Time.fixedTime between a Happy or Throw and a progress-driven Happy; with
    /// the default 1, a progress update 0.6 s after a throw plays nothing.
    /// </summary>
    [SerializeField] private float m_animBreakTime = 1;

    /// <summary>
    /// Assigned only after ShowDragon has loaded the prefab and found the component; while it is
    /// null, PlayDragonAnim and GameFinished play nothing.
    /// </summary>
    private NPCAnimationLogic m_dragonAnimLogic;
    /// <summary>
    /// Set once a move leaves three or fewer moves; it suppresses progress-driven Happy animations
    /// until MovesBought clears it.
    /// </summary>
    private bool m_fear = false;
    /// <summary>
    /// Time.fixedTime of the last Happy or Throw requested through PlayDragonAnim.
    /// </summary>
    private float m_lastAnimTime;
    /// <summary>
    /// True while the clip most recently reported as started is m3_throw; it makes PlayDragonAnim
    /// queue new clips instead of playing them at once.
    /// </summary>
    private bool m_createSpecialOrbAnimIsPlaying = false;
    /// <summary>
    /// Holds the loaded dragon prefab instance and is released in OnDestroy.
    /// </summary>
    private LazyUtils.AutoLazyPrefabInstance m_dragonInstance;
    M3_ConvertOrbToSpecialBonus convertOrbToSpecialBonus;

    /// <summary>
    /// Created lazily by the two properties below, so external subscribers and the animation
    /// callbacks share one subject each.
    /// </summary>
    private Subject<DragonAnimationType> m_onnAnimationStarted;
    private Subject<DragonAnimationType> m_onnAnimationEnded;

    public Subject<DragonAnimationType> OnAnimationStart
    {
        get
        {
            return m_onnAnimationStarted ?? (m_onnAnimationStarted = new Subject<DragonAnimationType>());
        }
    }
    public Subject<DragonAnimationType> OnAnimationEnd
    {
        get
        {
            return m_onnAnimationEnded ?? (m_onnAnimationEnded = new Subject<DragonAnimationType>());
        }
    }

    public Transform DragonParent { get { return m_dragonParent; } }

    /// <summary>
    /// The egg starts hidden and is shown only when Start finds no selected dragon.
    /// </summary>
    private void Awake()
    {
        if (m_dragonEgg != null)
        {
            m_dragonEgg.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs as a coroutine so it can wait until M3_EventSystem reports Initialized before it
    /// queries the selected dragon and subscribes to static events.
    /// </summary>
    private IEnumerator Start()
    {
        yield return UniTask.WaitUntil(() => M3_EventSystem.Initialized).ToCoroutine();
        if (DragonSelector.Instance.SelectedDragon(MetaMatch3Level.CurrentLevel) != null)
        {
            // The static event subscriptions made here are removed in OnDestroy.
            M3_EventSystem.OnUserPerformedMove += UserPerformedMove;
            M3_EventSystem.OnMovesBought += MovesBought;
            M3_EventSystem.OnGameFinished += GameFinished;
            // The converter's progress drives the bar and the Happy animation, and each conversion
            // plays Throw and refreshes the next-bonus icon.
            convertOrbToSpecialBonus = GetComponent<M3_ConvertOrbToSpecialBonus>();
            convertOrbToSpecialBonus.OnProgressChange.AddListener(UpdateProgressBar);
            convertOrbToSpecialBonus.OnConvertOrbToSpecial.AddListener(OnSpecialOrbCreate);
            if (m_chargeProgressBar != null)
            {
                m_chargeProgressBar.SetProgress(0f);
            }
            Helpers.SetActive(m_dragonReadyFX, false);
            // ShowDragon loads asynchronously, while the icon is set right away from the
            // converter's current next type.
            StartCoroutine(ShowDragon());
            PrepareIconForNextBonus();
        }
        else if (m_dragonEgg != null)
        {
            Helpers.SetActive(m_dragonReadyFX, false);
            Helpers.SetActive(m_progressBarGroup, false);
            if (m_button != null)
            {
                // A tap on the egg only fires the egg Animator's "Tap" trigger.
                m_button.onClick.AddListener(() => { m_dragonEgg.SetTrigger("Tap"); });
            }
            m_dragonEgg.gameObject.SetActive(true);
        }
        else
        {
            // With neither a dragon nor an egg, the whole object is deactivated; the level check
            // below still runs.
            gameObject.SetActive(false);
        }

        // Runs after every branch, so a level that disallows dragon special orbs hides the charge
        // bar even when a dragon is shown.
        var level = MetaMatch3Level.CurrentLevel;
        if (level != null)
        {
            if (!level.AllowDragonSpecialOrbs)
            {
                Helpers.SetActive(m_progressBarGroup, false);
            }
        }
    }

    /// <summary>
    /// Unsubscribes only while the event system is still initialized; the prefab instance is
    /// released whether or not loading finished.
    /// </summary>
    private void OnDestroy()
    {
        if (M3_EventSystem.Initialized)
        {
            M3_EventSystem.OnUserPerformedMove -= UserPerformedMove;
            M3_EventSystem.OnMovesBought -= MovesBought;
            M3_EventSystem.OnGameFinished -= GameFinished;
        }
        m_dragonInstance?.Release();
    }

    /// <summary>
    /// Loads the selected dragon's Match3Prefab under m_dragonParent, applies its selected skin and
    /// hooks the animation callbacks. A missing parent, dragon, prefab, skin view or animation
    /// logic ends the coroutine without an error.
    /// </summary>
    protected IEnumerator ShowDragon()
    {
        var dragon = (MetaNPCDragon)DragonSelector.Instance.SelectedDragon(MetaMatch3Level.CurrentLevel);
        
        if (m_dragonParent == null || dragon == null || dragon.Match3Prefab == null)
        {
            yield break;
        }

        // The field is assigned before the yield, so OnDestroy can release the instance even while
        // the coroutine is suspended here.
        yield return m_dragonInstance = new LazyUtils.AutoLazyPrefabInstance(dragon.Match3Prefab, m_dragonParent);

        var dragonSkinView = m_dragonInstance.Instance.GetComponent<MetaNPCSkinPreviewView>();
        if (dragonSkinView == null)
        {
            yield break;
        }

        dragonSkinView.SetSkin(dragon.SelectedSkin);

        m_dragonAnimLogic = dragonSkinView.GetComponent<NPCAnimationLogic>();
        if (m_dragonAnimLogic == null)
        {
            yield break;
        }

        // Callbacks are hooked before the clip check, and a missing clip is only logged, so the
        // dragon stays in use either way.
        m_dragonAnimLogic.AnimationStart += OnAnimationStarted;
        m_dragonAnimLogic.AnimationEvent += OnAnimationEvent;
        m_dragonAnimLogic.AnimationEnd += OnAnimationEnded;

        if (!m_dragonAnimLogic.AnimationExists("m3_intro") || !m_dragonAnimLogic.AnimationExists("m3_idle") ||
            !m_dragonAnimLogic.AnimationExists("m3_happy") || !m_dragonAnimLogic.AnimationExists("m3_intro_fruit") ||
            !m_dragonAnimLogic.AnimationExists("m3_idle_fruit") || !m_dragonAnimLogic.AnimationExists("m3_happy_fruit") ||
            !m_dragonAnimLogic.AnimationExists("m3_throw"))
        {
            Debug.LogError(
                $"Set all M3 animations in dragon {dragon.DefaultName}. " +
                $"Intro: m3_intro Idle: m3_idle Happy: m3_happy IntroFruit: m3_intro_fruit IdleFruit: m3_idle_fruit HappyFruit: m3_happy_fruit Throw: m3_throw");
        }
    }

    /// <summary>
    /// Buying moves leaves the low-moves state so that progress can trigger Happy again, and it
    /// plays Happy at once regardless of the cooldown.
    /// </summary>
    private void MovesBought()
    {
        m_fear = false;
        PlayDragonAnim(DragonAnimationType.Happy);
    }

    private void UpdateProgressBar(float progress)
    {
        if (m_chargeProgressBar != null)
        {
            // A value of zero also goes through the one-argument SetProgress before the call that
            // every value receives.
            if (progress == 0)
            {
                m_chargeProgressBar.SetProgress(progress);
            }
            m_chargeProgressBar.SetProgress(progress, true, 1f);
        }

        // Full charge shows the ready effect, and only the throw's "special" animation event turns
        // it off again.
        if (progress >= 1)
        {
            Helpers.SetActive(m_dragonReadyFX, true);
        }

        // For example, with m_lastAnimTime at 10.0 and a break of 1, an update at fixedTime 10.8
        // plays nothing, while one at 11.2 plays Happy and resets the timer.
        if (!m_fear && Time.fixedTime - m_lastAnimTime > m_animBreakTime)
        {
            PlayDragonAnim(DragonAnimationType.Happy);
        }
    }

    /// <summary>
    /// Plays the throw, then points the icon at the converter's next special type.
    /// </summary>
    private void OnSpecialOrbCreate()
    {
        PlayDragonAnim(DragonAnimationType.Throw);
        PrepareIconForNextBonus();

    }

    private void TurnOffSpecialOrbFx()
    {
        Helpers.SetActive(m_dragonReadyFX, false);
    }

    /// <summary>
    /// Enters the low-moves state when movesLeft is 3 or less: 4 leaves it unchanged and 3 sets it.
    /// Only MovesBought clears it.
    /// </summary>
    private void UserPerformedMove(int movesLeft)
    {
        if (m_fear || movesLeft > 3)
        {
            return;
        }

        m_fear = true;
    }

    private void GameFinished(bool win, bool finalCascade)
    {
        if (win && m_dragonAnimLogic != null)
        {
            // Plays m3_happy directly, bypassing PlayDragonAnim, so it ignores the throw queue and
            // the timer. Nothing plays until ShowDragon has assigned m_dragonAnimLogic.
            m_dragonAnimLogic.PlayAnimation("m3_happy", true);
        }
    }

    /// <summary>
    /// Public entry point for dragon animations; calls are ignored until ShowDragon has found the
    /// animation logic.
    /// </summary>
    public void PlayDragonAnim(DragonAnimationType animType)
    {
        if (m_dragonAnimLogic == null)
        {
            return;
        }
        string animationName = null;
        switch (animType)
        {
            case DragonAnimationType.Intro:
                animationName = "m3_intro";
                break;
            case DragonAnimationType.Idle:
                animationName = "m3_idle";
                break;
            case DragonAnimationType.Happy:
                animationName = "m3_happy";
                break;
            case DragonAnimationType.IntroFruit:
                animationName = "m3_intro_fruit";
                break;
            case DragonAnimationType.IdleFruit:
                animationName = "m3_idle_fruit";
                break;
            case DragonAnimationType.HappyFruit:
                animationName = "m3_happy_fruit";
                break;
            case DragonAnimationType.Throw:
                animationName = "m3_throw";
                break;
            // Values outside the declared enum members fall back to the throw clip.
            default:
                animationName = "m3_throw";
                break;
        }

        bool loop = animType == DragonAnimationType.Idle || animType == DragonAnimationType.IdleFruit;

        // While a throw is the current clip, the new clip is queued behind it instead of replacing
        // it.
        if (m_createSpecialOrbAnimIsPlaying)
        {
            m_dragonAnimLogic.QueueAnimation(animationName, loop);
        }
        else
        {
            m_dragonAnimLogic.PlayAnimation(animationName, loop);

        }
        // Each one-shot clip is followed by a queued looping m3_idle; for example, Happy plays
        // once and then idle loops.
        if (!loop)
        {
            m_dragonAnimLogic.QueueAnimation("m3_idle", true);
        }

        // Only Happy and Throw reset the cooldown that UpdateProgressBar checks.
        if (animType == DragonAnimationType.Happy || animType == DragonAnimationType.Throw)
        {
            m_lastAnimTime = Time.fixedTime;
        }
    }

    /// <summary>
    /// Any clip other than m3_throw clears the throw flag when it starts; clip names that
    /// GetDragonAnimType does not know are not published.
    /// </summary>
    private void OnAnimationStarted(string animName)
    {
        if (animName.Equals("m3_throw", StringComparison.OrdinalIgnoreCase)) { m_createSpecialOrbAnimIsPlaying = true; }
        else { m_createSpecialOrbAnimIsPlaying = false; }
        DragonAnimationType? animType = GetDragonAnimType(animName);
        if (animType != null)
        {
            OnAnimationStart.OnNext((DragonAnimationType)animType);
        }

    }

    private void OnAnimationEnded(string animName)
    {
        DragonAnimationType? animType = GetDragonAnimType(animName);
        if (animType != null)
        {
            OnAnimationEnd.OnNext((DragonAnimationType)animType);
        }
    }

    /// <summary>
    /// The "special" event is matched case-insensitively, and it ends the ready effect that full
    /// charge turned on.
    /// </summary>
    private void OnAnimationEvent(string animationName, string eventName)
    {
        if (eventName.Equals("special", StringComparison.OrdinalIgnoreCase))
        {
            TurnOffSpecialOrbFx();
        }
    }

    /// <summary>
    /// Called from Start and after each conversion; special types other than bomb and the two line
    /// kinds leave the icon without a sprite.
    /// </summary>
    private void PrepareIconForNextBonus()
    {
        switch (convertOrbToSpecialBonus.nextSpecialType)
        {
            case M3_SpecialOrbType.Bomb:
                m_nextBonusIcon.sprite = bombIcon;
                
                break;
            case M3_SpecialOrbType.Line_Horizontal:
                m_nextBonusIcon.sprite = horizontalIcon;
                break;
            case M3_SpecialOrbType.Line_Vertical:
                m_nextBonusIcon.sprite = verticalIcon;
                break;
            default:
                m_nextBonusIcon.sprite = null;
                break;
        }
    }

    /// <summary>
    /// Maps clip names back to animation types by exact, case-sensitive match; unknown names give
    /// null, so they are never published.
    /// </summary>
    private DragonAnimationType? GetDragonAnimType(string animName)
    {
        switch (animName)
        {
            case "m3_intro":
            case "m3_idle":
                return DragonAnimationType.Intro;
            case "m3_happy":
                return DragonAnimationType.Happy;
            case "m3_intro_fruit":
                return DragonAnimationType.IntroFruit;
            case "m3_idle_fruit":
                return DragonAnimationType.IdleFruit;
            case "m3_happy_fruit":
                return DragonAnimationType.HappyFruit;
            case "m3_throw":
                return DragonAnimationType.Throw;
            default:
                return null;
        }
    }

    public void DragonIntro()
    {
        PlayDragonAnim(DragonAnimationType.Intro);
    }
}
