/*
 * Plays the sights and sounds of a bomb orb. It has four effects: a ticking phase that scales,
 * glows, shakes the board and starts a small or big particle effect; a destroy animation that
 * replays the matching effect; a combined bomb-and-line effect; and a push on the orbs around it.
 * StartBombTickingAnim stores the bomb size in doubleBomb, and StandardDestroyAnim later reads
 * that flag to choose its effect, so the ticking call decides what the destroy animation shows.
 * ResetView turns every effect off and clears the flag, so a reused view starts plain.
 */
using System.Collections;
using System.Collections.Generic;
using AM.AudioSystem;
using DG.Tweening;
using M3_Utils;
using UnityEngine;
using Utils;

public class M3_BombOrbView : M3_SpecialOrbView
{
    public float NeighboursDestroyDelay => m_neighboursDestroyDelay;

    [SerializeField] private float m_maxScale = 1.65f;
    [SerializeField] private float m_scaleUpDuration = 0.2f;
    [SerializeField] private float m_glowMaxAlpha = 0.6f;
    [SerializeField] private float m_glowDuration = 0.2f;
    [SerializeField] private float m_neighboursForceDelay = 0.2f;
    [SerializeField] private float m_neighboursForceDuration = 1.5f;
    [SerializeField] private float m_neighboursDestroyDelay = 0.2f;
    /// <summary>
    /// Push strengths for the three neighbour rings passed to ForceAnimation: closest, medium and
    /// furthest.
    /// </summary>
    [SerializeField] private float m_neighboursForceClosest = 5f;
    [SerializeField] private float m_neighboursForceMedium = 4f;
    [SerializeField] private float m_neighboursForceFurthest = 2f;

    [Header("Small bomb fx parameters")] [SerializeField]
    private GameObject m_smallBombFX;

    [SerializeField] private Transform m_scaleGroup;

    [Header("Booster Picked")]
    [SerializeField] private GameObject m_boosterFX;

    [SerializeField] private GameObject m_bigBombFX;
    [SerializeField] private GameObject m_hotBubble;
    [SerializeField] private GameObject m_bombAndLineFX;

    [SerializeField] private AudioSample m_bombSound;
    [SerializeField] private AudioSample m_bombAndLineSound;

    /// <summary>
    /// Set by StartBombTickingAnim, read by StandardDestroyAnim to pick the big or small effect,
    /// and cleared by ResetView.
    /// </summary>
    private bool doubleBomb;

    public override void ResetView()
    {
        base.ResetView();

        m_smallBombFX.SetParticlesActive(false);
        m_bigBombFX.SetParticlesActive(false);
        m_bombAndLineFX.SetParticlesActive(false);
        Helpers.SetActive(m_hotBubble, false);
        doubleBomb = false;

        // BombLineSFXCoroutine hides the sprite, so it is shown again here before the view is
        // reused.
        Helpers.SetActive(m_sprite.gameObject, true);

        m_boosterFX.SetParticlesActive(false);
    }

    public void BombLineSFX(M3_LineOrbView lineView, bool bombInCenter)
    {
        // The coroutine calls ExplosionEnded itself once the combined particles finish.
        StartExplosion(BombLineSFXCoroutine(lineView, bombInCenter));
    }

    public void StartBombTickingAnim(bool bigBomb)
    {
        doubleBomb = bigBomb;
        Helpers.SetActive(m_hotBubble, true);

        M3_LowPriorityAudio.TryPlayOnce(m_bombSound);
        M3_EventSystem.Instance.InvokeOnBoardShake();
        StartCoroutine(BombScaleAndGlowCoroutine());

        if (bigBomb)
        {
            m_bigBombFX.SetParticlesActive(true);
        }
        else
        {
            m_smallBombFX.SetParticlesActive(true);
        }
    }

