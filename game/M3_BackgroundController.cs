/*
 * Loads the match-3 background chosen for the current level, instantiates it under a root
 * transform and can play its intro timeline before freezing it into a static image. OnInitialize
 * picks the prefab through GetCurrentBackground, waits for the lazy asset handle and keeps it
 * until OnFinalize releases it. PlayInitialSequence needs that handle: it shows the dynamic group,
 * waits for the timeline to finish, renders the dynamic group once into a screen-sized
 * RenderTexture shown on a RawImage, then swaps to the static group. IsPlaying blocks overlapping
 * sequences.
 */
using System.Collections;
using System.Collections.Generic;
using AM;
using AM.BundleSystem;
using AM.LazySystem;
using AM.SceneSystem;
using Sirenix.OdinInspector;
using UniRx.Async;
using Unity.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class M3_BackgroundController : SceneSingleton<M3_BackgroundController>, ISceneLoadingElement
{
    /// <summary>
    /// Prefab picked by GetCurrentBackground, kept so its handle can be released through the same
    /// lazy asset.
    /// </summary>
    public LazyPrefab BackgroundPrefab { get; private set; }
    public LazyAsset<GameObject>.Handle BackgroundHandle { get; private set; }
    public PlayableDirector BackgroundPlayable { get; private set; }
    public bool IsPlaying { get; private set; }
    /// <summary>
    /// Snapshot of the dynamic group; replaced on each sequence, with the previous one released
    /// first.
    /// </summary>
    public RenderTexture BackgroundTexture { get; private set; }

    [SerializeField] RawImage m_backgroundImage;
    [SerializeField] Transform m_backgroundRoot;
    [SerializeField] Camera m_backgroundCaptureCamera;
    [SerializeField] LazyPrefab m_defaultBackground;
    [SerializeField] RenderTextureFormat m_textureFormat = RenderTextureFormat.RGB565;

    [Space(10), SerializeField] Transform m_dynamicGroup;
    [SerializeField] Transform m_staticGroup;
    
    protected override IEnumerator OnInitialize()
    {
        // Bundles must be ready before the lazy prefab can be acquired.
        yield return BundleManager.WaitUntilInitialized();
        BackgroundPrefab = GetCurrentBackground();
        LazyAsset<GameObject>.Handle handle = null;
        // Acquire fills the handle by ref; loading is polled one frame at a time below.
        BackgroundPrefab.Acquire(ref handle);
        while (!handle.Done) yield return null;

        // On a failed load BackgroundHandle stays null, so PlayInitialSequence refuses to run.
        if (handle.Asset == null)
        {
            Debug.LogError("Failed to load background for M3_BackgroundController!");
            yield break;
        }
        BackgroundHandle = handle;
        GameObject inst = Instantiate(handle.Asset, m_backgroundRoot);
        // The true argument also finds a director on an inactive child.
        BackgroundPlayable = inst.GetComponentInChildren<PlayableDirector>(true);
        if (BackgroundPlayable != null)
        {
            BackgroundPlayable.RebuildGraph();
        }

        if (m_backgroundCaptureCamera != null)
        {
            var cameraArea = m_backgroundCaptureCamera.GetComponent<OrthographicCameraVisibleArea>();
            if (cameraArea != null) cameraArea.UpdateSize();
        }
    }
    private LazyPrefab GetCurrentBackground()
    {
        // Source order: the scene loader's current context, or its target context while loading,
        // if it is a Match3LevelContext with a background; otherwise the current level's
        // background; otherwise m_defaultBackground.
        if (Singleton<SceneLoader>.Initialized && (Singleton<SceneLoader>.Instance.Context ?? Singleton<SceneLoader>.Instance.TargetContext) is Match3LevelContext ctx)
        {
            LazyPrefab lpref = ctx.background;
            if (lpref != null) return lpref;
        }
        var currentLevel = MetaMatch3Level.CurrentLevel;
        if(currentLevel == null) Debug.LogError("No M3 level for M3_BackgroundController!");

        LazyPrefab levelBackground = currentLevel != null ? currentLevel.Background : null;
        if (levelBackground == null)
        {
            if (m_defaultBackground == null)
            {
                Debug.LogError("No default background prefab for M3_BackgroundController!");
                return null;
            }
            levelBackground = m_defaultBackground;
        }
        return levelBackground;
    }
    public async UniTask PlayInitialSequence()
    {
        if (!SceneSingleton<M3_BackgroundController>.Initialized)
        {
            Debug.LogError("Can't play sequence - M3_BackgroundController not initialized!'");
            return;
        }
        if (IsPlaying)
        {
            Debug.LogError("Can't play another sequence while current is playing!'");
            return;
        }
        if (BackgroundHandle == null)
        {
            Debug.LogError("Can't play sequence - no loaded background prefab!'");
            return;
        }
        IsPlaying = true;

        // The action given here sets IsPlaying back to false when the block is left, including an
        // early exit from an awaited step.
        using (new DisposableAction(() => IsPlaying = false))
        {
            Utils.Helpers.SetActiveGameObject(m_staticGroup, false);
            Utils.Helpers.SetActiveGameObject(m_dynamicGroup, true);

            PlayableDirector playable = BackgroundPlayable;
            if (playable == null)
            {
                Debug.LogWarning($"No playable director in background prefab! Skipping to static background right away.");
            }
            else
            {
                playable.time = 0;
                playable.Play();

                // Gives the director one Update before its time and state are polled, and the wait
                // also ends if playback stops early.
                await UniTask.Yield(PlayerLoopTiming.Update);
                await UniTask.WaitUntil(() => playable.time >= playable.duration || playable.state != PlayState.Playing);
            }
            if (BackgroundTexture != null)
            {
                BackgroundTexture.Release();
            }
            //Create temp background
            //+ render camera
            //+ apply texture to RawImage on canvas
            //+ disable camera & new bg

            BackgroundTexture = new RenderTexture(Screen.width, Screen.height, 0, m_textureFormat)
            {
                useMipMap = false,
                antiAliasing = 1, //NO MSAA!
            };
            var descendants = m_dynamicGroup.gameObject.Descendants();
            var layer = m_dynamicGroup.gameObject.layer;
            // Moves every descendant onto the group's layer so the one-layer culling mask below
            // catches them all.
            foreach (var go in descendants)
            {
                go.layer = layer;
            }
            //Temporary Setup
            var targetTexture = m_backgroundCaptureCamera.targetTexture;
            var cullingMask = m_backgroundCaptureCamera.cullingMask;
            m_backgroundCaptureCamera.targetTexture = BackgroundTexture;
            // Limits the camera to that single layer; for layer 8 the mask is 1 << 8 = 256.
            m_backgroundCaptureCamera.cullingMask = 1 << layer;
            //Render once
            m_backgroundCaptureCamera.Render();
            //Apply texture to canvas
            m_backgroundImage.texture = BackgroundTexture;
            //Retore camera setup
            m_backgroundCaptureCamera.targetTexture = targetTexture;
            // The camera's previous target and mask are restored, so it renders as before after
            // the capture.
            m_backgroundCaptureCamera.cullingMask = cullingMask;
            //Switch bg
            Utils.Helpers.SetActiveGameObject(m_dynamicGroup, false);
            Utils.Helpers.SetActiveGameObject(m_staticGroup, true);
        }
    }
    [Button]
    void Play()
    {
        if (!Application.isPlaying) return;
        // Forget runs the sequence without awaiting it, so errors are not passed back to this
        // caller.
        PlayInitialSequence().Forget();
    }
    protected override void OnFinalize()
    {
        base.OnFinalize();
        var handle = BackgroundHandle;
        // Release takes the local copy by ref; BackgroundHandle itself is left unchanged.
        handle?.Lazy.Release(ref handle); // release handle
        if (BackgroundTexture != null)
        {
            BackgroundTexture.Release();
        }
    }

    /// <summary>
    /// Stays true until the singleton's initialization has completed.
    /// </summary>
    public bool IsLoading() => !SceneSingleton<M3_BackgroundController>.Initialized;
}
