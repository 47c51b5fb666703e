/*
 * Animates one match-3 orb on screen: queued movement along waypoint paths, teleports, flights to
 * a screen point, scale and rotate tweens, punch effects and a destroy animation. Move puts move
 * data in a queue, and MoveToNextField takes out one entry at a time and starts a coroutine for
 * its type; each coroutine ends in MoveFinished, which starts the next entry or marks the final
 * waypoint as reached. Tweens made through ScaleTo, RotateTo and MoveTo carry the per-instance
 * HashCode id, so KillTweeners can stop them as a group. A static flag switches every view to an
 * instant path that snaps positions and skips animation. ResetView returns all state to config
 * defaults, and DestroyView hands the view to M3_OrbPool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Math = System.Math;
using M3_Helpers = M3_Utils.M3_Helpers;

public class M3_OrbView : MonoBehaviour
{
    /// <summary>
    /// Movement speed in world units per second; ResetView overwrites it from the config.
    /// </summary>
    private float m_speed = 100f;
    /// <summary>
    /// Divides the elapsed acceleration time to give the curve input in 0..1; for example, with a
    /// value of 0.5, after 0.25 s the curve is read at 0.5.
    /// </summary>
    private float m_maxAccelerationTime = 1f;
    /// <summary>
    /// SimpleMoveCoroutine copies this value from the next orb view, so an orb following another
    /// continues at that orb's point on the acceleration curve.
    /// </summary>
    private float m_currAccelerationTime;
    private AnimationCurve m_accelerationCurve;
    /// <summary>
    /// Moves waiting to run; Move adds entries and MoveToNextField removes them one at a time.
    /// </summary>
    private Queue<M3_MoveData> m_moveData = new Queue<M3_MoveData>();
    private GraphMoveState m_graphMoveState;

    /// <summary>
    /// Static and shared by all views; each move start raises it, so LastMoveTime values order
    /// moves across every orb.
    /// </summary>
    private static int m_globalMoveCounter;
    private bool m_active = true;
    /// <summary>
    /// One grid step in world units; a waypoint farther than this gets the sqrt(2) speed factor in
    /// SimpleMoveCoroutine.
    /// </summary>
    private int m_orbDistance;
    /// <summary>
    /// The landing punch tween on the sprite, tracked apart from the HashCode-tagged tweens so that
    /// it can be completed on its own.
    /// </summary>
    private Tween m_spriteTween;
    /// <summary>
    /// Created in Awake, and only when a config is assigned.
    /// </summary>
    private M3_OrbViewInstantLogic m_instaLogic;

    [SerializeField] protected bool AdjustPositionToSpritePivot = true;
    [SerializeField] protected SpriteRenderer m_sprite;
    [SerializeField] protected SpriteRenderer m_glowSprite;
    [SerializeField] protected M3_OrbConfig m_config;
    [SerializeField] protected GameObject m_destroyFX;
    [SerializeField] protected GameObject m_flyFX;
    [SerializeField] protected float m_flyEndScale = 0.85f;
    [SerializeField] protected AM.AudioSystem.AudioSample m_flyToHUDSound;
    [SerializeField] protected AM.AudioSystem.AudioSample m_orbFallSound;

    public bool Busy { get; private set; }

    /// <summary>
    /// True only once the queue has drained after the last waypoint.
    /// </summary>
    public bool GraphMoveStopped => m_graphMoveState == GraphMoveState.ReachedFinalWaypoint;

    /// <summary>
    /// Also true between waypoints: once set, MovingAndReachedWaypoint stays until Move sets Moving
    /// again or MoveFinished sets the final state.
    /// </summary>
    public bool ReachedWaypoint =>
        m_graphMoveState == GraphMoveState.MovingAndReachedWaypoint ||
        m_graphMoveState == GraphMoveState.ReachedFinalWaypoint;

    protected virtual SpriteRenderer ActiveSprite => m_sprite;

    public int LastMoveTime { get; private set; }

    /// <summary>
    /// Random value used as the DOTween id of this view's tagged tweens, so DOTween.Kill(HashCode)
    /// stops the tweens carrying this id.
    /// </summary>
    private int m_hashCode = Guid.NewGuid().GetHashCode();
    public int HashCode => m_hashCode;

    public Vector2 Position
    {
        get { return transform.position; }
        // Keeps the current z, so the depth set by BringToFront survives position writes.
        set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
    }

    public void SetOrbDistance(int distance)
    {
        m_orbDistance = distance;
    }

    public float DestroyAnimationTime => m_config.DestroyAnimationTime;

    protected virtual void Awake()
    {
        if (!m_config)
        {
            Debug.LogError("No M3Config has been set", this);
            return;
        }

        m_instaLogic = new M3_OrbViewInstantLogic(this);
    }

    /// <summary>
    /// Coroutines and tweens are stopped first so that nothing writes to the transform after the
    /// reset below.
    /// </summary>
    public virtual void ResetView()
    {
        StopAllCoroutines();

        KillTweeners(true);

        m_active = true;
        gameObject.SetActive(true);

        m_speed = m_config.Speed;
        m_maxAccelerationTime = m_config.AccelerationTime;
        m_currAccelerationTime = 0f;
        m_accelerationCurve = m_config.AccelerationCurve;
        Busy = false;
        m_graphMoveState = GraphMoveState.Idle;
        m_moveData.Clear();
        // Takes the current counter value without raising it, so a reset view ranks with the
        // latest move made so far.
        LastMoveTime = m_globalMoveCounter;

        transform.localScale = Vector3.one;
        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;

        if (m_sprite != null)
        {
            m_sprite.gameObject.SetActive(true);
            M3_Helpers.SetSpriteDefaultLayer(m_sprite);

            m_sprite.transform.localScale = Vector2.one;
            m_sprite.transform.localRotation = Quaternion.identity;

            if (AdjustPositionToSpritePivot)
            {
                M3_Helpers.AdjustSpritePositionToPivot(m_sprite);
            }
        }

        if (m_glowSprite != null)
        {
            DOTween.Kill(m_glowSprite);
            Color prevColor = m_glowSprite.color;
            // Glow alpha 0 hides the glow until the destroy or pulse animation fades it in.
            m_glowSprite.color = new Color(prevColor.r, prevColor.g, prevColor.b, 0f);
        }

        M3_Helpers.SetParticlesActive(m_destroyFX, false);
        M3_Helpers.SetParticlesActive(m_flyFX, false);

        m_skipDefaultDestroyAnim = false;
    }

    public virtual void OnCreate()
    {
    }

    public virtual void SetUILayer()
    {
        M3_Helpers.SetSpriteUILayer(ActiveSprite.gameObject);
    }

    public void BringToFront()
    {
        // Only z changes; x and y stay where they are.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,
            m_config.m_frontZValue);
    }

    /// <summary>
    /// If a move coroutine is already running, the data is only queued, and that coroutine's
    /// MoveFinished picks it up; otherwise the first queued entry starts at once. Inactive views
    /// refuse moves.
    /// </summary>
    public void Move(M3_MoveData moveData, M3_OrbView nextOrbView)
    {
        if (!m_active)
        {
            Debug.LogError("Can't move inactive orb view " + name);
            return;
        }

        KillTweeners();

        m_moveData.Enqueue(moveData);

        bool wasMoving = m_graphMoveState == GraphMoveState.Moving ||
                         m_graphMoveState == GraphMoveState.MovingAndReachedWaypoint;

        Busy = true;
        m_graphMoveState = GraphMoveState.Moving;

        if (!wasMoving)
        {
            KillTweeners();
            MoveToNextField(nextOrbView);
        }
    }

    /// <summary>
    /// Ends the move, snaps to finalPosition and plays a landing squash. The squash is scaled by
    /// the last move direction: after a straight drop along (0,-1), x and z get 0, so only y
    /// punches, and negatively.
    /// </summary>
    public void StopMove(Vector2 finalPosition, M3_Orb orb = null)
    {
        Busy = false;
        m_graphMoveState = GraphMoveState.Idle;
        m_currAccelerationTime = 0f;

        Position = finalPosition;

        if (ActiveSprite != null)
        {
            if (m_spriteTween != null)
            {
                // Completing the previous punch makes its OnComplete restore scale 1 before the
                // new punch starts.
                m_spriteTween.Complete(true);
            }

            Vector3 punchVec = new Vector3(UnityEngine.Random.Range(0.2f, 0.4f), UnityEngine.Random.Range(0.2f, 0.4f),
                UnityEngine.Random.Range(0.2f, 0.4f));
            punchVec.Scale(m_normalizedDirection);

            m_spriteTween = ActiveSprite.transform.DOPunchScale(punchVec, 0.33f, 11, 1)
                .OnComplete(() =>
                {
                    ActiveSprite.transform.localScale = Vector3.one;
                    // After the punch, if the orb is idle with a field whose x lies 70 to 90 units
                    // from this view, the view snaps again to that field; that call passes no orb,
                    // so it does not repeat.
                    if (orb != null && orb.CanMove && !orb.Busy && !orb.Moving && orb.Field != null)
                    {
                        float distance = Math.Abs(Position.x - orb.Field.WorldPosition.x);

                        if (distance > 70f && distance < 90f)
                        {
                            StopMove(orb.Field.WorldPosition);
                        }
                    }
                })
                .OnKill(() =>
                 {
                     if (ActiveSprite != null)
                     {
                         ActiveSprite.transform.localScale = Vector3.one;
                     }
                 });

            M3_LowPriorityAudio.TryPlayOnce(m_orbFallSound);
        }
    }

    /// <summary>
    /// Blocks overlapping gravity punches; AnimateGravity and AnimateForceInDirection both clear it
    /// when their punch completes.
    /// </summary>
    private bool animatingGravity = false;

    public void AnimateGravity(Vector3 direction)
    {
        if (ActiveSprite != null && !animatingGravity)
        {
            animatingGravity = true;
            // Punch offset is the direction times a random 10 to 15, over one second, with 3
            // vibrations.
            ActiveSprite.transform
                .DOPunchPosition(direction * UnityEngine.Random.Range(10f, 15f), 1, 3)
                .OnComplete(() =>
                {
                    animatingGravity = false;
                });
        }
    }

    /// <summary>
    /// Stops the tagged tweens, then starts a 0.1 s tagged tween back to scale 1 so that an
    /// interrupted scale does not stay stuck. The sprite punch is completed only when asked, which
    /// runs its OnComplete.
    /// </summary>
    private void KillTweeners(bool killSpriteTween = false)
    {
        DOTween.Kill(HashCode);
        ScaleTo(1f, 0.1f, 0, true);

        if (killSpriteTween)
        {
            if (m_spriteTween != null)
            {
                if (!m_spriteTween.IsComplete())
                {
                    m_spriteTween.Complete();
                }

                m_spriteTween = null;
            }
        }
    }

    /// <summary>
    /// Callers ensure the queue is not empty: Move has just added an entry, and MoveFinished checks
    /// Count first.
    /// </summary>
    private void MoveToNextField(M3_OrbView nextOrbView = null)
    {
        if (m_instaLogic.Active)
        {
            m_instaLogic.MoveToNextField();
            return;
        }

        var moveData = m_moveData.Dequeue();
        switch (moveData.Type)
        {
            case M3_MoveData.MoveType.Normal:
                StartCoroutine(SimpleMoveCoroutine(moveData, nextOrbView));
                break;
            case M3_MoveData.MoveType.Teleport:
                StartCoroutine(TeleportMoveCoroutine(moveData));
                break;
        }
    }

    protected bool m_skipDefaultDestroyAnim = false;

    /// <summary>
    /// Chains queued moves one after another; only an empty queue marks the final waypoint.
    /// </summary>
    private void MoveFinished()
    {
        if (m_moveData.Count > 0)
        {
            MoveToNextField();
        }
        else
        {
            m_graphMoveState = GraphMoveState.ReachedFinalWaypoint;
        }
    }

    #region MOVE

    /// <summary>
    /// Last travel direction, reused by StopMove to orient the landing punch.
    /// </summary>
    private Vector2 m_normalizedDirection;
    /// <summary>
    /// Last force offset, averaged with a new force while a force punch is still running.
    /// </summary>
    private Vector3 lastForceDirection = Vector3.zero;

    /// <summary>
    /// Walks the waypoints in order, moving a little each frame with speed shaped by the
    /// acceleration curve.
    /// </summary>
    private IEnumerator SimpleMoveCoroutine(M3_MoveData moveData, M3_OrbView nextOrbView)
    {
        foreach (var waypoint in moveData.Waypoints)
        {
            LastMoveTime = ++m_globalMoveCounter;

            if (nextOrbView != null)
            {
                m_currAccelerationTime = nextOrbView.m_currAccelerationTime;
            }

            var directionToMove = waypoint - (Vector2)transform.position;
            m_normalizedDirection = directionToMove / directionToMove.magnitude;

            float distanceLeft = Vector2.Distance(transform.position, waypoint);

            // With an orb distance of 100, a straight step of 100 gets factor 1, and a diagonal
            // step of about 141 gets about 1.414, so both take the same time. Any step longer than
            // one orb distance gets the factor.
            float crossMoveSpeed = distanceLeft > m_orbDistance ? (float) Math.Sqrt(2) : 1.0f;

            // A zero-length step logs an error and waits one frame; the while loop is then skipped
            // and the waypoint counts as reached.
            if (distanceLeft <= 0)
            {
                Debug.LogError("Distance to move is 0");
                yield return null;
            }

            while (distanceLeft > 0)
            {
                // The wait comes before each step, so movement begins on the frame after the
                // coroutine starts.
                yield return null;

                m_currAccelerationTime += Time.deltaTime;
                float accelerator = m_accelerationCurve
                    .Evaluate(Mathf.Clamp(m_currAccelerationTime / m_maxAccelerationTime, 0, 1f));

                transform.Translate(accelerator * crossMoveSpeed * m_normalizedDirection * m_speed * Time.deltaTime);
                // The last frame can take distanceLeft below zero and carry the orb slightly past
                // the waypoint; this loop does not snap back.
                distanceLeft -= accelerator * crossMoveSpeed * m_speed * Time.deltaTime;
            }

            m_graphMoveState = GraphMoveState.MovingAndReachedWaypoint;
        }

        MoveFinished();
    }

    /// <summary>
    /// Teleport without view data waits 0.1 s and jumps to the last waypoint, or to (0,0) if there
    /// is none, then carries on the queue as usual.
    /// </summary>
    private IEnumerator TeleportMoveCoroutine(M3_MoveData moveData)
    {
        if (moveData.TeleportView == null)
        {
            yield return new WaitForSeconds(0.1f);

            LastMoveTime = ++m_globalMoveCounter;

            Position = moveData.Waypoints.LastOrDefault();
            m_graphMoveState = GraphMoveState.MovingAndReachedWaypoint;
            MoveFinished();
            Debug.LogError("OrbView - move type is teleport, but no teleport view data");
            yield break;
        }

        // Yielding on the nested coroutines makes the move-in, a short pause and the move-out run
        // strictly one after another.
        yield return StartCoroutine(TeleportMoveIn(moveData));
        yield return new WaitForSeconds(0.01f);
        yield return StartCoroutine(TeleportMoveOut(moveData));

        m_graphMoveState = GraphMoveState.MovingAndReachedWaypoint;
        MoveFinished();
    }

    /// <summary>
    /// Moves at constant speed, with no curve, to the entry view and shrinks and fades the sprite
    /// on the way. The ratio distanceLeft/distance goes from 1 to 0, so halfway the sprite is at
    /// 0.65 of the parent scale and alpha 0.5.
    /// </summary>
    public IEnumerator TeleportMoveIn(M3_MoveData moveData)
    {
        Vector3 targetPosition = new Vector3(moveData.TeleportView.inView.positionWithOffset.x,
            moveData.TeleportView.inView.positionWithOffset.y, transform.position.z);

        var directionToMove = targetPosition - transform.position;
        m_normalizedDirection = directionToMove.normalized;

        Vector3 startScale = transform.parent.localScale;
        Vector3 smallerScale = startScale * 0.3f;

        float distance = Vector3.Distance(transform.position, targetPosition);
        float distanceLeft = distance;

        moveData.TeleportView.inView.Animate();

        while (distanceLeft > 0)
        {
            m_currAccelerationTime += Time.deltaTime;
            transform.Translate(m_normalizedDirection * m_speed * Time.deltaTime);
            distanceLeft -= m_speed * Time.deltaTime;

            if (ActiveSprite != null)
            {
                ActiveSprite.transform.localScale = Vector3.Lerp(smallerScale, startScale, distanceLeft / distance);

                ActiveSprite.color = new Color(ActiveSprite.color.r, ActiveSprite.color.g, ActiveSprite.color.b,
                    distanceLeft / distance);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Jumps to the offset point of the exit view, then travels to that view's own position while
    /// the sprite grows back toward scale 1 and alpha rises from 0 to 1.
    /// </summary>
    public IEnumerator TeleportMoveOut(M3_MoveData moveData)
    {
        transform.position = new Vector3(moveData.TeleportView.outView.positionWithOffset.x,
            moveData.TeleportView.outView.positionWithOffset.y, transform.position.z);

        Vector3 targetPosition = new Vector3(moveData.TeleportView.outView.transform.position.x,
            moveData.TeleportView.outView.transform.position.y, transform.position.z);

        var directionToMove = targetPosition - transform.position;
        m_normalizedDirection = directionToMove.normalized;
        float distance = Vector3.Distance(transform.position, targetPosition);
        float distanceLeft = distance;

        moveData.TeleportView.outView.Animate();

        // Starts from the root transform's scale, not the sprite's.
        Vector3 smallerScale = transform.localScale;

        while (distanceLeft > 0)
        {
            m_currAccelerationTime += Time.deltaTime;
            transform.Translate(m_normalizedDirection * m_speed * Time.deltaTime);
            distanceLeft -= m_speed * Time.deltaTime;

            if (ActiveSprite != null)
            {
                ActiveSprite.transform.localScale = Vector3.Lerp(Vector3.one, smallerScale, distanceLeft / distance);

                ActiveSprite.color = new Color(ActiveSprite.color.r, ActiveSprite.color.g, ActiveSprite.color.b,
                    (distance - distanceLeft) / distance);
            }

            yield return null;
        }
    }

    #endregion

    public virtual void DestroyView()
    {
        M3_OrbPool.Instance.DestroyOrbView(this, false);
    }

    public void AnimAndDestroyView()
    {
        // Unity cannot start coroutines on an inactive object, so the view skips the animation and
        // is destroyed at once.
        if (!gameObject.activeSelf)
        {
            Debug.LogError("AnimAndDestroyView: game object is not active, skipping destroy anim");
            DestroyView();
            return;
        }

        if (m_instaLogic.Active)
        {
            m_instaLogic.AnimAndDestroyView();
            return;
        }

        StartCoroutine(DestroyViewCoroutine());
    }

    /// <summary>
    /// Waits for the possibly overridden destroy coroutine, then returns the view to the pool.
    /// </summary>
    private IEnumerator DestroyViewCoroutine()
    {
        yield return GetDestroyCoroutine();

        DestroyView();
    }

    /// <summary>
    /// Hook for subclasses to replace the destroy animation.
    /// </summary>
    protected virtual Coroutine GetDestroyCoroutine()
    {
        return StartCoroutine(StandardDestroyAnim());
    }

    public virtual bool SkipDefaultDestroyAnim
    {
        set => m_skipDefaultDestroyAnim = value;
    }

    /// <summary>
    /// With the skip flag set, this ends at once and DestroyView follows immediately. Otherwise the
    /// view scales to 1.2 and then to 0, each over half of DestroyAnimationTime (0.4 s gives 0.2 s
    /// + 0.2 s); the glow fades in during the first half. These sequence tweens carry no HashCode
    /// id.
    /// </summary>
    protected virtual IEnumerator StandardDestroyAnim()
    {
        if (m_skipDefaultDestroyAnim)
        {
            yield break;
        }

        M3_Helpers.SetParticlesActive(m_destroyFX, true);
        Sequence sequence = DOTween.Sequence();
        if (m_glowSprite != null)
        {
            sequence.Append(transform.DOScale(1.2f, DestroyAnimationTime / 2f).SetEase(Ease.InOutSine))
                .Join(m_glowSprite.DOFade(1, DestroyAnimationTime / 2f))
                .Append(transform.DOScale(0f, DestroyAnimationTime / 2f).SetEase(Ease.InOutSine));
        }
        else
        {
            sequence.Append(transform.DOScale(1.2f, DestroyAnimationTime / 2f).SetEase(Ease.InOutSine))
                .Append(transform.DOScale(0f, DestroyAnimationTime / 2f).SetEase(Ease.InOutSine));
        }

        yield return sequence.WaitForCompletion();

        // The sprite is hidden before waiting for the particles, so only the effect stays visible.
        ActiveSprite.gameObject.SetActive(false);

        yield return M3_Helpers.WaitForParticlesComplete(m_destroyFX);
    }

    #region TWEENS

    /// <summary>
    /// An explicit ease wins; otherwise linear picks Linear or OutSine.
    /// </summary>
    public void FlyTo(Vector2 pos, float duration, bool linear = true, Action onEndAction = null, Action onFlyEndAction = null,
        bool curve = false, bool fx = false, Ease? ease = null)
    {
        if (m_instaLogic.Active)
        {
            StartCoroutine(m_instaLogic.FlyTo(pos, onEndAction, onFlyEndAction));
            return;
        }

        StartCoroutine(MoveTo(pos, duration, ease ?? (linear ? Ease.Linear : Ease.OutSine), onEndAction, onFlyEndAction,
            curve, fx));
    }

    public void ScaleTo(float endValue, float duration, float delay = 0f, bool linear = true)
    {
        transform.DOScale(endValue, duration).SetDelay(delay).SetEase(linear ? Ease.Linear : Ease.OutSine)
            .SetId(HashCode);
    }

    public void RotateTo(float endValue, float duration, float delay, bool linear)
    {
        transform.DORotate(new Vector3(0, 0, endValue), duration, RotateMode.Fast).SetDelay(delay)
            .SetEase(linear ? Ease.Linear : Ease.OutSine).SetId(HashCode);
    }

    /// <summary>
    /// StartCoroutine runs this body up to its first yield at once, so KillTweeners here runs
    /// before any tweens the caller starts right after FlyTo, and those tweens survive.
    /// </summary>
    private IEnumerator MoveTo(Vector2 target, float duration, Ease ease,
        Action onEndAction, Action onFlyEndAction, bool curve, bool fx)
    {
        KillTweeners();
        LastMoveTime = ++m_globalMoveCounter;

        if (fx)
        {
            M3_Helpers.SetParticlesDuration(m_flyFX, duration);
            M3_Helpers.SetParticlesActive(m_flyFX, true);
        }

        Busy = true;
        var flyOffset = target - (Vector2)transform.position;
        if (curve)
        {
            // The curve adds a perpendicular bulge of 20% of the distance that goes out and back
            // (Yoyo, two half-length loops). Both tweens are blendable, so the offsets add up: an
            // offset of (100,0) bulges 20 units in y at the midpoint and ends on the target.
            Vector2 perpendicular = new Vector2(-flyOffset.y, flyOffset.x);
            perpendicular.Normalize();
            perpendicular *= flyOffset.magnitude * 0.2f;

            transform.DOBlendableMoveBy(perpendicular, duration * 0.5f)
                .SetEase(Ease.OutSine)
                .SetLoops(2, LoopType.Yoyo)
                .SetId(HashCode);
        }

        yield return transform.DOBlendableMoveBy(flyOffset, duration)
            .SetEase(ease)
            .SetId(HashCode)
            .WaitForCompletion();

        // The fly-end callback fires when movement ends; the end callback waits for the fly
        // particles and for Busy to clear.
        onFlyEndAction?.Invoke();

        if (fx)
        {
            yield return M3_Helpers.WaitForParticlesComplete(m_flyFX);
            M3_Helpers.SetParticlesActive(m_flyFX, false);
        }

        Busy = false;
        onEndAction?.Invoke();
    }

    #endregion

    /// <summary>
    /// Duration is distance over screen-space speed: 600 units at 1200 per second gives 0.5 s. The
    /// view grows to 1.5 during the first half and shrinks to m_flyEndScale in the second, through
    /// the delay. The sprite is hidden when the flight ends, and the view is destroyed after the
    /// effect finishes.
    /// </summary>
    public virtual void FlyToHUD(Vector2 position, Action onEndAction)
    {
        SetUILayer();

        float screenspaceSpeed = m_config.FlyToHudSpeed;

        float distance = (Position - position).magnitude;
        float duration = distance / screenspaceSpeed;
        FlyTo(position, duration, true,
            () =>
            {
                DestroyView();
            },
            () =>
            {
                Utils.Helpers.SetActiveGameObject(ActiveSprite, false);
                onEndAction?.Invoke();
            },
            curve: true,
            fx: true);

        ScaleTo(1.5f, duration / 2, 0, false);
        ScaleTo(m_flyEndScale, duration / 2, duration / 2, false);
        RotateTo(30f, duration * 0.7f, 0, true);

        M3_LowPriorityAudio.TryPlayOnce(m_flyToHUDSound);
    }

    /// <summary>
    /// m_active is the flag Move checks before accepting a move.
    /// </summary>
    public void SetViewActive(bool show)
    {
        m_active = show;
        gameObject.SetActive(show);
    }

    public void AnimateForceFromSource(Vector3 sourcePosition, float force, float delay, float duration)
    {
        // Points away from the source.
        var direction = transform.position - sourcePosition;
        AnimateForceInDirection(direction, force, delay, duration);
    }

    /// <summary>
    /// While the sprite is still tweening, the new force is averaged with the last one: last
    /// (0,2,0) and new (1,0,0) with force 2 give (1,1,0), which is then flattened and rescaled to
    /// length 2. Existing sprite tweens are completed before the new punch starts.
    /// </summary>
    public void AnimateForceInDirection(Vector3 direction, float force, float delay, float duration)
    {
        if (DOTween.IsTweening(ActiveSprite.transform, true))
        {
            direction = (lastForceDirection + direction.normalized * force) / 2;
        }
        lastForceDirection = direction.normalized * force;
        direction = new Vector3(direction.x, direction.y, 0f);
        direction = direction.normalized * force;
        DOTween.Kill(ActiveSprite.transform, true);
        ActiveSprite.transform
            .DOPunchPosition(direction * UnityEngine.Random.Range(10f, 15f), duration, 3)
            .SetDelay(delay)
            .OnComplete(() =>
            {
                animatingGravity = false;
            });
    }


    #region INSTANT LOGIC

    /// <summary>
    /// The flag is static, so this switches every orb view at once.
    /// </summary>
    public static void ActivateInstantLogic(bool active)
    {
        M3_OrbViewInstantLogic.ActiveLogic = active;
    }

    private class M3_OrbViewInstantLogic
    {
        public static bool ActiveLogic;
        public bool Active => ActiveLogic;

        private M3_OrbView m_view;

        public M3_OrbViewInstantLogic(M3_OrbView view)
        {
            m_view = view;
        }

        /// <summary>
        /// Snaps to the last waypoint and calls MoveFinished synchronously, so a queue holding
        /// several moves drains recursively in one call.
        /// </summary>
        public void MoveToNextField()
        {
            var moveData = m_view.m_moveData.Dequeue();

            m_view.LastMoveTime = ++m_globalMoveCounter;
            m_view.Position = moveData.Waypoints.LastOrDefault();
            m_view.MoveFinished();
        }

        /// <summary>
        /// The single frame of wait keeps Busy true for one frame before the snap and the
        /// callbacks.
        /// </summary>
        public IEnumerator FlyTo(Vector2 target, Action onEndAction, Action onFlyEndAction = null)
        {
            m_view.KillTweeners();
            m_view.LastMoveTime = ++m_globalMoveCounter;
            m_view.Busy = true;

            yield return null;

            m_view.Position = target;
            onFlyEndAction?.Invoke();

            m_view.Busy = false;
            onEndAction?.Invoke();
        }

        public void AnimAndDestroyView()
        {
            m_view.DestroyView();
        }
    }

    /// <summary>
    /// Punches the scale three times after a random delay of 0 to 0.5 s, and fades the glow to 0.5
    /// over 0.6 s, then back to 0 starting at 0.7 s.
    /// </summary>
    public void PulseAnimation()
    {
        gameObject.transform
            .DOPunchScale(Vector3.one * 0.3f, 0.6f, 3, 1).SetDelay(AM.Rand.UniformRange(0, 0.5f))
            .SetLoops(3, LoopType.Restart);

        m_glowSprite.DOFade(0.5f, 0.6f).SetEase(Ease.InOutSine);
        m_glowSprite.DOFade(0f, 0.7f).SetDelay(0.7f).SetEase(Ease.InOutSine);
    }
    
    #endregion

    /// <summary>
    /// Move sets Moving, each finished waypoint sets MovingAndReachedWaypoint, an empty queue sets
    /// ReachedFinalWaypoint, and StopMove or ResetView returns to Idle.
    /// </summary>
    private enum GraphMoveState
    {
        Idle = 0,
        Moving = 1,
        MovingAndReachedWaypoint = 2,
        ReachedFinalWaypoint = 3,
    }

}
