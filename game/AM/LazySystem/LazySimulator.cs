/*
 * Simulates load timing: a share of loads is handled at once and the rest after a random delay.
 * Each simulated load ends by failing the handle with an editor-only message. The static entry
 * points always return false, and the singleton destroys its own GameObject right after
 * initializing.
 */
using UnityEngine;
using System.Collections;

namespace AM.LazySystem
{
    public class LazySimulator : Singleton<LazySimulator>
    {
        #region Static interface

        public static bool TryLoadAsset(LazyAsset.Handle handle)
        {
            return false;
        }

        public static bool TryUnloadAsset(LazyAsset.Handle handle)
        {
            return false;
        }

        #endregion Static interface

        #region Fields

        [SerializeField]
        private bool m_overrideLoading = true;

        /// <summary>
        /// Percent of loads handled with no delay.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private float m_instantLoadRatio = 10;

        [SerializeField]
        [MinMaxSlider(0, 10)]
        private Vector2 m_loadDelay = new Vector2(0.1f, 1);

        #endregion Fields

        #region Override

        protected override void OnAfterInitialize()
        {
            base.OnAfterInitialize();
            // Destroying the GameObject also stops its coroutines.
            Destroy(gameObject);
        }

        #endregion Override

        #region Methods

        private bool LoadAsset(LazyAsset.Handle handle)
        {
            if (!m_overrideLoading)
            {
                return false;
            }

            // Random.value is 0..1 and is scaled to a percent: with a ratio of 10, 0.05 gives 5
            // and loads at once, while 0.5 gives 50 and waits Random.Range(x, y) seconds.
            var randFloat = Random.value;
            var delay = 0.0f;

            if (randFloat * 100 > m_instantLoadRatio)
            {
                delay = Random.Range(m_loadDelay.x, m_loadDelay.y);
            }

            StartCoroutine(LoadAsset(handle, delay));

            return true;
        }

        private bool UnloadAsset(LazyAsset.Handle handle)
        {
            if (!m_overrideLoading)
            {
                return false;
            }

            return true;
        }

        private IEnumerator LoadAsset(LazyAsset.Handle handle, float delay)
        {
            if (delay > 0.0f)
            {
                yield return new WaitForSeconds(delay);
            }

            handle.OnError("LazySimulator require Editor");
        }

        #endregion Methods
    }
}
