/*
 * Turns IsTrue on once the scene loader reports InMeta. If it already does at initialization, the
 * flag is set at once. Otherwise a micro coroutine on the main thread dispatcher polls each frame,
 * first for the loader to be initialized and then for InMeta.
 */
using System.Collections;
using UniRx;
using UnityEngine;

namespace MetaModel
{
    public class MetaConditionFirstMetaEnter : MetaCondition
    {
        protected override void OnInitialize()
        {
            if (SceneLoader.Initialized && SceneLoader.Instance.InMeta)
            {
                IsTrue.Value = true;
                return;
            }

            MainThreadDispatcher.StartUpdateMicroCoroutine(WaitingForMetaEnter());
        }

        private IEnumerator WaitingForMetaEnter()
        {
            while (!SceneLoader.Initialized)
            {
                yield return null;
            }

            var sceneLoader = SceneLoader.Instance;

            while (sceneLoader != null && !sceneLoader.InMeta)
            {
                yield return null;
            }

            if (sceneLoader != null && sceneLoader.InMeta)
            {
                IsTrue.Value = true;
            }
        }
    }
}
