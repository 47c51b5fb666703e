/*
 * Plays the cross-shaped tool effect on the board. When the tool's controller reports a use on a
 * field, PlayAnimation stores that field, moves the rocket containers and marker onto it and plays
 * the sound. Named events from the animation clip then drive the rest: "kaboom" hits the cross
 * around the stored field and pushes the orbs, and "end" hides the visuals and tells the
 * controller the animation is done. m_targetField is the state shared between these steps, so a
 * hit event is only meaningful after a use has set it.
 */
using System.Linq;
using UniRx;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using Utils;

public class MetaCrossAnimationView : MetaView<MetaTool>
{
    const string TargetHitAnimationName = "kaboom"; // application event name called from animation
    const string AnimationEndName = "end"; // application event name called from animation

    /// <summary>
    /// Source of the event names fired by the animation clip, routed to HandleAnimationEvents.
    /// </summary>
    [SerializeField] ObservableAnimationEvent m_observableEvent;
    [SerializeField] ParticleSystem m_orbMarker;
    [SerializeField] AudioSample m_powerUpSound;
    /// <summary>
    /// Every container is moved to the same target, so they play together as one effect.
    /// </summary>
    [SerializeField] GameObject[] m_rocketContainers;

    [Header("FX")] [SerializeField] ParticlePooledObject m_explosionFX;

    [Header("Orb animation parameters")] [SerializeField]
    float m_myLineForce = 5f;
    [SerializeField] float m_neighbourLinesForce = 1f;
    [SerializeField] float m_neighbourLinesForceDelay = .1f;
    [SerializeField] float m_myLineForceDelay = 0f;
    [SerializeField] float m_myLineForceDuration = .5f;
    [SerializeField] float m_neighbourLinesForceDuration = 1f;

    /// <summary>
    /// Field of the latest tool use, written in PlayAnimation and read by PerformHit and the force
    /// methods; stays null until the first use.
    /// </summary>
    M3_Field m_targetField = null;

    public override bool AcceptsObject(MetaObject value)
    {
        // Only tools of the Cross type are shown by this view; anything else, including non-tools,
        // is rejected.
        if (value is MetaTool powerUp)
        {
            return powerUp.Type == MetaResourceType.Cross;
        }

        return false;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        // Visuals start hidden and are shown only once the tool is used.
        m_rocketContainers.SetActive(false);
        if (m_observableEvent)
        {
            // AddTo(this) ends the subscription when this object is destroyed.
            m_observableEvent.AnimationEventAsObservable().Subscribe(HandleAnimationEvents).AddTo(this);
        }

        if (m_explosionFX)
        {
            // Two instances are prepared because each hit takes two explosion effects from the
            // pool.
            Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePool(m_explosionFX).EnsureCapacity(2, false);
        }

        MetaTool metaPowerUp = GetObject();
        // With no tool or no controller there is no use subscription, so the animation never
        // starts.
        if (metaPowerUp == null)
        {
            return;
        }

        ToolsController controller = metaPowerUp.GetController<ToolsController>();
        if (controller == null)
        {
            return;
        }

        // Each use delivers the targeted field, which starts the animation.
        controller.OnToolUsed().Subscribe(PlayAnimation).AddTo(this);
    }

    private void HandleAnimationEvents(string eventName)
    {
        if (eventName == AnimationEndName)
        {
            AnimationComplete();
        }
        else if (eventName == TargetHitAnimationName)
        {
            PerformHit();
        }
    }

    private void PlayAnimation(M3_Field field)
    {
        if (m_rocketContainers == null)
            return;
        m_targetField = field;
        Vector2 worldPosition = field.WorldPosition;
        foreach (GameObject container in m_rocketContainers)
        {
            container.transform.position = worldPosition;
        }

        m_rocketContainers.SetActive(true);

        if (m_orbMarker != null)
        {
            m_orbMarker.transform.position = worldPosition;
            m_orbMarker.gameObject.SetActive(true);
        }

        AudioManager.PlayOnce(m_powerUpSound);
    }

