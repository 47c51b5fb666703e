/*
 * Plays the line-clearing tool effect for both the horizontal and the vertical variant. A tool use
 * moves the rocket container and marker to the chosen field and plays the sound. The clip's
 * "kaboom" event then clears the line through that field and pushes orbs, and its "end" event
 * hides the visuals and notifies the controller. The tool's Type decides the line orientation and
 * the push directions, and m_targetField carries the chosen field from the use to the hit.
 */
using System.Linq;
using UniRx;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using Utils;

public class MetaDestroyLineAnimationView : MetaView<MetaTool>
{
    const string TargetHitAnimationName = "kaboom"; // application event name called from animation
    const string AnimationEndName = "end"; // application event name called from animation

    [SerializeField] ObservableAnimationEvent m_observableEvent;
    [SerializeField] ParticleSystem m_orbMarker;
    [SerializeField] AudioSample m_powerUpSound;
    /// <summary>
    /// A single container holds the rockets; it is hidden until a use and again after "end".
    /// </summary>
    [SerializeField] GameObject m_rocketContainer;

    [Header("FX")] [SerializeField] ParticlePooledObject m_explosionFX;

    [Header("Orb animation parameters")] [SerializeField]
    float m_myLineForce = 5f;
    [SerializeField] float m_neighbourLinesForce = 1f;
    [SerializeField] float m_neighbourLinesForceDelay = .1f;
    [SerializeField] float m_myLineForceDelay = 0f;
    [SerializeField] float m_myLineForceDuration = .5f;
    [SerializeField] float m_neighbourLinesForceDuration = 1f;

    /// <summary>
    /// Set by PlayAnimation and read when the "kaboom" event arrives; null before any use.
    /// </summary>
    M3_Field m_targetField = null;

    public override bool AcceptsObject(MetaObject value)
    {
        if (value is MetaTool powerUp)
        {
            // One view serves both line tools, and the Type is checked again later to pick the
            // orientation.
            return powerUp.Type == MetaResourceType.DestroyLineHorizontal ||
                   powerUp.Type == MetaResourceType.DestroyLineVertical;
        }

        return false;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        m_rocketContainer.SetActive(false);
        if (m_observableEvent)
        {
            m_observableEvent.AnimationEventAsObservable().Subscribe(HandleAnimationEvents).AddTo(this);
        }

        if (m_explosionFX)
        {
            // One pooled explosion is prepared because each hit spawns only one.
            Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePool(m_explosionFX).EnsureCapacity(1, false);
        }

        // With no tool or controller, the use subscription is never made and the view stays idle.
        MetaTool metaPowerUp = GetObject();
        if (metaPowerUp == null)
        {
            return;
        }

        ToolsController controller = metaPowerUp.GetController<ToolsController>();
        if (controller == null)
        {
            return;
        }

        controller.OnToolUsed().Subscribe(PlayAnimation).AddTo(this);
    }

    private void HandleAnimationEvents(string eventName)
    {
        // Event names not listed here are ignored.
        switch (eventName)
        {
            case AnimationEndName:
                AnimationComplete();
                break;
            case TargetHitAnimationName:
                PerformHit();
                break;
        }
    }

    private void PlayAnimation(M3_Field field)
    {
        // Without a container the use is ignored and m_targetField is not updated.
        if (m_rocketContainer == null)
            return;
        m_targetField = field;
        Vector2 worldPosition = field.WorldPosition;
        m_rocketContainer.transform.position = worldPosition;
        m_rocketContainer.SetActive(true);

        if (m_orbMarker != null)
        {
            m_orbMarker.transform.position = worldPosition;
            m_orbMarker.gameObject.SetActive(true);
        }

        AudioManager.PlayOnce(m_powerUpSound);
    }

