/*
 * Holds queued cut scenes in a list sorted by priority and plays them one at a time. A check runs
 * when scene loading ends and on the frame after the app resumes. Each check waits for the window
 * queue manager to report idle, then triggers the highest-priority scene. Every state change
 * (Queued, Triggered, Finished) goes out through one shared subject, and subscribers filter it by
 * cut scene. The subject is created on the first read of CutScenes, so changes before that are not
 * published anywhere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

public class CutSceneQueueManager : Singleton<CutSceneQueueManager>
{
    [ShowInInspector]
    private SortedList<int, MetaQueueableCutScene> m_cutScenesQueue;
    /// <summary>
    /// True while a check coroutine is pending, so overlapping checks do not pop more than one
    /// scene.
    /// </summary>
    private bool m_isQueueActive = false;

    private Subject<MetaQueueableCutScene> m_cutScenes;

    public IObservable<MetaQueueableCutScene> CutScenes
    {
        get { return m_cutScenes ?? (m_cutScenes = new Subject<MetaQueueableCutScene>()); }
    }

    public bool IsQueueActive
    {
        get { return m_isQueueActive; }
    }

    protected override IEnumerator OnInitialize()
    {
        SceneLoader.EndLoading += CheckCutScenePlayConditions;

        return base.OnInitialize();
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
            return;

        Observable.NextFrame(FrameCountType.Update).Subscribe(_ => CheckCutScenePlayConditions());
    }

    public void Add(MetaQueueableCutScene cutScene)
    {
        if (m_cutScenesQueue == null)
        {
            // Never reports equal priorities, so they can share the queue; a later one sorts below the earlier ones.
            m_cutScenesQueue = new SortedList<int, MetaQueueableCutScene>(Comparer<int>.Create((a, b) => a < b ? -1 : 1));
        }

        // Duplicates are detected by comparing values, not keys, because distinct scenes may share
        // a priority.
        if (m_cutScenesQueue.Any(pair => pair.Value == cutScene))
        {
            Debug.Log($"CutScene {cutScene} already added");
            return;
        }

        // The Queued state is published before the scene is inserted.
        cutScene.State = MetaQueueableCutScene.CutSceneState.Queued;
        m_cutScenes?.OnNext(cutScene);

        m_cutScenesQueue.Add(cutScene.Priority, cutScene);
    }

    public IObservable<MetaQueueableCutScene.CutSceneState> AddAsObservable(MetaQueueableCutScene cutScene)
    {
        Add(cutScene);
        // The subject does not replay, so the caller never sees the Queued event that Add has
        // already sent; it only sees later changes such as Triggered and Finished.
        return CutScenes.Where(t => t == cutScene).Select(t => t.State);
    }

    /// <summary>
    /// Bypasses the queue: it publishes Queued and then Triggered right away and does not add or
    /// remove list entries.
    /// </summary>
    public void ForcePlay(MetaQueueableCutScene cutScene)
    {
        cutScene.State = MetaQueueableCutScene.CutSceneState.Queued;
        m_cutScenes?.OnNext(cutScene);
        
        cutScene.State = MetaQueueableCutScene.CutSceneState.Triggered;
        m_cutScenes?.OnNext(cutScene);
    }

    public void NotifyCutSceneFinished(MetaQueueableCutScene cutScene)
    {
        if (cutScene == null)
        {
            return;
        }
        
        cutScene.State = MetaQueueableCutScene.CutSceneState.Finished;
        m_cutScenes?.OnNext(cutScene);
    }
    
    private void CheckCutScenePlayConditions()
    {
        if (!SceneLoader.EarlyInstance.InMeta)
        {
            return;
        }

        // Skipping while active prevents a second coroutine from starting during the idle wait.
        if (m_isQueueActive ||
            m_cutScenesQueue == null ||
            m_cutScenesQueue.Count == 0)
        {
            return;
        }

        StartCoroutine(WaitForPlayPossibility());
    }

    private IEnumerator WaitForPlayPossibility()
    {
        // Set before any yield so that checks arriving during the wait are rejected.
        m_isQueueActive = true;

        if (!WindowQueueManager.Initialized)
        {
            m_isQueueActive = false;
            yield break;
        }

        // Waits one frame before asking the window manager for idle.
        yield return null;

        yield return WindowQueueManager.Instance.WaitForMetaIdle();

        // The queue is checked again because the wait may span many frames.
        if (m_cutScenesQueue == null ||
            m_cutScenesQueue.Count == 0)
        {
            m_isQueueActive = false;
            yield break;
        }

        CutScenePop();
    }

    private void CutScenePop()
    {
        var count = m_cutScenesQueue.Count - 1;
        if (count < 0)
        {
            m_isQueueActive = false;
            return;
        }

        // Keys sort ascending, so Last() is the highest priority; for example, priorities 1, 5 and
        // 3 give 5.
        var cutScene = m_cutScenesQueue.Last().Value;
        cutScene.State = MetaQueueableCutScene.CutSceneState.Triggered;
        m_cutScenes?.OnNext(cutScene);

        // The entry is removed only if the list size did not change while subscribers handled the
        // Triggered notification.
        if (count >= 0 &&
            m_cutScenesQueue.Count - 1 == count)
        {
            m_cutScenesQueue.RemoveAt(count);
        }

        m_isQueueActive = false;
    }
}
