/*
 * Runs the match-3 scene's interface: timelines that show and hide the board and panels, board
 * respawning, the dragon intro and idle animations, and a looping wave that draws attention to
 * tool buttons. Initialization first binds the level's meta object to every MetaContext under the
 * UI root, then rebuilds the three timeline graphs one frame apart before base initialization
 * finishes. Afterwards it waits for the match-3 event system and subscribes to it: five or fewer
 * moves left starts the tool wave, and the end of a game stops it. OnFinalize unsubscribes only if
 * the event system is initialized.
 */
using System;
using System.Linq;
using AM;
using AM.MetaSystem;
using DG.Tweening;
using MetaModel;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Playables;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Unity.Linq;
using Utils;

#pragma warning disable 0649
using Debug = UnityEngine.Debug;

public class M3_InterfaceController : SceneSingleton<M3_InterfaceController>
{
    #region Properties

    [BoxGroup("Prefabs")]
    [SerializeField, Required] private M3_Board m_boardPrefab;

    [BoxGroup("Transforms")]
    [SerializeField, Required] private Transform m_boardRoot;
    [BoxGroup("Transforms")]
    [SerializeField, Required] private Transform m_uiRoot;
    #endregion

    #region Animations

    [BoxGroup("Animations")] [SerializeField, Required] PlayableDirector m_showBoardAndPanels;
    [BoxGroup("Animations")] [SerializeField, Required] PlayableDirector m_hideBoard;
    [BoxGroup("Animations")] [SerializeField, Required] PlayableDirector m_hidePanels;
    #endregion

    [BoxGroup("Tools")]
    [SerializeField, Required, CollectionNotNull]
    private MetaView[] m_toolViews;

    [BoxGroup("Tools")]
    [SerializeField] private bool m_exposureShakeSuggested = true;

    [BoxGroup("Tools")]
    [SerializeField] private float m_exposureShakeStrength = 60.0f;
    
    [BoxGroup("Tools")]
    [SerializeField] private int m_exposureShakeVibrato = 4;
    
    [BoxGroup("Tools")]
    [SerializeField] private float m_exposureShakeRandomness = 60.0f;

    [BoxGroup("Tools")]
    [SerializeField] private float m_loopInterval = 8.0f;

    [BoxGroup("Tools")]
    [SerializeField, Range(0.01f, 100.0f)]
    private float m_waveSpeed = 1.0f;

    private M3_DragonBoardView m_dragonView;
    private Tween m_toolExposureTween;

    #region Methods

    /// <summary>
    /// A killed tween reports inactive, so this turns false after StopToolExposureTweens as well as
    /// when no tween was ever built.
    /// </summary>
    private bool IsExposureTweenPlaying => m_toolExposureTween != null && m_toolExposureTween.IsActive();

    protected override System.Collections.IEnumerator OnInitialize()
    {
        // wait for scene loader to pass level context to the scene
        yield return SetLevelContextInUI();
        yield return null;

        m_showBoardAndPanels.RebuildGraph();
        yield return null;
        m_hideBoard.RebuildGraph();
        yield return null;
        m_hidePanels.RebuildGraph();

        yield return base.OnInitialize();
    }

    protected override void OnAfterInitialize()
    {
        base.OnAfterInitialize();

        StartCoroutine(SetupM3Events());
    }

    /// <summary>
    /// Polls once per frame until the event system is initialized, because subscribing earlier is
    /// not attempted.
    /// </summary>
    private System.Collections.IEnumerator SetupM3Events()
    {
        while (!M3_EventSystem.Initialized)yield return null;
        M3_EventSystem.OnUserPerformedMove += OnUserPerformedMove;
        M3_EventSystem.OnGameFinished += OnGameFinished;
    }

    protected override void OnFinalize()
    {
        if (M3_EventSystem.Initialized)
        {
            M3_EventSystem.OnUserPerformedMove -= OnUserPerformedMove;
            M3_EventSystem.OnGameFinished -= OnGameFinished;
        }
    }

    private void OnGameFinished(bool win, bool finalCascade)
    {
        StopToolExposureTweens();
    }

