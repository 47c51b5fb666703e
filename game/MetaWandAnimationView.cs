/*
 * Plays the wand power-up and accepts only wand tools. Each use reported by the ToolsController
 * carries a target field: the view shows the wand container, marks the target and plays a sound.
 * The "kaboom" animation event then hits every non-busy orb of the target orb's color with
 * staggered timing, each with its own aim-ray coroutine and pooled explosion. The "end" event
 * hides the visuals and notifies the controller. The target field is kept between PlayAnimation
 * and PerformHit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using DG.Tweening;
using MetaModel;
using UniRx;
using UnityEngine;
using Utils;

public class MetaWandAnimationView : MetaView<MetaTool>
{
    private const string TargetHitAnimationName = "kaboom";
    private const string AnimationEndName = "end";

    [Header("Orb animation parameters")]
    [SerializeField] private float m_initialDelay = 0.8f;
    [SerializeField] private float m_duration = 0.8f;
    [SerializeField] private float m_interval = 0.15f;

    [SerializeField] private ObservableAnimationEvent m_observableEvent;
    [SerializeField] private ParticleSystem m_orbMarker;
    [SerializeField] private AudioSample m_powerUpSound;
    [SerializeField] private AudioSample m_targetHitSound;
    [SerializeField] private GameObject m_wandContainer;
    [SerializeField] private Transform m_fxSpawnPoint;

    [Header("FX")]
    [SerializeField] private ParticlePooledObject m_explosionFX;
    [SerializeField] private GameObject m_aimTargetFX;
    

    private M3_Field m_targetField;

    public override bool AcceptsObject(MetaObject value) => value is MetaTool tool && tool.Type == MetaResourceType.Wand;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        Helpers.SetActive(m_wandContainer, false);
        if (m_observableEvent)
        {
            m_observableEvent.AnimationEventAsObservable().Subscribe(HandleAnimationEvents).AddTo(this);
        }
        
        // At least disable fx prefab for this powerup if exists
        if (m_explosionFX)
            Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePool(m_explosionFX).EnsureCapacity(15, false);
        
        var tool = GetObject();
        if (tool == null) return;
        var controller = tool.GetController<ToolsController>();
        if (controller == null) return;
        controller.OnToolUsed().Subscribe(PlayAnimation).AddTo(this);
    }

    private void HandleAnimationEvents(string eventName)
    {
        if (eventName.Equals(AnimationEndName))
        {
            AnimationComplete();
        }
        else if (eventName.Equals(TargetHitAnimationName))
        {
            PerformHit();
        }
    }

    private void PlayAnimation(M3_Field field)
    {
        if (m_wandContainer == null)
        {
            return;
        }

        // Remembered for PerformHit, which runs later on the "kaboom" event; the container itself
        // is reset to the world origin.
        m_targetField = field;
        var position = field.WorldPosition;
        m_wandContainer.transform.position = Vector3.zero;
        
        Helpers.SetActive(m_wandContainer, true);
        if (m_orbMarker != null)
        {
            m_orbMarker.transform.position = position;
            m_orbMarker.gameObject.SetActive(true);
        }
        AudioManager.PlayOnce(m_powerUpSound);
    }


    /// <summary>
    /// Performs an "AoE damage" to all orbs of the target's color.
    /// </summary>
    void PerformHit()
    {
        // A missing tool or an empty target field ends the animation at once, so the controller is
        // still notified.
        var tool = GetObject();
        var orb = m_targetField.Orb;
        if (tool == null || orb == null) {
            AnimationComplete();
            return;
        }
        
        float time = m_duration;
        // With the defaults (delay 0.8, duration 0.8, interval 0.15), the first orb is hit after
        // 1.6 s, the second after 1.75 s and the third after 1.9 s.
        float delay = m_initialDelay;

        var board = M3_Board.Instance;
        List<M3_Field> fieldArray = board.GetFieldList();
        // The orb list is built before the loop, so hits fired inside it do not change which orbs
        // are visited; the target orb matches its own color and is included unless it is busy.
        foreach (var targetOrb in fieldArray.Where(field => field.Orb != null && field.Orb.Color == orb.Color && !field.Orb.Busy).Select(field => field.Orb).ToList())
        {
            // Listeners are told about each orb before it is pulsed, frozen and hit.
            board.EventSystem.InvokeOnBeforeHitFromTool(targetOrb, m_targetField, tool);
            targetOrb?.View?.PulseAnimation();
            StartCoroutine(AimTargetSFX(targetOrb.Position, time, delay));
            targetOrb.FreezeAndHit(time + delay, true);
            delay += m_interval;
        }
    }

    /// <summary>
    /// After the orb's delay, flies an aim ray from m_fxSpawnPoint to the orb, with X and Y eased
    /// separately so that Y finishes at 80% of the duration. After a further time seconds it places
    /// a pooled explosion at the orb and destroys the ray half a second later.
    /// </summary>
    private IEnumerator AimTargetSFX(Vector2 position, float time, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (m_fxSpawnPoint == null)
        {
            yield break;
        }
        var rayAnim = Instantiate(m_aimTargetFX);
        rayAnim.transform.position = m_fxSpawnPoint.position;
        rayAnim.transform.DOMoveX(position.x, m_duration).SetEase(Ease.InOutExpo);
        rayAnim.transform.DOMoveY(position.y, m_duration * 0.8f).SetEase(Ease.InBounce);
        M3_LowPriorityAudio.TryPlayOnce(m_targetHitSound);
        rayAnim.gameObject.SetActive(true);
        yield return new WaitForSeconds(time);
        if (m_explosionFX)
        {
            Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePoolAndGet(m_explosionFX, transform, false).transform.position = position; // Assign position first
        }
        yield return new WaitForSeconds(0.5f);
        rayAnim.DestroySelf();
    }

    /// <summary>
    /// Reached from the "end" event or from an aborted hit; it hides the wand and the marker, then
    /// notifies the controller if the tool still exists.
    /// </summary>
    void AnimationComplete()
    {
        Helpers.SetActive(m_wandContainer, false);
        if (m_orbMarker)
        {
            m_orbMarker.gameObject.SetActive(false);
        }
        var tool = GetObject();
        if (tool == null)
        {
            return;
        }
        var controller = tool.GetController<ToolsController>();
        controller?.NotifyAnimationComplete();
    }
}
