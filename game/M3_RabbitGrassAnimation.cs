/*
 * Shakes the grass blades of a rabbit-grass orb with DOTween punch rotations when the orb is hit
 * or a rabbit arrives or leaves. Each public Perform call first cancels any running shake, then
 * starts a micro-coroutine on UniRx's MainThreadDispatcher. The coroutine builds one paused
 * sequence with a start delay and punches every blade at the same time, with outer blades at 30
 * degrees and inner ones at 15, mirrored left and right. It then polls until the sequence stops.
 * IsAnimating is raised by the Perform methods and lowered by the coroutine only if no newer shake
 * started meanwhile.
 */
using DG.Tweening;
using UnityEngine;

public class M3_RabbitGrassAnimation : MonoBehaviour {

    [Header("Anim Params")]
    [SerializeField] private float m_shakeDuration = 0.5f;
    /// <summary>
    /// Start delay of the shake when a rabbit leaves this grass.
    /// </summary>
    [SerializeField] private float m_escapeHideDelay = 0.25f;
    /// <summary>
    /// Start delay when a rabbit arrives from a field whose orb is grass.
    /// </summary>
    [SerializeField] private float m_escapeShowDelay = 0.75f;
    /// <summary>
    /// Start delay when the arriving rabbit came from a field with no grass stage, i.e.
    /// sourceFieldStage is negative.
    /// </summary>
    [SerializeField] private float m_escapeRapidShowDelay = 0.25f;

    [Header("Grass Anim")]
    [SerializeField] private Transform[] m_farLeftGrass;
    [SerializeField] private Transform[] m_nearLeftGrass;
    [SerializeField] private Transform[] m_nearRightGrass;
    [SerializeField] private Transform[] m_farRightGrass;
    /// <summary>
    /// Start delay of the shake played on a hit.
    /// </summary>
    [SerializeField] private float m_hitDelay;

    public bool IsAnimating { get; private set; }
    /// <summary>
    /// Bumped on every cancel; each coroutine keeps the value it started with, so a replaced
    /// coroutine cannot clear IsAnimating for its replacement.
    /// </summary>
    private int m_animationVersion;
    public M3_StageRabbitGrassView View { get; set; }

    public void PerformCreateAnimation() {
    }

    /// <summary>
    /// Grass with no rabbit under it does not shake on a hit.
    /// </summary>
    public void PerformHitAnimation(int stageBeforeHit, M3_RabbitUnderlay rabbit) {
        if (rabbit != null) {
            CancelCurrentAnimation();

            IsAnimating = true;
            UniRx.MainThreadDispatcher.StartUpdateMicroCoroutine(ShakeAnimationMicroCoroutine(m_hitDelay));
        }
    }

    public void PerformIncomingRabbitAnimation(M3_RabbitUnderlay rabbit, M3_Field sourceField, int sourceFieldStage, M3_Field currentField, int currentFieldStage) {
        CancelCurrentAnimation();

        // spawn animation -> animate grass
        IsAnimating = true;

        float delayAmount = m_escapeShowDelay;
        // With the defaults, a rabbit coming from a grass field shakes after 0.75 s, and one
        // coming from a non-grass field (stage -1) after 0.25 s.
        if(sourceFieldStage < 0) delayAmount = m_escapeRapidShowDelay;
        UniRx.MainThreadDispatcher.StartUpdateMicroCoroutine(ShakeAnimationMicroCoroutine(delayAmount));
    }

    public void PerformEscapingRabbitAnimation(M3_RabbitUnderlay rabbit, M3_Field sourceField, int sourceFieldStage, M3_Field currentField, int currentFieldStage) {
        CancelCurrentAnimation();

        // animate grass -> despawn animation
        IsAnimating = true;
        UniRx.MainThreadDispatcher.StartUpdateMicroCoroutine(ShakeAnimationMicroCoroutine(m_escapeHideDelay));
    }

    public void PerformDestroyAnimation() {
    }

    private void CancelCurrentAnimation() {
        // Kills every tween whose id is this component; passing true completes them first, so the
        // killed sequence stops playing and its coroutine exits its loop.
        DG.Tweening.DOTween.Kill(this, true);
        m_animationVersion++;

        // Resets the blades to rest, because a punch rotation swings around the current rotation
        // and returns to it; a blade left mid-swing would otherwise keep that tilt.
        foreach (var tr in m_farLeftGrass)
            tr.localRotation = Quaternion.identity;
        foreach (var tr in m_nearLeftGrass)
            tr.localRotation = Quaternion.identity;
        foreach (var tr in m_nearRightGrass)
            tr.localRotation = Quaternion.identity;
        foreach (var tr in m_farRightGrass)
            tr.localRotation = Quaternion.identity;
    }

    private System.Collections.IEnumerator ShakeAnimationMicroCoroutine(float startDelay) {
        int version = m_animationVersion;
        // SetId(this) lets CancelCurrentAnimation find the sequence. Pause keeps it from playing
        // before all blades are added.
        var shakeAnim = DOTween.Sequence()
                               .SetEase(Ease.Linear)
                               .SetId(this)
                               .Pause()
                               .AppendInterval(startDelay);
        // The first blade tween is appended after the delay interval; every later one is joined to
        // it, so all blades swing together. With delay 0.25 and duration 0.5, every blade moves
        // from 0.25 s to 0.75 s. With no blades, the sequence holds only the interval.
        bool isEmpty = true;
        foreach (var tr in m_farLeftGrass) {
            if (isEmpty) {
                shakeAnim.Append(tr.DOPunchRotation(new Vector3(0, 0, 30), m_shakeDuration));
                isEmpty = false;
            }
            else {
                shakeAnim.Join(tr.DOPunchRotation(new Vector3(0, 0, 30), m_shakeDuration));
            }
        }
        foreach (var tr in m_nearLeftGrass) {
            if (isEmpty) {
                shakeAnim.Append(tr.DOPunchRotation(new Vector3(0, 0, 15), m_shakeDuration));
                isEmpty = false;
            }
            else {
                shakeAnim.Join(tr.DOPunchRotation(new Vector3(0, 0, 15), m_shakeDuration));
            }
        }
        foreach (var tr in m_nearRightGrass) {
            if (isEmpty) {
                shakeAnim.Append(tr.DOPunchRotation(new Vector3(0, 0, -15), m_shakeDuration));
                isEmpty = false;
            }
            else {
                shakeAnim.Join(tr.DOPunchRotation(new Vector3(0, 0, -15), m_shakeDuration));
            }
        }
        foreach (var tr in m_farRightGrass) {
            if (isEmpty) {
                shakeAnim.Append(tr.DOPunchRotation(new Vector3(0, 0, -30), m_shakeDuration));
                isEmpty = false;
            }
            else {
                shakeAnim.Join(tr.DOPunchRotation(new Vector3(0, 0, -30), m_shakeDuration));
            }
        }

        shakeAnim.Play();
        // IsAnimating stays true until the sequence stops playing; a sequence killed by a new
        // animation also ends the loop, but then the flag is left to the newer animation.
        while (shakeAnim.IsPlaying())
            yield return null;

        if (version == m_animationVersion)
            IsAnimating = false;
    }
}
