/*
 * Plays the Parrot tool effect, which hits a single field. A tool use moves the hammer, the orb
 * marker and the shockwave marker to the chosen field, shows the hammer and the orb marker, and
 * plays the sound. Events from the clip then show the shockwave, hit the field through the board's
 * delayed action and push the eight surrounding orbs, and finally hide the hammer and notify the
 * controller.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using AM.AudioSystem;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using Utils;

public class MetaOneStepAnimationView : MetaView<MetaTool>
{
    const string TargetHitAnimationName = "kaboom"; // application event name called from animation
    const string ShockwaveAnimationName = "shockwave"; // application event name called from animation
    const string AnimationEndName = "end"; // application event name called from animation

    [SerializeField] GameObject m_hammerContainer;
    [SerializeField] ObservableAnimationEvent m_observableEvent;
    [SerializeField] ParticleSystem m_orbMarker;
    [SerializeField] ParticleSystem m_shockwaveMarker;
    [SerializeField] AudioSample m_powerUpSound;

    [Header("Orb animation parameters")] [SerializeField]
    float m_force = 2f;

    [SerializeField] float m_forceDelay;
    [SerializeField] float m_neighboursForceDuration = .5f;

    /// <summary>
    /// Set by PlayAnimation and used by PerformHit when the "kaboom" event arrives.
    /// </summary>
    M3_Field m_targetField = null;

    public override bool AcceptsObject(MetaObject value)
    {
        if (value is MetaTool tool)
        {
            // Only the Parrot tool type uses this view.
            return tool.Type == MetaResourceType.Parrot;
        }

        return false;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        m_hammerContainer.SetActive(false);
        if (m_observableEvent)
        {
            m_observableEvent.AnimationEventAsObservable().Subscribe(HandleAnimationEvents).AddTo(this);
        }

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

    void HandleAnimationEvents(string eventName)
    {
        switch (eventName)
        {
            case AnimationEndName:
                AnimationComplete();
                break;
            case TargetHitAnimationName:
                PerformHit();
                break;
            // The shockwave marker was already positioned in PlayAnimation; this event only makes
            // it visible.
            case ShockwaveAnimationName:
                m_shockwaveMarker.SetActiveGameObject(true);
                break;
            default:
                // Any other event name is logged as a warning rather than ignored silently.
                DevelopmentBase<Development>.LogWarning($"Unhandled animation event: {eventName}");
                break;
        }
    }

    void PlayAnimation(M3_Field target)
    {
        if (m_hammerContainer == null)
            return;
        m_targetField = target;
        Vector2 worldPosition = target.WorldPosition;
        m_hammerContainer.transform.position = worldPosition;
        m_hammerContainer.SetActive(true);

        if (m_orbMarker != null)
        {
            m_orbMarker.transform.position = worldPosition;
            m_orbMarker.gameObject.SetActive(true);
        }

        if (m_shockwaveMarker != null)
        {
            // The shockwave marker is only moved here and stays hidden until the "shockwave"
            // event.
            m_shockwaveMarker.transform.position = worldPosition;
        }

        AudioManager.PlayOnce(m_powerUpSound);
    }

    private void PerformHit()
    {
        // The hit, with true passed, is scheduled through the board with a zero delay instead of
        // being called directly.
        M3_Board.Instance.StartDelayedAction(0, () => m_targetField.Hit(true), this);
        // Neighbouring fields without an orb map to null and are skipped below.
        IEnumerable<M3_OrbView> neighbours = M3_Utils.M3_Helpers.Neighbours8(m_targetField).Select(x => x.Orb?.View);
        foreach (M3_OrbView orbView in neighbours)
        {
            if (orbView != null)
                orbView.AnimateForceFromSource(m_targetField.WorldPosition, m_force, m_forceDelay,
                    m_neighboursForceDuration);
        }
    }

    void AnimationComplete()
    {
        m_hammerContainer.SetActive(false);
        MetaTool metaPowerUp = GetObject();
        if (metaPowerUp == null)
        {
            return;
        }

        metaPowerUp.GetController<ToolsController>()?.NotifyAnimationComplete();
    }
}
