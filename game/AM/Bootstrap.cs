/*
 * Runs startup in the first scene. It gathers the BootstrapElement components on the same
 * GameObject, calls every Initialize in component order, then runs each Invoke coroutine one after
 * another. Once all have finished, it loads m_nextSceneIndex unless that value is negative.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AM
{
    public class Bootstrap : MonoBehaviour
    {
        [DevelopmentChannel("Bootstrap", Color = "#6495ED")]
        public class Development : DevelopmentBase<Development> { }

        /// <summary>
        /// A negative value keeps the app in the bootstrap scene after all elements finish.
        /// </summary>
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("m_NextSceneIndex")]
        private int m_nextSceneIndex = 1;
        
        private BootstrapElement[] m_elements;

        private void Start() {
            m_elements = GetComponents<BootstrapElement>();
            Development.Log($"Gathered {m_elements.Length} bootstrap elements");
            StartCoroutine(InvokeElementsAndSwitch());
        }

        private IEnumerator InvokeElementsAndSwitch()
        {
            for (var i = 0; i < m_elements.Length; i++) {
                m_elements[i].CallInitialize();
            }
            // Yielding an IEnumerator nests it in this coroutine, so each element starts only
            // after the previous one finishes. A null return is skipped.
            for (var i = 0; i < m_elements.Length; i++) {
                var enumerator = m_elements[i].CallInvoke();
                if (enumerator != null) {
                    yield return enumerator;
                }
            }

            Development.LogTrace("Finished Bootstrap");
            if (m_nextSceneIndex >= 0) {
                SceneManager.LoadSceneAsync(m_nextSceneIndex);                
            }
        }
    }

    public abstract class BootstrapElement : MonoBehaviour
    {
        protected abstract void Initialize();
        protected abstract IEnumerator Invoke();
        /// <summary>
        /// Override and return false to suppress the log lines in CallInitialize and CallInvoke.
        /// </summary>
        public virtual bool Verbose { get { return true; } }

        internal void CallInitialize() {
            if (Verbose) {
                Bootstrap.Development.Log($"Initialize: Bootstrap_{GetType().Name}");
            }
            Initialize();
        }

        internal IEnumerator CallInvoke() {
            if (Verbose) {
                Bootstrap.Development.LogTrace($"Bootstrap_{GetType().Name}");
            }
            return Invoke();
        }
    }
}