    private void PerformHit()
    {
        var metaTool = GetObject();
        if (metaTool == null)
        {
            // With no tool there is nothing to apply, so the visuals are just hidden;
            // AnimationComplete then returns before notifying anyone.
            AnimationComplete();
            return;
        }

        // Each field of the cross first raises the before-hit event with its current orb, then is
        // hit; the target field is hit on its own afterwards.
        var destroyedCross = M3_SpecialOrbHelpers.GetSingleCross(m_targetField);
        var eventSystem = M3_EventSystem.Instance;
        foreach (var m3_Field in destroyedCross)
        {
            eventSystem.InvokeOnBeforeHitFromTool(m3_Field.Orb, m_targetField, metaTool);
            m3_Field.Hit(false);
        }

        m_targetField.Hit(false);
        // Orb pushes run after the hits, using the same cross list.
        ForceAnimation(destroyedCross);
        if (m_explosionFX)
        {
            // Two copies of the explosion are placed on the target, the second turned 90 degrees
            // about Z, so together they form a cross.
            var f =
                Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePoolAndGet(m_explosionFX, transform, false);
            f.transform.position = m_targetField.WorldPosition;
            var c =
                Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePoolAndGet(m_explosionFX, transform, false);
            c.transform.position = m_targetField.WorldPosition;
            c.transform.Rotate(0f, 0f, 90);
        }
    }

    private void AnimationComplete()
    {
        m_rocketContainers.SetActive(false);
        if (m_orbMarker)
        {
            m_orbMarker.gameObject.SetActive(false);
        }

        MetaTool metaTool = GetObject();
        if (metaTool == null)
        {
            return;
        }

        // The controller is told the animation has finished; if the tool has no controller, the
        // call is skipped.
        metaTool.GetController<ToolsController>()?.NotifyAnimationComplete();
    }

    private void ForceAnimation(System.Collections.Generic.IEnumerable<M3_Field> destroyedCross)
    {
        if (GetObject() == null)
            return;

        // Each of the four directions pushes the line that starts at the neighbouring field,
        // nudging it in that direction.
        ForceAnimOnViewIn(M3_Utils.Direction.Left);
        ForceAnimOnViewIn(M3_Utils.Direction.Right);
        ForceAnimOnViewIn(M3_Utils.Direction.Up);
        ForceAnimOnViewIn(M3_Utils.Direction.Down);
        foreach (var field in destroyedCross)
        {
            M3_OrbView orbView = field?.Orb?.View;
            // Orbs in the cross are pushed away from the target with the own-line force, delay and
            // duration.
            if (orbView != null)
                InvokeForceAnimationOnView(m_targetField.WorldPosition, orbView, m_myLineForce, m_myLineForceDelay);
        }
    }

    void ForceAnimOnViewIn(M3_Utils.Direction direction)
    {
        // At the board edge there is no neighbour, so the list stays empty and that direction
        // animates nothing.
        M3_Field destroyedLineContinuation = m_targetField.GetFieldInDir(direction);
        var neighbouringFields = new System.Collections.Generic.List<M3_Field>();
        if (destroyedLineContinuation != null)
        {
            // The orientation flag is true for Up and Down and false for Left and Right.
            M3_SpecialOrbHelpers.GetLineFields(destroyedLineContinuation, neighbouringFields,
                direction == M3_Utils.Direction.Up || direction == M3_Utils.Direction.Down, true);
        }

        foreach (var field in neighbouringFields)
        {
            M3_OrbView orbView = field?.Orb?.View;
            if (orbView != null)
                InvokeForceAnimationOnViewInDirection(orbView, m_neighbourLinesForce, m_neighbourLinesForceDelay,
                    M3_Utils.M3_Helpers.DirToVector3(direction));
        }
    }

    void InvokeForceAnimationOnView(Vector2 sourcePosition, M3_OrbView orbView, float force, float delay)
    {
        // Bomb orb views are never force-animated.
        if (orbView == null || orbView is M3_BombOrbView)
            return;
        orbView.AnimateForceFromSource(sourcePosition, force, delay, m_myLineForceDuration);
    }

    void InvokeForceAnimationOnViewInDirection(M3_OrbView orbView, float force, float delay, Vector3 direction)
    {
        if (orbView == null || orbView is M3_BombOrbView)
            return;

        orbView.AnimateForceInDirection(direction, force, delay, m_neighbourLinesForceDuration);
    }
}
