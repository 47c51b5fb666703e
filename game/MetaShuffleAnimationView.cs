/*
 * Plays the shuffle power-up over the match-3 board and reshuffles at the animation's cue. Each
 * tool use reported by the ToolsController starts a coroutine that stops hints, attaches pooled
 * particle effects to the shuffle orbs and shows the cube container. It then waits on two flags
 * set by animation events: "shuffle" triggers the board reshuffle, and "end" lets it return the
 * effects, hide the container and notify the controller.
 */
using System.Collections;
using System.Linq;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using MetaModel;
using Unity.Linq;
using UniRx;
using UnityEngine;
using Utils;

public class MetaShuffleAnimationView : MetaView<MetaShuffleTool>
{
    private const string AnimationShuffleName = "shuffle";
    private const string AnimationEndName = "end";

    [SerializeField] private RectTransform m_cubeContainer;
    [SerializeField] private ObservableAnimationEvent m_observableEvent;
    [SerializeField] private AudioSample m_powerUpSound;
    [SerializeField] private ParticlePooledObject m_orbFx;

    private bool m_animCompleteFlag;
    private bool m_shuffleFlag;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        if (m_cubeContainer)
        {
            // The container is active for one frame and hidden on the next, so it stays hidden
            // until a shuffle plays.
            m_cubeContainer.SetActiveGameObject(true);
            Observable.NextFrame().Subscribe(_ =>
            {
                m_cubeContainer.SetActiveGameObject(false);
            });
        }
        if (m_observableEvent)
        {
            m_observableEvent.AnimationEventAsObservable().Subscribe(HandleAnimationEvents).AddTo(this);
        }

        // If some orb fx pool exists, at least disable them all on start
        if (m_orbFx)
        {
            var orbFxPool = Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePool(m_orbFx);
            orbFxPool.EnsureCapacity(99, false);
            // The children are captured now, so the next-frame callback deactivates exactly the
            // objects that exist at this point.
            var orbFxPoolChildren = orbFxPool.gameObject.Children().ToArray();
            foreach (var child in orbFxPoolChildren) child.SetActive(true);
            Observable.NextFrame().Subscribe(_ =>
            {
                foreach (var child in orbFxPoolChildren) child.SetActive(false);
            });
        }

        var tool = GetObject();
        if (tool == null) return;
        var controller = tool.GetController<ToolsController>();
        if (controller == null) return;
        controller.OnToolUsed().Subscribe(_ =>
        {
            PlayAnimation();
        }).AddTo(this);
    }

    private void HandleAnimationEvents(string eventName)
    {
        if (eventName.Equals(AnimationEndName))
        {
            m_animCompleteFlag = true;
        }
        else if (eventName.Equals(AnimationShuffleName))
        {
            m_shuffleFlag = true;
        }
    }

    private void PlayAnimation()
    {
        if (m_cubeContainer == null)
        {
            return;
        }    
        StartCoroutine(ShufflePowerUpCoroutine());
    }

    /// <summary>
    /// Both flags are cleared first so that events from an earlier run cannot satisfy the waits
    /// below.
    /// </summary>
    IEnumerator ShufflePowerUpCoroutine()
    {
        m_shuffleFlag = false;
        m_animCompleteFlag = false;

        if (SceneSingleton<M3_Hint>.Instantiated)
        {
            // Asks the hint to stop and waits until it is no longer in progress before touching
            // the board.
            SceneSingleton<M3_Hint>.EarlyInstance.StopHint = true;
            yield return new WaitUntil(() => !SceneSingleton<M3_Hint>.EarlyInstance.InProgress);
        }
        
        // Show fx in all orbs
        if (M3_Board.Instance)
        {
            foreach (var orb in M3_Board.Instance.GetShuffleOrbs().ToList())
                Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePoolAndGet(m_orbFx, orb.View.gameObject.transform, false);
        }
        
        m_cubeContainer.SetActiveGameObject(true);
        AudioManager.PlayOnce(m_powerUpSound);

        // Waits for the "shuffle" event; if the animation never sends it, the coroutine keeps
        // waiting here.
        while (m_shuffleFlag == false)
        {
            yield return null;
        }

        var tool = GetObject();
        if (tool == null)
        {
            yield break;
        }
        
        // The reshuffle runs to completion with the tool's tutorial setup, which is then cleared
        // so it applies to this use only.
        yield return StartCoroutine(M3_Board.Instance.ForceReshuffleCoroutine(false, tool.TutorialDesireSetup));
        tool.TutorialDesireSetup = null;
        
        // The "end" event may already have arrived during the reshuffle; the flag keeps it from
        // being missed.
        while (m_animCompleteFlag == false)
        {
            yield return null;
        }

        // Returns every pooled orb effect, including those attached to orbs in this run.
        Pool<ParticlePooledObject, ParticlePool>.FindOrCreatePool(m_orbFx).ForceReturnAll();

        m_cubeContainer.SetActiveGameObject(false);
        
        var controller = tool.GetController<ToolsController>();
        controller?.NotifyAnimationComplete();
    }
}
