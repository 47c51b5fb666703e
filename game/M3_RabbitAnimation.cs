/*
 * Drives the tweened animations of a rabbit piece: a shake when created, a squash-and-stretch
 * bounce when hit, hiding and reappearing on another field when it runs away, and a flight to the
 * HUD when collected. Each public Play method first calls CancelCurrentAnimation, which completes
 * and kills every tween tagged with this component and bumps a version counter. It then starts a
 * UniRx micro coroutine that builds DOTween sequences and polls them each frame. Most coroutines
 * capture the version when they start, so a superseded one stops at its version checks and does
 * not clear IsAnimating for the newer animation. SetRabbitStage picks which of three stage objects
 * is visible from a field stage number, and Rabbit must be set before the creation, runaway or
 * collect animations run because their coroutines read Rabbit.View.
 */
using AM.AudioSystem;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UniRx;
using Utils;

public class M3_RabbitAnimation : MonoBehaviour {
    /// <summary>
    /// Durations are in seconds, and each is split into halves and quarters across the steps of a
    /// sequence; for example, m_hitDuration 0.5 gives a 0.25 s stretch followed by two 0.125 s
    /// steps.
    /// </summary>
    [Header("Anim Params")]

    [SerializeField]
    private float m_hideDuration = 0.5f;

    [SerializeField]
    private float m_showDuration = 0.5f;

    [SerializeField]
    private float m_hitDuration = 0.5f;

    [SerializeField]
    private float m_earsDuration = 0.5f;

    [SerializeField]
    private float m_noseDuration = 0.35f;

    /// <summary>
    /// Pause before the runaway hide begins on stages 0 and 1; stage -1 hides without it.
    /// </summary>
    [SerializeField]
    private float m_startDelay = 0.25f;

    [Header("Rabbit Sounds")]

    [SerializeField]
    private AudioSample m_rabbitHitSound = null;

    [SerializeField]
    private AudioSample m_rabbitHideSound = null;

    [SerializeField]
    private AudioSample m_rabbitShowSound = null;

    [SerializeField]
    private AudioSample m_rabbitCaughtSound = null;

    [Header("Rabbit Stages")]

    [SerializeField]
    private GameObject m_rabbitStage_1 = null;

    [SerializeField]
    private GameObject m_rabbitStage_2 = null;

    [SerializeField]
    private GameObject m_rabbitStage_3 = null;

    [Header("Rabbit 1 Anim")]

    [SerializeField]
    private Transform m_earLeft_1 = null;

    [SerializeField]
    private Transform m_earRight_1 = null;

    [SerializeField]
    private Transform m_nose_1 = null;

    [SerializeField]
    private GameObject m_eyesClosed_1 = null;

    [Header("Rabbit 2 Anim")]

    [SerializeField]
    private Transform m_earLeft_2 = null;

    [SerializeField]
    private Transform m_earRight_2 = null;

    [Header("Fly to HUD Anim")]

    [SerializeField]
    private GameObject m_rabbitFly = null;

    /// <summary>
    /// The hit, runaway and collect Play methods set this to true, and their coroutine clears it
    /// when it finishes, unless a newer animation has replaced it in between. PlayCreationAnimation
    /// does not set it, but its coroutine may still clear it.
    /// </summary>
    public bool IsAnimating { get; private set; }

    /// <summary>
    /// Incremented on every cancel; a coroutine compares its captured copy against this to know
    /// whether it is still the current animation.
    /// </summary>
    private int m_animationVersion;

    public M3_RabbitUnderlay Rabbit { get; set; }

    public void PlayCreationAnimation(M3_Field spawnField, int spawnFieldStage) {
        CancelCurrentAnimation();
        MainThreadDispatcher.StartUpdateMicroCoroutine(CreationAnimationMicroCoroutine(spawnField, spawnFieldStage));
        MainThreadDispatcher.StartUpdateMicroCoroutine(EyesWink());
    }

