/*
 * Base view for special orbs. It provides a squash-and-stretch creation animation with optional
 * particles and sound, a fly-to-target move for fish, and a destroy step that can wait on a
 * running explosion. Subclasses start explosions through StartExplosion and must call
 * ExplosionEnded when one finishes, because GetDestroyCoroutine returns the stored coroutine while
 * it is set.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using AM.AudioSystem;
using M3_Utils;

public abstract class M3_SpecialOrbView : M3_OrbView {
    #region Fields


    [SerializeField]
    GameObject m_createFX;

    [SerializeField]
    AudioSample m_createSound;

    Tweener m_tweener;
    Coroutine m_explosionCoroutine;

    #endregion
    #region Properties

    /// <summary>
    /// Control destroying by scaleTo animation
    /// </summary>
    public bool SkipDestroyAnim { private get; set; }
    public bool CreatedAsPowerup { get; set; }

    #endregion

    #region Methods

    #region Public Methods

    /// <summary>
    /// Values written here are ignored; special views use SkipDestroyAnim instead.
    /// </summary>
    public override bool SkipDefaultDestroyAnim { set { } }

    /// <summary>
    /// Clears the tween, the explosion handle and both flags, so nothing carries over to the next
    /// use of this view.
    /// </summary>
    public override void ResetView()
    {
        base.ResetView();
        if (m_tweener != null)
            m_tweener.Kill();
        m_tweener = null;
        m_explosionCoroutine = null;
        SkipDestroyAnim = false;
        CreatedAsPowerup = false;
    }

    public override void OnCreate()
    {
        M3_Helpers.SetParticlesActive(m_createFX, true);

        if (!SceneLoader.EarlyInstance.IsVisible)
        {
            M3_LowPriorityAudio.TryPlayOnce(m_createSound);
        }

        Sequence sequenceCreate = DOTween.Sequence();
        sequenceCreate.SetEase(Ease.InOutSine);

        // Each step joins an X and a Y scale tween. The view collapses to zero in 0.1 s, then goes
        // to 1.2 by 0.8, 0.95 by 1.05 and 1 by 1 at 0.25 s each, about 0.85 s in all.
        sequenceCreate.Append(transform.DOScaleX(0, 0.1f)).Join(transform.DOScaleY(0, 0.1f));
        sequenceCreate.Append(transform.DOScaleX(1.2f, 0.25f)).Join(transform.DOScaleY(0.8f, 0.25f));
        sequenceCreate.Append(transform.DOScaleX(0.95f, 0.25f)).Join(transform.DOScaleY(1.05f, 0.25f));
        sequenceCreate.Append(transform.DOScaleX(1.00f, 0.25f)).Join(transform.DOScaleY(1.00f, 0.25f));

    }

    public virtual float FishFlyToTarget(Vector2 targetPosition, bool shiftTargetUp, float duration, System.Action onEndAction)
    {
        BringToFront();

        if (shiftTargetUp && ActiveSprite != null)
            targetPosition.y += ActiveSprite.sprite.rect.height * 0.5f;
        // A non-positive duration is derived from distance and FishSpeed; for example, 6 units at
        // speed 3 gives 2 s. The duration is returned so callers can wait for the flight.
        if (duration <= 0)
            duration = (targetPosition - Position).magnitude / m_config.FishSpeed;

        transform.SetSiblingIndex(int.MaxValue);

        this.FlyTo(targetPosition, duration, linear: false, onEndAction: onEndAction);

        return duration;
    }

    protected override Coroutine GetDestroyCoroutine()
    {
        // A running explosion takes priority over SkipDestroyAnim, so destruction waits for it.
        // With neither set, the base destroy animation is used.
        if (m_explosionCoroutine != null)
        {
            return m_explosionCoroutine;
        }
        if (SkipDestroyAnim)
        {
            return null;
        }
        return base.GetDestroyCoroutine();
    }

    protected void StartExplosion(IEnumerator routine)
    {
        m_explosionCoroutine = StartCoroutine(routine);
    }

    protected void ExplosionEnded()
    {
        m_explosionCoroutine = null;
    }
    public void SetSpriteActive(bool active)
    {
        if (ActiveSprite != null)
            ActiveSprite.gameObject.SetActive(active);
    }

    #endregion
    #endregion
}
