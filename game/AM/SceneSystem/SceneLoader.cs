/*
 * Runs scene switches as one coroutine per loader. A switch request records a target scene path,
 * additive scene paths, a context and a priority, and starts HandleSwitchScene unless a sequence
 * is already running. Each pass of that coroutine notifies unloading handlers and waits for
 * unloading elements. It then loads the target scene in single mode, then any additive scenes,
 * waits for loading elements and notifies loaded handlers, reporting progress through overridable
 * hooks. Requests that arrive mid-switch overwrite the target and are picked up by a later pass or
 * a restarted coroutine. Scene objects take part by implementing the four interfaces, which are
 * found by scanning every active component.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using DG.Tweening;

namespace AM.SceneSystem
{
    /// <summary>
    /// Implementing components get OnSceneLoaded at the end of each pass, once scene elements have
    /// finished loading, including the initial load.
    /// </summary>
    public interface ISceneLoadedHandler
    {
        void OnSceneLoaded();
    }

    /// <summary>
    /// Called on each implementing component at the start of a switch pass, before the loader waits
    /// on ISceneUnloadingElement; it is not called on the initial load.
    /// </summary>
    public interface ISceneUnloadingHandler
    {
        void OnSceneUnloading();
    }

    /// <summary>
    /// While any component returns true, the loader stays in WaitingForSceneElements and polls
    /// again each frame.
    /// </summary>
    public interface ISceneLoadingElement
    {
        bool IsLoading();
    }

    /// <summary>
    /// Polled each frame after the unloading handlers run; the target scene load does not start
    /// while any component returns true.
    /// </summary>
    public interface ISceneUnloadingElement
    {
        bool IsUnloading();
    }

    /// <summary>
    /// Steps of a running sequence; the State property is null when no sequence runs.
    /// </summary>
    public enum LoadingState
    {
        Initializing,
        LoadingScene,
        WaitingForSceneElements,
        Finalizing,
        WaitingForContinue,

        // The loading screen is up and the loader waits for the scene elements (ISceneLoadingElement).
        Shown = WaitingForSceneElements
    }

    /// <summary>
    /// Looked up by exact SceneName when switching by name; AdditiveScenes holds scene names, which
    /// are resolved to build paths and loaded after the main scene.
    /// </summary>
    [Serializable]
    public struct SceneMetadata
    {
        public string SceneName;
        public string[] AdditiveScenes;
    }

    /// <summary>
    /// The self-referencing generic gives each concrete loader its own closed type, and so its own
    /// copy of the static events.
    /// </summary>
    public class SceneLoader<T> : Singleton<T> where T : SceneLoader<T>
    {
        #region Serialized Members
        /// <summary>
        /// When set, initialization runs the loading sequence for the scenes already loaded,
        /// without switching, so loading elements and loaded handlers still get their pass.
        /// </summary>
        [HeaderAttribute("Metadata")]
        [SerializeField] private bool m_loadingOnInitialize = true;
        [SerializeField] private SceneMetadata[] m_scenesMetadata;
        /// <summary>
        /// Minimum seconds of unscaled time for a sequence; for example, with 2.0 and a load
        /// finished after 0.5 s, the sequence waits another 1.5 s before OnHideLoading.
        /// </summary>
        [SerializeField] private float m_minLoadingTime = 2.0f;

        /// <summary>
        /// Unscaled time at which the current sequence began, set right after BeginLoading fires.
        /// </summary>
        private float m_startLoadingTime;
        #endregion

        #region Private Members
        /// <summary>
        /// Count of outstanding blocks from BlockAdditiveScenesLoading; additive scenes wait while
        /// it is above zero.
        /// </summary>
        private int m_additiveScenesLoadingBlocks = 0;
        /// <summary>
        /// Incremented for each accepted request; a switch pass compares it with its snapshot to
        /// tell whether a newer request arrived while it ran.
        /// </summary>
        private int m_switchRequestId = 0;
        #endregion

        #region Properties
        public bool IsLoading { get; private set; }

        public bool IsSwitching { get; private set; }

        /// <summary>
        /// Context of the last completed switch, set even when a newer request is still pending.
        /// </summary>
        public object Context { get; private set; }

        /// <summary>
        /// Int32.MinValue means nothing is pending, so a request with any other priority is
        /// accepted.
        /// </summary>
        public int TargetPriority { get; private set; }

        public string TargetSceneName { get; private set; }

        public string TargetScenePath { get; private set; }

        public object TargetContext { get; private set; }

        public string[] TargetAdditiveScenePaths { get; private set; }

        public string CurrentSceneName => SceneManager.GetActiveScene().name;

        public string CurrentScenePath => SceneManager.GetActiveScene().path;

        /// <summary>
        /// A request is pending while TargetSceneName is set; it is cleared only after a switch
        /// completes with no newer request.
        /// </summary>
        public bool SwitchPending => !(string.IsNullOrEmpty(TargetSceneName));
        #endregion

        #region Events
        /// <summary>
        /// Static, so shared by every instance of the same closed SceneLoader&lt;T&gt; type.
        /// </summary>
        public static event Action BeginLoading;
        
        public static event Action EndLoading;
        
        public static event Action AfterLoadOnce;
        #endregion

        #region Public
        /// <summary>
        /// Returns a handle whose disposal removes this block; several blocks may overlap, and the
        /// main scene still loads while blocked.
        /// </summary>
        public IDisposable BlockAdditiveScenesLoading()
        {
            m_additiveScenesLoadingBlocks++;

            return new DisposableAction(() =>
            {
                m_additiveScenesLoadingBlocks--;
            });
        }
        #endregion

        #region Protected
        /// <summary>
        /// Each assignment, even of the same value, calls OnLoadingStateChanged.
        /// </summary>
        public System.Nullable<LoadingState> State
        {
            get { return m_loadingState; }
            
            private set
            {
                m_loadingState = value;
                OnLoadingStateChanged();
            }
        }

        protected void SwitchToSceneByName(string sceneName, int priority, object context = null, string[] additiveSceneNamesOverride = null)
        {
            var _targetPath = ResolveScenePathFromName(sceneName);

            if (_targetPath == null)
            {
                throw new ArgumentException("Unable to resolve scene '" + sceneName + "' path!");
            }

            // FirstOrDefault over a struct array yields a default struct when no entry matches,
            // and its null AdditiveScenes means no additive scenes; an override, even an empty
            // array, replaces the metadata.
            var _additiveSceneNames = additiveSceneNamesOverride ?? m_scenesMetadata?.FirstOrDefault((data) => data.SceneName == sceneName).AdditiveScenes;

            // Any unresolved additive name throws here, before the target state is changed.
            string[] _additiveScenesPaths = _additiveSceneNames != null ? _additiveSceneNames.Select((name) =>
            {
                var result = ResolveScenePathFromName(name);

                if (result == null)
                {
                    throw new ArgumentException("Unable to resolve additive scene '" + name + "' path!");
                }
                return result;
            }
            ).ToArray() : null;

            SwitchToSceneByPath(_targetPath, priority, context, _additiveScenesPaths);
        }

        protected void SwitchToSceneByPath(string scenePath, int priority, object context = null, string[] additiveScenePaths = null)
        {
            // With priority 5 pending, a request of 3 is dropped silently, a request of 5 logs a
            // warning and replaces it, and a request of 7 replaces it.
            if (TargetPriority == priority)
            {                
                Development.LogWarning("SwitchTo invoked with same priorities!", this);
            }
            else if (TargetPriority > priority)
            {
                return;
            }

            TargetPriority = priority;

            TargetSceneName = Path.GetFileNameWithoutExtension(scenePath);
            TargetScenePath = scenePath;
            TargetContext = context;
            TargetAdditiveScenePaths = additiveScenePaths;
            m_switchRequestId++;

            // While loading, no second coroutine starts: the running one sees SwitchPending and
            // takes the new target on its next pass, or restarts itself at the end.
            if (!IsLoading)
            {
                StartCoroutine(HandleSwitchScene());
            }
        }

        protected virtual void OnShowLoading()
        {
        }

        protected virtual void OnHideLoading()
        {
        }

        protected virtual void OnProgress(float progress)
        {
        }

        /// <summary>
        /// Returning null skips the wait; a non-null enumerator is yielded before the target scene
        /// starts loading.
        /// </summary>
        protected virtual IEnumerator OnWillSwitch(string fromScenePath, string toScenePath, string[] additiveScenes)
        {
            return null;
        }

        protected virtual IEnumerator OnDidSwitch(string fromScenePath, string toScenePath)
        {
            return null;
        }

        /// <summary>
        /// Returning non-null puts State in WaitingForContinue until the enumerator finishes.
        /// </summary>
        protected virtual IEnumerator WaitForContinue()
        {
            return null;
        }

        protected virtual IEnumerator OnAfterLoad()
        {
            return null;
        }

        /// <summary>
        /// Returns the first build-settings scene whose file name without extension equals
        /// sceneName, compared case-sensitively, e.g. Assets/Scenes/Menu.unity for Menu; returns
        /// null when none matches.
        /// </summary>
        protected virtual string ResolveScenePathFromName(string sceneName)
        {
            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
                if (Path.GetFileNameWithoutExtension(scenePath) == sceneName)
                {
                    return scenePath;
                }
            }

            return null;
        }
        #endregion

        #region Engine
        protected override void OnAfterInitialize()
        {
            base.OnAfterInitialize();
            // Starts with nothing pending, so the first switch of any priority above
            // Int32.MinValue is accepted.
            TargetPriority = Int32.MinValue;

            if (m_loadingOnInitialize)
            {
                // The initial load skips unloading and scene loading, and only waits for the
                // elements of the scenes already loaded.
                StartCoroutine(HandleSwitchScene(true));
            }
        }

        protected override IEnumerator OnRestart(RestartMode mode)
        {
            if (IsLoading)
            {
                // Makes the restart wait until the current loading sequence has ended.
                return new WaitUntil(() => !IsLoading);
            }
            else
            {
                return null;
            }
        }
        #endregion
        
        #region Internal
        protected virtual void OnLoadingStateChanged()
        {
        }

        /// <summary>
        /// Loops while a request is pending, one switch per pass, so requests that arrive during a
        /// pass get a further pass. Progress runs 0, 0.15, 0.45, 0.6, then additive progress, 0.7,
        /// 0.85 rising toward 1.0 while waiting for elements, then 0.95 and 1.0.
        /// </summary>
        private IEnumerator HandleSwitchScene(bool initialLoad = false)
        {
            var totalSwitchWatch = Stopwatch.StartNew();

            Development.Log("Begining switch sequence", this);
            Development.Log(string.Format("Realtime since startup: {0}", Time.realtimeSinceStartup));

            IsLoading = true;
            State = LoadingState.Initializing;

            BeginLoading?.Invoke();
            m_startLoadingTime = Time.unscaledTime;

            OnShowLoading();

            // Lets the loading screen shown by OnShowLoading render before any work starts.
            yield return new WaitForEndOfFrame();

            /* LoadingOrderState */
            while ((SwitchPending | initialLoad) && Operational)
            {
                if (!initialLoad)
                {
                    /* UnloadingState */
                    var scenesUnloadingWatch = Stopwatch.StartNew();

                    Development.Log("Notify ISceneUnloadingHandlers", this);
                    NotifySceneUnloadingHandlers();
                    OnProgress(0.0f);
                    yield return new WaitForEndOfFrame();
                    OnProgress(0.15f);

                    while (AreSceneElementsUnloading())
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    // Leaving here keeps the target pending, since it is only cleared after a
                    // completed switch.
                    if (!Operational)
                    {
                        break;
                    }

                    // Snapshots the target so that requests arriving during the waits below do not
                    // change this pass; the request id later decides whether to clear the target.
                    var _fromScenePath = CurrentScenePath;
                    var _toScenePath = TargetScenePath;
                    var _additiveScenes = TargetAdditiveScenePaths;
                    var _context = TargetContext;
                    var _requestId = m_switchRequestId;

                    IsSwitching = true;
                    
                    Development.LogFormat("Will switch from '{0}' to '{1}'", _fromScenePath, _toScenePath);
                    OnProgress(0.45f);

                    {
                        var result = OnWillSwitch(_fromScenePath, _toScenePath, _additiveScenes);
                        if (result != null)
                        {
                            yield return result;
                        }
                    }
                
                    State = LoadingState.LoadingScene;

                    Development.Log(string.Format("Unloading elements time: {0:c}", scenesUnloadingWatch.Elapsed));
                    scenesUnloadingWatch.Restart();
                
                    // Identities of the scenes loaded before the switch; loading in single mode
                    // replaces them.
                    var scenesToUnload = GetScenes().Select(_scene => _scene.GetHashCode()).ToArray();

                    int additiveArrayLength = _additiveScenes == null ? 0 : _additiveScenes.Count();
                    int scenesCount = 1 + additiveArrayLength;
                
                    var loadOperation = LoadSceneAsync(_toScenePath);

                    // Waits both for the load operation and for every previously loaded scene to
                    // be gone.
                    while (!loadOperation.isDone || GetScenes().Select(_scene => _scene.GetHashCode()).Any(_currentlyLoadedScene => scenesToUnload.Contains(_currentlyLoadedScene)))
                    {
                        yield return null;
                    }

                    OnProgress(0.6f);

                    /* Wait for additive scenes load blocks */
                    if (m_additiveScenesLoadingBlocks > 0)
                    {
                        Development.LogFormat("Waiting for additive scenes load blocks");
                        // Rechecked each frame; a block taken after the check passes does not stop
                        // the additive loads.
                        yield return new WaitUntil(() =>
                        {
                            return m_additiveScenesLoadingBlocks <= 0;
                        });
                        Development.LogFormat("Continuing after additive scenes load blocks");
                    }

                    if (_additiveScenes != null)
                    {
                        var additiveSceneLoadOperations = new List<AsyncOperation>();
                        
                        // All additive loads start at once and run in parallel.
                        additiveSceneLoadOperations.AddRange(System.Linq.Enumerable.Select(_additiveScenes, this.LoadSceneAdditiveAsync));
                        
                        while (System.Linq.Enumerable.Any(additiveSceneLoadOperations, (AsyncOperation operation) => !operation.isDone))
                        {
                            // Two additive scenes give scenesCount 3; progresses of 0.5 and 0.9
                            // report (1 + 1.4) / 3 = 0.8.
                            var singleSceneLoadProgress = additiveSceneLoadOperations.Sum((AsyncOperation operation) => operation.progress);
                        
                            // Adding +1 cause first scene is loaded already
                            OnProgress((float)(1 + singleSceneLoadProgress) / scenesCount);


                            yield return null;
                        }
                        additiveSceneLoadOperations = null;
                    }

                    Development.LogFormat("Did switch from '{0}' to '{1}'", _fromScenePath, _toScenePath);
                    OnProgress(0.7f);

                    {
                        var result = OnDidSwitch(_fromScenePath, _toScenePath);
                        if (result != null)
                        {
                            yield return result;
                        }
                    }

                    // The target is cleared only after OnDidSwitch, and only when no newer request
                    // arrived during this switch; a newer request stays pending for the next pass.
                    Context = _context;
                    if (m_switchRequestId == _requestId)
                    {
                        TargetPriority = Int32.MinValue;
                        TargetContext = null;
                        TargetSceneName = null;
                        TargetAdditiveScenePaths = null;
                    }

                    IsSwitching = false;

                    Development.Log(string.Format("Scene {0} load time: {1:c}", _toScenePath, scenesUnloadingWatch.Elapsed));
                    scenesUnloadingWatch.Stop();

                    yield return new WaitForEndOfFrame();
                }

                /* WaitForSceneElements State */

                initialLoad = false;

                if (!Operational)
                {
                    break;
                }

                State = LoadingState.WaitingForSceneElements;

                OnProgress(0.85f);
                // Moves progress from 0.85 to 1.0 over two seconds of unscaled time, whatever time
                // the elements take.
                var progressTween = DOVirtual.Float(0.0f, 1.0f, 2.0f, (value) =>
                    {
                        OnProgress(0.85f + Mathf.Lerp(0.0f, 0.15f, value));
                    }).SetUpdate(isIndependentUpdate: true);

                while (AreSceneElementsLoading()) { yield return new WaitForEndOfFrame(); }

                // Finishes the tween at its end value, so it no longer drives OnProgress after
                // this point.
                progressTween.Complete(true);

                if (!Operational)
                {
                    break;
                }

                Development.Log("Notify ISceneLoadedHandlers", this);
                NotifySceneLoadedHandlers();

                yield return new WaitForEndOfFrame();
            }

            // Reached when no request is pending, or when an Operational check broke out of the
            // loop.
            OnProgress(0.95f);

            {
                var result = WaitForContinue();
                if (result != null)
                {
                    State = LoadingState.WaitingForContinue;
                    yield return result;
                }
            }

            State = LoadingState.Finalizing;

            {
                var result = OnAfterLoad();
                if (result != null)
                {
                    yield return result;
                }
            }

            // Raised at the end of every sequence, including the initial one.
            AfterLoadOnce?.Invoke();
            OnProgress(1.0f);

            // Measured in unscaled time from BeginLoading, so the loading screen stays at least
            // m_minLoadingTime seconds even with timeScale at zero. The wait below uses
            // unscaled time as well.
            var loadingTime = Time.unscaledTime - m_startLoadingTime;
            if (loadingTime < m_minLoadingTime)
            {
                yield return new WaitForSecondsRealtime(m_minLoadingTime - loadingTime);
            }

            OnHideLoading();
            IsLoading = false;
            // Null marks that no sequence is running.
            State = null;

            EndLoading?.Invoke();

            Development.Log("End switch sequence", this);
            Development.Log(string.Format("Total switch time: {0:c}", totalSwitchWatch.Elapsed));
            totalSwitchWatch.Stop();

            // Picks up a request that arrived after the loop ended, such as one made during
            // WaitForContinue or OnAfterLoad.
            if (SwitchPending && !IsLoading && Operational)
            {
                StartCoroutine(HandleSwitchScene());
            }
        }

        private AsyncOperation LoadSceneAsync(string scenePath)
        {
            return SceneManager.LoadSceneAsync(scenePath);
        }

        private AsyncOperation LoadSceneAdditiveAsync(string scenePath)
        {
            return SceneManager.LoadSceneAsync(scenePath, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Lazy; each enumeration reads the current scene list.
        /// </summary>
        public static IEnumerable<Scene> GetScenes()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                yield return SceneManager.GetSceneAt(i);
            }
        }

        /// <summary>
        /// Calls IsLoading on every element, without stopping at the first true.
        /// </summary>
        private static bool AreSceneElementsLoading()
        {
            bool any = false;

            ForEachObject<ISceneLoadingElement>((o) =>
            {
                any |= o.IsLoading();
            });

            return any;
        }

        private static bool AreSceneElementsUnloading()
        {
            bool any = false;

            ForEachObject<ISceneUnloadingElement>((o) =>
            {
                any |= o.IsUnloading();
            });

            return any;
        }

        private static void NotifySceneLoadedHandlers()
        {
            ForEachObject<ISceneLoadedHandler>((o) => o.OnSceneLoaded());
        }

        private static void NotifySceneUnloadingHandlers()
        {
            ForEachObject<ISceneUnloadingHandler>((o) => o.OnSceneUnloading());
        }

        /// <summary>
        /// Scans every active Component returned by FindObjectsOfType and invokes the action on
        /// those implementing Interface. Returns whether any component was found, not whether any
        /// of them matched.
        /// </summary>
        private static bool ForEachObject<Interface>(Action<Interface> lambda) where Interface : class
        {
            var objects = (UnityEngine.Object.FindObjectsOfType<Component>());

            foreach (var obj in objects)
            {
                Interface o = obj as Interface;

                if (o != null)
                {
                    lambda(o);
                }
            }

            return objects.Length > 0;
        }
        #endregion

        #region Development
        [DevelopmentChannel("SceneLoader", Color = "teal")]
        protected class Development : DevelopmentBase<Development>
        {
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Backing field for State; null outside a loading sequence.
        /// </summary>
        private LoadingState? m_loadingState;
        #endregion
    }
}
