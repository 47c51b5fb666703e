/*
 * Action step that tells the cut-scene queue manager, if it is initialized, that the configured
 * queueable cut scene has finished.
 */
using System.Collections;
using JetBrains.Annotations;
using LazyUtils;
using Sirenix.OdinInspector;
using UnityEngine;

public class ActionStepNotifyCutSceneFinish : AM.ActionSystem.ActionStep
{
    [SerializeField, ValidateInput(nameof(ValidateMetaObject))]
    private LazyMetaObject m_lazyObject;

    protected override IEnumerator OnRun()
    {
        if (CutSceneQueueManager.Initialized)
        {
            // The as cast yields null when the object is of another type; the inspector validation
            // below flags that case.
            CutSceneQueueManager.Instance.NotifyCutSceneFinished(m_lazyObject.MetaObject as MetaQueueableCutScene);
        }

        yield break;
    }

    [UsedImplicitly]
    private bool ValidateMetaObject(LazyMetaObject obj) =>
        obj != null && obj.MetaObject is MetaQueueableCutScene;
}