    private void PerformHit()
    {
        var destroyedLine = new System.Collections.Generic.List<M3_Field>();
        var metaTool = GetObject();
        // With no tool, the visuals are hidden at once; AnimationComplete returns before
        // notifying, since there is no tool.
        if (metaTool == null)
        {
            AnimationComplete();
            return;
        }

        // Collects the line through the target field: a column for DestroyLineVertical, otherwise
        // a row.
        M3_SpecialOrbHelpers.GetLineFields(m_targetField, destroyedLine,
            metaTool.Type == MetaResourceType.DestroyLineVertical, false);
        var eventSystem = M3_EventSystem.Instance;
        foreach (var m3_Field in destroyedLine)
        {
            // Each field's before-hit event is raised while its orb is still present, then the
            // field is hit; the target field is hit last.
            eventSystem.InvokeOnBeforeHitFromTool(m3_Field.Orb, m_targetField, metaTool);
            m3_Field.Hit(false);
        }

        m_targetField.Hit(false);
        ForceAnimation(destroyedLine);
        if (m_explosionFX)
        {
            var f =
                Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePoolAndGet(m_explosionFX, transform, false);
            // The explosion is parented under this view and placed on the target field.
            f.transform.position = m_targetField.WorldPosition;
        }
    }

    private void AnimationComplete()
    {
        m_rocketContainer.SetActive(false);
        if (m_orbMarker)
        {
            m_orbMarker.gameObject.SetActive(false);
        }

        MetaTool metaTool = GetObject();
        if (metaTool == null)
        {
            return;
        }

        // The controller may be missing, in which case the notification is skipped.
        metaTool.GetController<ToolsController>()?.NotifyAnimationComplete();
    }

    private void ForceAnimation(System.Collections.Generic.IEnumerable<M3_Field> destroyedLine)
    {
        MetaTool metaTool = GetObject();
        if (metaTool == null)
            return;

        // For a vertical tool the lines next to the cleared column start at the fields above and
        // below the target; for a horizontal tool they start at the fields to its left and right.
        bool vertical = metaTool.Type == MetaResourceType.DestroyLineVertical;
        M3_Field fieldStart = m_targetField.GetFieldInDir(vertical ? M3_Utils.Direction.Up : M3_Utils.Direction.Left);
        M3_Field fieldEnd = m_targetField.GetFieldInDir(vertical ? M3_Utils.Direction.Down : M3_Utils.Direction.Right);
        var neighbouringFieldStart = new System.Collections.Generic.List<M3_Field>();
        var neighbouringFieldEnd = new System.Collections.Generic.List<M3_Field>();
        // A missing neighbour at the board edge leaves that list empty.
        if (fieldStart != null)
        {
            M3_SpecialOrbHelpers.GetLineFields(fieldStart, neighbouringFieldStart, vertical, true);
        }

        if (fieldEnd != null)
        {
            M3_SpecialOrbHelpers.GetLineFields(fieldEnd, neighbouringFieldEnd, vertical, true);
        }

        foreach (var field in destroyedLine)
        {
            M3_OrbView orbView = field?.Orb?.View;
            if (orbView != null)
                InvokeForceAnimationOnView(m_targetField.WorldPosition, orbView, m_myLineForce, m_myLineForceDelay);
        }

        foreach (var field in neighbouringFieldStart)
        {
            M3_OrbView orbView = field?.Orb?.View;
            if (orbView != null)
                InvokeForceAnimationOnViewInDirection(orbView, m_neighbourLinesForce, m_neighbourLinesForceDelay,
                    vertical ? Vector3.left : Vector3.up);
        }

        foreach (var field in neighbouringFieldEnd)
        {
            M3_OrbView orbView = field?.Orb?.View;
            if (orbView != null)
                InvokeForceAnimationOnViewInDirection(orbView, m_neighbourLinesForce, m_neighbourLinesForceDelay,
                    vertical ? Vector3.right : Vector3.down);
        }
    }

    void InvokeForceAnimationOnView(Vector2 sourcePosition, M3_OrbView orbView, float force, float delay)
    {
        // Bomb orb views are excluded from both kinds of push.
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