    private void OnUserPerformedMove(int movesleft)
    {
        // The playing check stops each later move at five or fewer from rebuilding and restarting
        // the wave.
        if(movesleft <= 5 && !IsExposureTweenPlaying)
        {
            StartToolExposureTween();
        }
    }

    private System.Collections.IEnumerator SetLevelContextInUI()
    {
        if(SceneLoader.Instantiated && m_uiRoot != null)
        {
            yield return SceneLoader.WaitUntilInitialized();
            // The active Context is preferred; TargetContext is used only when Context is not a
            // Match3LevelContext.
            var l_levelContext = SceneLoader.Instance.Context as Match3LevelContext ??
                                 SceneLoader.Instance.TargetContext as Match3LevelContext;
            if (l_levelContext != null && l_levelContext.metaLevel != null)
            {
                // DescendantsAndSelf includes the UI root itself, so a MetaContext on the root is
                // bound too.
                m_uiRoot.gameObject.DescendantsAndSelf().OfComponent<MetaContext>()
                    .ForEach(c => c.SetObject(l_levelContext.metaLevel));
            }
        }
    }

    public async UniTask HideBoard(bool instant)
    {
        await PlayTimeline(m_hideBoard, instant);
    }

    /// <summary>
    /// The board is deactivated only after the hide timeline has finished, or right away in instant
    /// mode.
    /// </summary>
    public async UniTask HideAndDisableBoard(bool instant = false)
    {
        await PlayTimeline(m_hideBoard, instant);
        m_boardRoot.SetActiveGameObject(false);
    }

    public async UniTask HidePanels(bool instant)
    {
        await PlayTimeline(m_hidePanels, instant);
    }

    /// <summary>
    /// Both roots are activated before playing, so the objects the timeline animates are active
    /// while it runs.
    /// </summary>
    public async UniTask ShowBoardAndPanels(bool instant)
    {
        m_boardRoot.SetActiveGameObject(true);
        m_uiRoot.SetActiveGameObject(true);

        await PlayTimeline(m_showBoardAndPanels, instant);
    }

    /// <summary>
    /// Instant mode poses the director at time 1 with a single Evaluate and no playback. Otherwise
    /// it plays from 0 and checks once per Update until the director leaves the Playing state.
    /// </summary>
    private async UniTask PlayTimeline(PlayableDirector director, bool instant)
    {
        if (instant)
        {
            director.time = 1;
            director.Evaluate();
        }
        else
        {
            director.time = 0;
            director.Play();
            await UniTask.WaitWhile( () => director.state == PlayState.Playing, PlayerLoopTiming.Update );
        }
    }

    /// <summary>
    /// Every existing child of the board root is destroyed before a fresh board prefab is
    /// instantiated under it, keeping the prefab's world position.
    /// </summary>
    public void SpawnNewBoard()
    {
        m_boardRoot.gameObject.Children().Destroy(false, false);
        Instantiate( m_boardPrefab, m_boardRoot, true);
    }

    #endregion

    #region Interface

    /// <summary>
    /// The dragon view is looked up once and cached. The returned task completes on the first Intro
    /// end reported after the intro starts.
    /// </summary>
    public async UniTask ShowDragon()
    {
        if (m_dragonView == null)
        {
            m_dragonView = GetComponentInChildren<M3_DragonBoardView>();
            if (m_dragonView == null)
            {
                Debug.LogError("No M3_DragonBoardView component in M3 UI!");
                return;
            }
        }
        m_dragonView.DragonParent.SetActiveGameObject(true);

        m_dragonView.PlayDragonAnim(M3_DragonBoardView.DragonAnimationType.Intro);
        await m_dragonView.OnAnimationEnd
            .Where( t => t == M3_DragonBoardView.DragonAnimationType.Intro )
            .First();
    }

