/*
 * Runs at most one app-wide restart at a time through a RestartController, which moves through
 * fixed phases. It raises OnWillRestart and waits for HoldCurrentScene locks. It then creates an
 * empty black RestartScene, unloads every other scene, raises OnRestart and waits for
 * HoldEmptyRestartScene locks. Finally it loads build scene 0, raises OnDidRestart and clears the
 * static controller. Listeners can call RestartLock during a phase to delay the next phase until
 * they dispose the returned handle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;


namespace AM
{
    public static class App
    {
        [DevelopmentChannel("App", Color = "white")]
        internal class Development : DevelopmentBase<Development> { }

        /// <summary>
        /// Non-null exactly while a restart is running. The completion callback passed in Restart
        /// sets it back to null after OnDidRestart.
        /// </summary>
        private static RestartController s_restartController;
        public static RestartMode RestartMode { get { return s_restartController?.Mode ?? RestartMode.None; } }

        public static event Action<RestartMode> OnWillRestart;
        public static event Action<RestartMode> OnRestart;
        public static event Action<RestartMode> OnDidRestart;

        /// <summary>
        /// A lock created inside an OnWillRestart handler is added before the controller counts the
        /// HoldCurrentScene locks, so that phase waits for it.
        /// </summary>
        public static IDisposable RestartLock(RestartLockType lockType = RestartLockType.HoldCurrentScene) {
            if (s_restartController == null) {
                throw new InvalidOperationException("Can't create RestartLock if not Restarting!");
            }
            return s_restartController.CreateLock(lockType);
        }

        /// <summary>
        /// A request with the same mode as the running restart is ignored, while a different mode
        /// throws. The reason is checked before logging and the mode after.
        /// </summary>
        public static void Restart(string reason, RestartMode mode = RestartMode.Soft) {
            if (string.IsNullOrEmpty(reason)) {
                throw new ArgumentException("reason can't be null or empty");
            }
            Development.Log($"App restart requested! Mode: {mode}, Reason: {reason}");
            
            if (mode == RestartMode.None) {
                throw new ArgumentException("RestartMode can't be None");
            }
            if (RestartMode != RestartMode.None) {
                if (RestartMode == mode) {
                    Development.Log("Already restarting with same mode");
                    return;
                }
                throw new InvalidOperationException($"Already restarting with mode {RestartMode}!");
            }
            
            Development.Log($"Starting restart! Mode: {mode}");
            // The controller is assigned before Invoke, so event handlers that call RestartLock or
            // read RestartMode during OnWillRestart already see it.
            s_restartController = new RestartController(mode, () => s_restartController = null);
            // Forwards each controller event to the matching static App event, adding the mode.
            s_restartController.OnWillRestart += () => OnWillRestart?.Invoke(mode);
            s_restartController.OnRestart += () => OnRestart?.Invoke(mode);
            s_restartController.OnDidRestart += () => OnDidRestart?.Invoke(mode);
            s_restartController.Invoke();
        }
    }

    /// <summary>
    /// Drives a single restart. Each phase either continues at once or parks in m_awaitingLock
    /// until the last lock of its type is disposed.
    /// </summary>
    internal class RestartController
    {
        public event Action OnWillRestart;
        public event Action OnRestart;
        public event Action OnDidRestart;

        public RestartMode Mode { get; }

        private readonly Action m_callback;
        /// <summary>
        /// Live locks for each phase. A lock may be created before its phase starts; it is counted
        /// only when AwaitLocks reaches that phase.
        /// </summary>
        private readonly HashSet<RestartLock> m_holdCurrentSceneLocks = new HashSet<RestartLock>();
        private readonly HashSet<RestartLock> m_holdEmptyRestartScene = new HashSet<RestartLock>();
        /// <summary>
        /// Unload operations still pending. The last one to complete moves the restart to
        /// OnRestart.
        /// </summary>
        private readonly HashSet<AsyncOperation> m_sceneUnloadOperations = new HashSet<AsyncOperation>();
        /// <summary>
        /// The lock type whose phase is blocked, or null when no phase is waiting.
        /// </summary>
        private RestartLockType? m_awaitingLock;

        public RestartController(RestartMode mode, Action callback) {
            m_callback = callback;
            Mode = mode;
        }

        public IDisposable CreateLock(RestartLockType lockType) {
            var lck = new RestartLock(this, lockType);
            GetRestartLocks(lockType).Add(lck);
            return lck;
        }

        public void Invoke() {
            App.Development.Log("Invoking OnWillRestart!");
            App.Development.LogTrace("App_Restart_BeforeOnWillRestart");
            OnWillRestart?.Invoke();
            App.Development.Log("Invoked OnWillRestart!");
            App.Development.LogTrace("App_Restart_AfterOnWillRestart");
            AwaitLocks(RestartLockType.HoldCurrentScene);
        }

        private void AfterCurrentSceneLocks() {
            App.Development.Log("Creating empty restart scene...");
            App.Development.LogTrace("App_Restart_RestartScene");
            // Making the new scene active lets the loop below unload every other scene while still
            // leaving one loaded.
            var restartScene = SceneManager.CreateScene("RestartScene");
            App.Development.Log("... and make it active...");
            SceneManager.SetActiveScene(restartScene);
            App.Development.Log("... add clear camera...");
            App.Development.LogTrace("App_Restart_ClearCamera");
            var camera = new UnityEngine.GameObject("RestartCamera", typeof(UnityEngine.Camera)).GetComponent<UnityEngine.Camera>();
            // A culling mask of 0 renders no objects, so the solid black clear fills the screen
            // between unload and reload.
            camera.cullingMask = 0;
            camera.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
            camera.backgroundColor = UnityEngine.Color.black;
            
            App.Development.Log($"... prepare for unload scenes (Count: {SceneManager.sceneCount - 1})...");
            // Walks every loaded scene from the highest index down, skipping the restart scene.
            for (var i = SceneManager.sceneCount; i > 0; i--) {
                var scene = SceneManager.GetSceneAt(i - 1);
                if (scene == restartScene) {
                    continue;
                }
                App.Development.Log($"Unloading scene {(scene.IsValid() ? scene.name : "<invalid>")}...");
                App.Development.LogTrace("App_Restart_UnloadingScene");
                var op = SceneManager.UnloadSceneAsync(scene);
                m_sceneUnloadOperations.Add(op);
            }
            // When the restart scene was the only scene, the restart continues synchronously.
            if (m_sceneUnloadOperations.Count == 0) {
                App.Development.Log("No scenes to unload...");
                App.Development.LogTrace("App_Restart_NoScenesToUnload");
                AfterScenesUnloaded();
                return;
            }
            // Each completed operation removes itself from the set, and the one that empties the
            // set continues the restart.
            foreach (var sceneUnloadOperation in m_sceneUnloadOperations) {
                sceneUnloadOperation.completed += OnSceneUnloaded;
            }
        }

        private void OnSceneUnloaded(AsyncOperation asyncOperation) {
            App.Development.Log("Unloaded scene!");
            App.Development.LogTrace("App_Restart_UnloadedScene");
            m_sceneUnloadOperations.Remove(asyncOperation);
            if (m_sceneUnloadOperations.Count == 0) {
                AfterScenesUnloaded();
            }
        }

        private void AfterScenesUnloaded() {
            App.Development.Log("Invoking OnRestart!");
            App.Development.LogTrace("App_Restart_BeforeOnRestart");
            OnRestart?.Invoke();
            App.Development.Log("Invoked OnRestart!");
            App.Development.LogTrace("App_Restart_AfterOnRestart");
            AwaitLocks(RestartLockType.HoldEmptyRestartScene);

        }

        private void LoadStartScene() {
            App.Development.Log("Loading start scene...");
            App.Development.LogTrace("App_Restart_LoadingStartScene");
            
            // Loads build index 0 in single mode, which replaces the restart scene. OnDidRestart
            // fires only when loading completes.
            SceneManager.LoadSceneAsync(0).completed += OnRestartComplete;
        }

        private void OnRestartComplete(AsyncOperation asyncOperation) {
            App.Development.Log("Loaded start scene!");
            App.Development.LogTrace("App_Restart_LoadedStartScene");
            App.Development.Log("Invoking OnDidRestart!");
            App.Development.LogTrace("App_Restart_BeforeOnDidRestart");
            OnDidRestart?.Invoke();
            App.Development.Log("Invoked OnDidRestart!");
            App.Development.LogTrace("App_Restart_AfterOnDidRestart");
            App.Development.Log("Finished restart process!");
            m_callback?.Invoke();
            App.Development.LogTrace("App_Restart_Done");
        }

        // Lock
        private void AwaitLocks(RestartLockType lockType) {
            // With no locks of this type, the restart continues at once. Otherwise the phase is
            // recorded so that NotifyDisposed can resume it.
            if (GetRestartLocks(lockType).Count == 0) {
                ProceedAfterLock(lockType);
                return;
            }
            m_awaitingLock = lockType;
        }

        /// <summary>
        /// Resumes only when the last lock of the awaited type is released. For example, with two
        /// HoldCurrentScene locks, the first Dispose leaves a count of 1 and returns, and the
        /// second leaves 0 and calls AfterCurrentSceneLocks. Releasing a lock of a type that is not
        /// being awaited only shrinks its set.
        /// </summary>
        private void NotifyDisposed(RestartLock restartLock, RestartLockType lockType) {
            var restartLocks = GetRestartLocks(lockType);
            restartLocks.Remove(restartLock);
            if (restartLocks.Count != 0) {
                return;
            }
            if (!m_awaitingLock.HasValue) {
                return;
            }
            if (m_awaitingLock.Value != lockType) {
                return;
            }
            // Cleared before proceeding so the next phase's AwaitLocks can set it again.
            m_awaitingLock = null;
            ProceedAfterLock(lockType);
        }

        private void ProceedAfterLock(RestartLockType lockType) {
            switch (lockType) {
                case RestartLockType.HoldCurrentScene:
                    AfterCurrentSceneLocks();
                    break;
                case RestartLockType.HoldEmptyRestartScene:
                    LoadStartScene();
                    break;
                default:
                    // Only the two lock types above are handled. Any other value throws.
                    throw new ArgumentOutOfRangeException(nameof(lockType), lockType, null);
            }
        }

        private HashSet<RestartLock> GetRestartLocks(RestartLockType lockType) {
            switch (lockType) {
                case RestartLockType.HoldCurrentScene:
                    return m_holdCurrentSceneLocks;
                case RestartLockType.HoldEmptyRestartScene:
                    return m_holdEmptyRestartScene;
                default:
                    throw new ArgumentOutOfRangeException(nameof(lockType), lockType, null);
            }
        }

        /// <summary>
        /// Dispose runs once: m_owner is nulled afterwards, so a second call does nothing.
        /// </summary>
        private class RestartLock : IDisposable
        {
            private RestartController m_owner;
            private readonly RestartLockType m_lockType;

            internal RestartLock(RestartController owner, RestartLockType lockType) {
                m_owner = owner;
                m_lockType = lockType;
            }

            public void Dispose() {
                if (m_owner == null) {
                    return;
                }
                m_owner.NotifyDisposed(this, m_lockType);
                m_owner = null;
            }
        }
    }
    
}