    public void PlayHitAnimation(M3_Field currentField, int currentFieldStage) {
        CancelCurrentAnimation();
        IsAnimating = true;

        MainThreadDispatcher.StartUpdateMicroCoroutine(HitAnimationMicroCoroutine(currentField, currentFieldStage));
    }

    public void PlayRunawayAnimation(M3_Field currentField, int currentFieldStage, M3_Field destinationField, int destinationFieldStage) {
        CancelCurrentAnimation();
        IsAnimating = true;

        MainThreadDispatcher.StartUpdateMicroCoroutine(RunawayAnimationMicroCoroutine(currentField, currentFieldStage, destinationField, destinationFieldStage));
    }

    public void PlayCollectAnimation(M3_Field currentField, Vector3 hudPositionToFlyTo) {
        CancelCurrentAnimation();
        IsAnimating = true;

        MainThreadDispatcher.StartUpdateMicroCoroutine(CollectAnimationMicroCoroutine(currentField, hudPositionToFlyTo));
    }

    /// <summary>
    /// Passing true to DOTween.Kill completes the tweens with this id before killing them, so their
    /// targets jump to their end values and any coroutine polling IsPlaying leaves its wait loop on
    /// its next step. The version bump then tells that coroutine it was superseded. The resets
    /// below restore the rest pose the sequences start from and settle to: stage 1 at local y 22,
    /// stage 2 at the origin, all at unit scale with unrotated ears and nose.
    /// </summary>
    private void CancelCurrentAnimation() {
        DOTween.Kill(this, true);
        m_animationVersion++;

        m_rabbitStage_1.transform.localPosition = new Vector3(0.0f, 22.0f, 0.0f);
        m_rabbitStage_1.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        m_rabbitStage_2.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        m_rabbitStage_2.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        m_earLeft_1.localRotation = Quaternion.identity;
        m_earRight_1.localRotation = Quaternion.identity;

        m_earLeft_2.localRotation = Quaternion.identity;
        m_earRight_2.localRotation = Quaternion.identity;

        m_nose_1.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Shows the stage object for the spawn field and shakes the whole view's rotation for 0.35 s.
    /// The shake is tagged with this, so a later cancel ends it.
    /// </summary>
    private IEnumerator CreationAnimationMicroCoroutine(M3_Field currentField, int currentFieldStage) {
        int version = m_animationVersion;
        SetRabbitStage(currentFieldStage);

        Transform rabbit = Rabbit.View.transform;
        Tweener shakeTween = rabbit.DOShakeRotation(0.35f, 90.0f, 10, 90.0f).SetId(this);
        while (shakeTween.IsPlaying()) {
            yield return null;
        }

        // Only the animation that is still current may clear the flag. For example, a hit started
        // during the shake bumps the version, so this older coroutine leaves IsAnimating true.
        if (version == m_animationVersion) {
            IsAnimating = false;
        }
    }

    /// <summary>
    /// Builds one paused sequence whose steps run back to back, plays it and waits. With the
    /// defaults, stage 0 takes 0.5 s for the body bounce, 0.5 s for the ears and 0.35 s for the
    /// nose, 1.35 s in all.
    /// </summary>
    private IEnumerator HitAnimationMicroCoroutine(M3_Field currentField, int currentFieldStage) {
        int version = m_animationVersion;
        Sequence hitAnim = DOTween.Sequence().SetEase(Ease.Linear).SetId(this).Pause();

        M3_LowPriorityAudio.TryPlayOnce(m_rabbitHitSound);

        SetRabbitStage(currentFieldStage);
        // Only stages 0 and 1 have a hit animation. For any other stage the sequence stays empty
        // and paused, so IsPlaying is false and the coroutine finishes at once.
        switch (currentFieldStage) {
            case 0: {
                    Transform stage1Transform = m_rabbitStage_1.transform;

                    // Starting squashed at y 16 and 0.75 height gives the stretch something to
                    // grow from. The last step returns to y 22 and unit scale, the same rest pose
                    // CancelCurrentAnimation sets.
                    stage1Transform.localPosition = new Vector3(0.0f, 16.0f, 0.0f);
                    stage1Transform.localScale = new Vector3(1.0f, 0.75f, 1.0f);

                    hitAnim.Append(stage1Transform.DOLocalMove(new Vector3(0.0f, 32.0f, 0.0f), m_hitDuration / 2.0f)).Join(stage1Transform.DOScaleX(0.8f, m_hitDuration / 2.0f)).Join(stage1Transform.DOScaleY(1.2f, m_hitDuration / 2.0f));
                    // The move target equals the previous one, so this step holds position while
                    // the scale overshoots to 1.1 wide by 0.9 high.
                    hitAnim.Append(stage1Transform.DOLocalMove(new Vector3(0.0f, 32.0f, 0.0f), m_hitDuration / 4.0f)).Join(stage1Transform.DOScaleX(1.1f, m_hitDuration / 4.0f)).Join(stage1Transform.DOScaleY(0.9f, m_hitDuration / 4.0f));
                    hitAnim.Append(stage1Transform.DOLocalMove(new Vector3(0.0f, 22.0f, 0.0f), m_hitDuration / 4.0f)).Join(stage1Transform.DOScaleX(1.0f, m_hitDuration / 4.0f)).Join(stage1Transform.DOScaleY(1.0f, m_hitDuration / 4.0f));

                    // The ears flick out and back twice in four quarter steps, left and right
                    // mirrored, ending unrotated.
                    hitAnim.Append(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -10.0f), m_earsDuration / 4.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 10.0f), m_earsDuration / 4.0f));
                    hitAnim.Append(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -2.0f), m_earsDuration / 4.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 2.0f), m_earsDuration / 4.0f));
                    hitAnim.Append(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -10.0f), m_earsDuration / 4.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 10.0f), m_earsDuration / 4.0f));
                    hitAnim.Append(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f));

                    // The nose swings to -15 and then +15 degrees. The middle swing takes twice as
                    // long because it covers twice the angle.
                    hitAnim.Append(m_nose_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -15.0f), m_noseDuration / 4.0f));
                    hitAnim.Append(m_nose_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 15.0f), m_noseDuration / 2.0f));
                    hitAnim.Append(m_nose_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_noseDuration / 4.0f));

                    hitAnim.Play();
                    break;
                }

            case 1: {
                    Transform stage2Transform = m_rabbitStage_2.transform;

                    // Stage 2 is squashed to half height at its origin rest position, bounces up
                    // to local y 20 and then settles back to the origin.
                    stage2Transform.localScale = new Vector3(1.0f, 0.5f, 1.0f);

                    hitAnim.Append(stage2Transform.DOLocalMove(new Vector3(0.0f, 20.0f, 0.0f), m_hitDuration / 2.0f)).Join(stage2Transform.DOScaleX(0.8f, m_hitDuration / 2.0f)).Join(stage2Transform.DOScaleY(1.2f, m_hitDuration / 2.0f));
                    hitAnim.Append(stage2Transform.DOLocalMove(new Vector3(0.0f, 20.0f, 0.0f), m_hitDuration / 4.0f)).Join(stage2Transform.DOScaleX(1.1f, m_hitDuration / 4.0f)).Join(stage2Transform.DOScaleY(0.9f, m_hitDuration / 4.0f));
                    hitAnim.Append(stage2Transform.DOLocalMove(new Vector3(0.0f, 0.0f, 0.0f), m_hitDuration / 4.0f)).Join(stage2Transform.DOScaleX(1.0f, m_hitDuration / 4.0f)).Join(stage2Transform.DOScaleY(1.0f, m_hitDuration / 4.0f));

                    hitAnim.Append(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, -5.0f), m_earsDuration / 4.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 5.0f), m_earsDuration / 4.0f));
                    hitAnim.Append(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f));
                    hitAnim.Append(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, -5.0f), m_earsDuration / 4.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 5.0f), m_earsDuration / 4.0f));
                    hitAnim.Append(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f));

                    hitAnim.Play();
                    break;
                }
        }

        // IsPlaying also turns false when a cancel completes and kills the sequence, so this loop
        // ends once a newer animation starts.
        while (hitAnim.IsPlaying()) {
            yield return null;
        }

        if (version == m_animationVersion) {
            IsAnimating = false;
        }
    }

    /// <summary>
    /// Runs in two phases: hide on the current field, then move the whole view and show on the
    /// destination field. The version is checked after the start delay and again after the hide, so
    /// a cancel during either stops the coroutine before it touches the view again.
    /// </summary>
    private IEnumerator RunawayAnimationMicroCoroutine(M3_Field currentField, int currentFieldStage, M3_Field destinationField, int destinationFieldStage) {
        int version = m_animationVersion;
        Sequence hideAnim = DOTween.Sequence().SetEase(Ease.Linear).SetId(this).Pause();
        Sequence showAnim = DOTween.Sequence().SetEase(Ease.Linear).SetId(this).Pause();

        // Only x and y come from the destination field; the view keeps its own z, so its depth
        // does not change with the move.
        Vector3 destinationPosition = new Vector3(destinationField.WorldPosition.x, destinationField.WorldPosition.y, Rabbit.View.transform.position.z);

        SetRabbitStage(currentFieldStage);
        switch (currentFieldStage) {
            // Stage -1 hides at once, without the start delay, over two quarter steps, so the hide
            // takes half of m_hideDuration.
            case -1: {
                    Transform stageTransform = m_rabbitStage_1.transform;

                    hideAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 32.0f, 0.0f), m_hideDuration / 4.0f)).Join(stageTransform.DOScaleY(1.0f, m_hideDuration / 4.0f));
                    hideAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 6.0f, 0.0f), m_hideDuration / 4.0f)).Join(stageTransform.DOScaleY(0.1f, m_hideDuration / 4.0f));
                    hideAnim.Play();

                    break;
                }

            case 0: {
                    Transform stageTransform = m_rabbitStage_1.transform;

                    // The timer callback only lowers the flag. The micro coroutine polls the flag
                    // each frame because it can only yield null.
                    bool waitStartDelay = true;
                    Observable.Timer(TimeSpan.FromSeconds(m_startDelay)).Subscribe(_ => waitStartDelay = false);
                    while (waitStartDelay) {
                        yield return null;
                    }

                    // A cancel during the delay bumps the version, so the coroutine exits here
                    // before building tweens that would override the newer animation's pose.
                    if (version != m_animationVersion) {
                        yield break;
                    }

                    // Stretches up to y 32 while the ears splay, then sinks to y 6 at a tenth of
                    // its height with the ears tipped inward. This is the pose the stage 0 show
                    // starts from.
                    hideAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 32.0f, 0.0f), m_hideDuration / 2.0f)).Join(stageTransform.DOScaleY(1.0f, m_hideDuration / 2.0f) )
                            .Join(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -10.0f), m_hideDuration / 2.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 10.0f), m_hideDuration / 2.0f));
                    hideAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 6.0f, 0.0f), m_hideDuration / 2.0f)).Join(stageTransform.DOScaleY(0.1f, m_hideDuration / 2.0f))
                            .Join(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 5.0f), m_hideDuration / 2.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -5.0f), m_hideDuration / 2.0f));
                    hideAnim.Play();
                    break;
                }

            case 1: {
                    Transform stageTransform = m_rabbitStage_2.transform;

                    bool waitStartDelay = true;
                    Observable.Timer(TimeSpan.FromSeconds(m_startDelay)).Subscribe(_ => waitStartDelay = false);
                    while (waitStartDelay) {
                        yield return null;
                    }

                    if (version != m_animationVersion) {
                        yield break;
                    }

                    // Ends at the origin at half height, which is the pose the stage 1 show starts
                    // from.
                    hideAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 20.0f, 0.0f), m_hideDuration / 2.0f)).Join(stageTransform.DOScaleY(1.0f, m_hideDuration / 2.0f))
                            .Join(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, -5.0f), m_hideDuration / 2.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 5.0f), m_hideDuration / 2.0f));
                    hideAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 0.0f, 0.0f), m_hideDuration / 2.0f)).Join(stageTransform.DOScaleY(0.5f, m_hideDuration / 2.0f))
                            .Join(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 10.0f), m_hideDuration / 2.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, -10.0f), m_hideDuration / 2.0f));
                    hideAnim.Play();
                    break;
                }
        }

        // The sound plays after the switch, so on stages 0 and 1 it also waits for the start
        // delay.
        M3_LowPriorityAudio.TryPlayOnce(m_rabbitHideSound);

        while (hideAnim.IsPlaying()) {
            yield return null;
        }

        // Checked again because a cancel can cut the hide short; without this check the view would
        // still be moved to the destination under the newer animation.
        if (version != m_animationVersion) {
            yield break;
        }
        
        // The stage objects and the position switch only after the hide has finished. For stages
        // other than -1, 0 and 1 there was no hide, so this happens at once.
        SetRabbitStage(destinationFieldStage);
        Rabbit.View.transform.position = destinationPosition;

        // Destination stages other than 0 and 1 leave showAnim empty, so the rabbit appears at the
        // new field with no tween.
        switch (destinationFieldStage) {
            case 0: {
                    Transform stageTransform = m_rabbitStage_1.transform;

                    // Starts from the same y 6, 0.1 height pose the stage 0 hide ends on, then
                    // plays the hit-style bounce, ears and nose to reach the y 22 rest pose.
                    stageTransform.localPosition = new Vector3(0.0f, 6.0f, 0.0f);
                    stageTransform.localScale = new Vector3(1.0f, 0.1f, 1.0f);

                    showAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 32.0f, 0.0f), m_showDuration / 2.0f)).Join(stageTransform.DOScaleY(1.2f, m_showDuration / 2.0f)).Join(stageTransform.DOScaleX(0.8f, m_showDuration / 2.0f));
                    showAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 32.0f, 0.0f), m_showDuration / 4.0f)).Join(stageTransform.DOScaleY(0.9f, m_showDuration / 4.0f)).Join(stageTransform.DOScaleX(1.1f, m_showDuration / 4.0f));
                    showAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 22.0f, 0.0f), m_showDuration / 4.0f)).Join(stageTransform.DOScaleY(1.0f, m_showDuration / 4.0f)).Join(stageTransform.DOScaleX(1.0f, m_showDuration / 4.0f));

                    showAnim.Append(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -10.0f), m_earsDuration / 4.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 10.0f), m_earsDuration / 4.0f));
                    showAnim.Append(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -2.0f), m_earsDuration / 4.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 2.0f), m_earsDuration / 4.0f));
                    showAnim.Append(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -10.0f), m_earsDuration / 4.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 10.0f), m_earsDuration / 4.0f));
                    showAnim.Append(m_earLeft_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f)).Join(m_earRight_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f));

                    showAnim.Append(m_nose_1.DOLocalRotate(new Vector3(0.0f, 0.0f, -15.0f), m_noseDuration / 4.0f));
                    showAnim.Append(m_nose_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 15.0f), m_noseDuration / 2.0f));
                    showAnim.Append(m_nose_1.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_noseDuration / 4.0f));

                    showAnim.Play();
                    break;
                }

            case 1: {
                    Transform stageTransform = m_rabbitStage_2.transform;

                    // Only the scale is preset. The local position is already the origin, where
                    // both the stage 1 hide and CancelCurrentAnimation leave it.
                    stageTransform.localScale = new Vector3(1.0f, 0.5f, 1.0f);

                    showAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 20.0f, 0.0f), m_showDuration / 2.0f)).Join(stageTransform.DOScaleY(1.2f, m_showDuration / 2.0f)).Join(stageTransform.DOScaleX(0.8f, m_showDuration / 2.0f));
                    showAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 20.0f, 0.0f), m_showDuration / 4.0f)).Join(stageTransform.DOScaleY(0.9f, m_showDuration / 4.0f)).Join(stageTransform.DOScaleX(1.1f, m_showDuration / 4.0f));
                    showAnim.Append(stageTransform.DOLocalMove(new Vector3(0.0f, 0.0f, 0.0f), m_showDuration / 4.0f)).Join(stageTransform.DOScaleY(1.0f, m_showDuration / 4.0f)).Join(stageTransform.DOScaleX(1.0f, m_showDuration / 4.0f));

                    showAnim.Append(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, -5.0f), m_earsDuration / 4.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 5.0f), m_earsDuration / 4.0f));
                    showAnim.Append(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f));
                    showAnim.Append(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, -5.0f), m_earsDuration / 4.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 5.0f), m_earsDuration / 4.0f));
                    showAnim.Append(m_earLeft_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f)).Join(m_earRight_2.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), m_earsDuration / 4.0f));

                    showAnim.Play();
                    break;
                }
        }

        M3_LowPriorityAudio.TryPlayOnce(m_rabbitShowSound);

        while (showAnim.IsPlaying()) {
            yield return null;
        }

        // The same current-version rule as the other coroutines: the flag stays set if a newer
        // animation took over during the show.
        if (version == m_animationVersion) {
            IsAnimating = false;
        }
    }

    /// <summary>
    /// Captures no version, so it clears IsAnimating as soon as the flight callback fires, whatever
    /// was called in between. The coroutine waits until the callback passed to FlyToHUD sets
    /// hudReached; if that callback never runs, the loop keeps polling.
    /// </summary>
    private IEnumerator CollectAnimationMicroCoroutine(M3_Field currentField, Vector3 flyToPosition) {
        M3_OrbView orbView = Rabbit.View;

        bool hudReached = false;
        // -2 matches no case in SetRabbitStage, so all three stage objects are hidden and only the
        // fly object shows during the flight.
        SetRabbitStage(-2);

        Helpers.SetActive(m_rabbitFly, true);

        M3_LowPriorityAudio.TryPlayOnce(m_rabbitCaughtSound);
        orbView.FlyToHUD(flyToPosition, () => hudReached = true);

        while (!hudReached) {
            yield return null;
        }

        IsAnimating = false;
    }

    /// <summary>
    /// Hides all three stage objects first, so at most one is visible afterwards: -1 and 0 map to
    /// stage 1, 1 to stage 2 and 2 to stage 3, while any other value leaves all of them hidden.
    /// </summary>
    private void SetRabbitStage(int currentStage) {
        Helpers.SetActive(m_rabbitStage_1, false);
        Helpers.SetActive(m_rabbitStage_2, false);
        Helpers.SetActive(m_rabbitStage_3, false);

        switch (currentStage) {
            case -1:
                Helpers.SetActive(m_rabbitStage_1, true);
                break;

            case 0:
                Helpers.SetActive(m_rabbitStage_1, true);
                break;

            case 1:
                Helpers.SetActive(m_rabbitStage_2, true);
                break;

            case 2:
                Helpers.SetActive(m_rabbitStage_3, true);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Loops forever: keeps the eyes open for a random 2 to 6 seconds, then shows the closed-eyes
    /// object for a tenth of a second before hiding it again.
    /// </summary>
    private IEnumerator EyesWink() {
        bool waitOpenedEyes = true;
        bool waitClosedEyes = true;

        while (true) {
            // Each flag is raised again before its timer starts, because the previous callback has
            // already lowered it; without this the wait loop would fall through at once.
            waitOpenedEyes = true;
            Observable.Timer(TimeSpan.FromSeconds(UnityEngine.Random.Range(2.0f, 6.0f))).Subscribe(_ => waitOpenedEyes = false);
            while (waitOpenedEyes) {
                yield return null;
            }

            Helpers.SetActive(m_eyesClosed_1, true);

            waitClosedEyes = true;
            Observable.Timer(TimeSpan.FromSeconds(0.10000000149011612f)).Subscribe(_ => waitClosedEyes = false);
            while (waitClosedEyes) {
                yield return null;
            }

            Helpers.SetActive(m_eyesClosed_1, false);
        }
    }
}