    public async UniTask PlayIdleDragonAnim()
    {
        if (m_dragonView == null)
        {
            m_dragonView = GetComponentInChildren<M3_DragonBoardView>();
            if (m_dragonView == null || m_dragonView.DragonParent == null)
            {
                Debug.LogError("No M3_DragonBoardView component in M3 UI!");
                return;
            }
        }

        // An inactive dragon is activated and given one Update before the idle animation is
        // requested.
        if (!m_dragonView.DragonParent.gameObject.activeSelf)
        {
            m_dragonView.DragonParent.SetActiveGameObject(true);
            await UniTask.Yield(PlayerLoopTiming.Update);
        }

        m_dragonView.PlayDragonAnim(M3_DragonBoardView.DragonAnimationType.Idle);
        // Waits for an Intro end: the idle animation's end is reported as Intro.
        await m_dragonView.OnAnimationEnd 
            .Where( t => t == M3_DragonBoardView.DragonAnimationType.Intro )
            .First();
    }

    /// <summary>
    /// Builds one looping parent sequence that holds a sub-sequence per tool. Each tool dips to
    /// 0.85, grows to 1.25, then settles at 1. Those steps take 0.25, 1 and 0.25 times m_waveSpeed,
    /// so a larger value slows the wave: at 2, one pass per tool lasts 3 seconds. It throws if the
    /// array is empty or has a null entry.
    /// </summary>
    [Button]
    public void StartToolExposureTween()
    {
        if (m_toolViews == null || m_toolViews.Length == 0 || m_toolViews.Any(t => t == null))
        {
            throw new ArgumentNullException(nameof(m_toolViews));
        }

        var l_suggestedTool = MetaMatch3Level.CurrentLevel?.SuggestedPowerUp as MetaTool;

        // Stopping first keeps only one wave alive and resets the tools' scale and rotation before
        // the new loop starts.
        StopToolExposureTweens();

        var l_loopSequence = DOTween.Sequence();
        for (var i = 0; i < m_toolViews.Length; i++)
        {
            if (m_toolViews[i] == null)continue;
            var l_toolTransform = m_toolViews[i].transform;
            if (l_toolTransform == null)continue;
            
            var l_tool = m_toolViews[i].Context.GetObject() as MetaTool;
            if (l_tool == null)
            {
                Debug.LogWarning("Tool exposure tween setup: meta view has no tool!");
                continue;
            }

            var l_seq = DOTween.Sequence();
            l_seq.SetDelay(i * 0.25f);
            l_seq.Append(l_toolTransform.DOScale(0.85f, 0.25f * m_waveSpeed));
            l_seq.Append(l_toolTransform.DOScale(1.25f, 1.0f * m_waveSpeed));

            // Only the level's suggested tool shakes, in parallel with its grow step. The
            // transform id lets DOTween.Kill on that transform find the shake.
            if (m_exposureShakeSuggested && l_tool != null && l_tool == l_suggestedTool)
            {
                l_seq.Join(
                    l_toolTransform.DOShakeRotation(1.0f * m_waveSpeed, m_exposureShakeStrength, m_exposureShakeVibrato,
                        m_exposureShakeRandomness).SetId(l_toolTransform));
            }

            l_seq.Append(l_toolTransform.DOScale(1.0f, 0.25f * m_waveSpeed));

            l_loopSequence.Join(l_seq);
        }

        // After all tool sequences, the loop waits m_loopInterval seconds and then restarts
        // forever (-1 loops).
        l_loopSequence.AppendInterval(m_loopInterval);
        l_loopSequence.SetLoops(-1, LoopType.Restart);

        m_toolExposureTween = l_loopSequence;
    }

    [Button]
    public void StopToolExposureTweens()
    {
        // Kill(true) completes the tween before killing it, so targets jump to their final values
        // before the explicit reset below.
        m_toolExposureTween?.Kill(true);
        m_toolExposureTween = null;

        for (var i = 0; i < m_toolViews.Length; i++)
        {
            var l_toolView = m_toolViews[i];
            if (l_toolView == null) continue;
            var l_toolTransform = l_toolView.transform;

            // This kills every tween targeting or identified by the transform, including scale
            // tweens started elsewhere, then forces scale 1 and no rotation.
            DOTween.Kill(l_toolTransform, true);
            l_toolTransform.localScale = Vector3.one;
            l_toolTransform.localRotation = Quaternion.identity;
        }
    }
    #endregion
}
