/*
 * Makes an action condition that is true once, after the cut-scene queue reports the configured
 * cut scene as triggered. Start subscribes to the queue's CutScenes stream and takes only the
 * first triggered entry that matches. That entry sets m_isValid, and IsTrue consumes the flag, so
 * only a single later check reports true.
 */
using JetBrains.Annotations;
using LazyUtils;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

public class ActionConditionActivateCutScene : ActionCondition {
    [SerializeField] [ValidateInput(nameof(ValidateMetaObject))]
    private LazyMetaObject m_lazyObject;

    private MetaQueueableCutScene m_cutScene;
    private bool m_isValid;

    private MetaQueueableCutScene metaObject {
        get {
            if (m_cutScene == null) {
                m_cutScene = m_lazyObject.MetaObject as MetaQueueableCutScene;
            }

            return m_cutScene;
        }
    }

    private void Start() {
        CutSceneQueueManager.EarlyInstance.CutScenes
            .Where(c => c.State == MetaQueueableCutScene.CutSceneState.Triggered && c == metaObject)
            .Take(1)
            .Subscribe(c => { m_isValid = true; })
            .AddTo(this);
    }

    protected override bool IsTrue() {
        if (m_isValid) {
            // Clearing the flag here means one trigger yields exactly one true result.
            m_isValid = false;
            return true;
        }

        return false;
    }

    [UsedImplicitly]
    private bool ValidateMetaObject(LazyMetaObject obj) {
        return obj != null && obj.MetaObject is MetaQueueableCutScene;
    }
}
