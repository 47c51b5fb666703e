/*
 * Condition that is true when the scene loader exists and its visibility matches the configured
 * flag. Before initialization it is false for either setting.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace AM.ActionSystem
{
    public class ActionConditionSceneLoaderVisibility : ActionCondition
    {
        [SerializeField, BoxGroup("Condition")]
        bool m_visible;
        protected override bool IsTrue()
        {
            return SceneLoader.Initialized && SceneLoader.Instance.IsVisible == m_visible;
        }
    }
}