    protected override IEnumerator StandardDestroyAnim()
    {
        // The base animation is started rather than yielded, so it runs at the same time as the
        // bomb effect. It is awaited at the end, so this method finishes only when both are done.
        var baseCoroutine = StartCoroutine(base.StandardDestroyAnim());

        M3_LowPriorityAudio.TryPlayOnce(m_bombSound);
        M3_EventSystem.Instance.InvokeOnBoardShake();

        if (doubleBomb)
        {
            // Turning the particles off before turning them on restarts them, even if the ticking
            // phase already left them running.
            m_bigBombFX.SetParticlesActive(false);
            m_bigBombFX.SetParticlesActive(true);
            yield return m_bigBombFX.WaitForParticlesComplete();
        }
        else
        {
            m_smallBombFX.SetParticlesActive(false);
            m_smallBombFX.SetParticlesActive(true);
            yield return m_smallBombFX.WaitForParticlesComplete();
        }

        yield return baseCoroutine;
    }

    private IEnumerator BombScaleAndGlowCoroutine()
    {
        // When the default destroy animation is skipped, the ticking phase adds no scale or glow.
        if (m_skipDefaultDestroyAnim) yield break;

        // Two yoyo loops scale up and back, for example to 1.65 over 0.2 s and back over 0.2 s.
        // The coroutine waits only for the glow fade.
        m_scaleGroup.DOScale(Vector3.one * m_maxScale, m_scaleUpDuration).SetEase(Ease.InOutSine)
            .SetLoops(2, LoopType.Yoyo);
        yield return m_glowSprite.DOFade(m_glowMaxAlpha, m_glowDuration).SetEase(Ease.InOutSine)
            .WaitForCompletion();
    }

    private IEnumerator BombLineSFXCoroutine(M3_LineOrbView lineView, bool bombInCenter)
    {
        // The line orb's own destroy animation is suppressed because this combined effect plays in
        // its place.
        lineView.SkipDestroyAnim = true;
        Helpers.SetActive(m_sprite.gameObject, false);

        // Unless the bomb is in the centre, the bomb view moves onto the line orb so the combined
        // effect plays there.
        if (!bombInCenter)
        {
            this.transform.localPosition = lineView.Position;
        }

        m_bombAndLineFX.SetParticlesActive(true);
        M3_LowPriorityAudio.TryPlayOnce(m_bombAndLineSound);

        // The board shakes twice, one second apart, before the coroutine waits for the particles
        // to end.
        yield return new WaitForSeconds(1);
        M3_EventSystem.Instance.InvokeOnBoardShake();
        yield return new WaitForSeconds(1);
        M3_EventSystem.Instance.InvokeOnBoardShake();
        yield return m_bombAndLineFX.WaitForParticlesComplete();

        ExplosionEnded();
    }

    public override void OnCreate()
    {
        base.OnCreate();

        if (CreatedAsPowerup)
        {
            m_boosterFX.SetParticlesActive(true);
        }
    }

    /// <summary>
    /// Each ring gets the same delay but a smaller force the further it is from the bomb. Null
    /// entries, this view and other bombs are skipped.
    /// </summary>
    public void ForceAnimation(IEnumerable<M3_OrbView> neighbours1, IEnumerable<M3_OrbView> neighbours2,
        IEnumerable<M3_OrbView> neighbours3)
    {
        foreach (var views1 in neighbours1)
        {
            InvokeForceAnimationOnView(views1, m_neighboursForceClosest, m_neighboursForceDelay);
        }

        foreach (var views2 in neighbours2)
        {
            InvokeForceAnimationOnView(views2, m_neighboursForceMedium, m_neighboursForceDelay);
        }

        foreach (var views3 in neighbours3)
        {
            InvokeForceAnimationOnView(views3, m_neighboursForceFurthest, m_neighboursForceDelay);
        }
    }

    private void InvokeForceAnimationOnView(M3_OrbView orbView, float force, float delay)
    {
        // Other bomb views are never pushed, and neither is this one.
        if (orbView == this || orbView == null || orbView is M3_BombOrbView)
        {
            return;
        }

        orbView.AnimateForceFromSource(Position, force, delay, m_neighboursForceDuration);
    }
}
