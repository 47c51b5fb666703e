/*
 * Loads each configured lazy prefab and places one randomly chosen loaded prefab under this object
 * as a child. Awake starts a micro-coroutine that acquires a handle for each non-null entry and
 * waits until every handle reports Done. The spawn then happens if the component is enabled.
 * Disabling destroys the first child, and re-enabling spawns again when no child exists. The
 * handles are released on destroy, or on an app restart with any mode other than None.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.LazySystem;
using AM.Utils;
using Unity.Linq;
using UniRx;
using UnityEngine;

public class LazyPrefabRandomizer : MonoBehaviour {
    [SerializeField] private LazyPrefab[] m_lazyPrefabs;

    private readonly List<LazyAsset<GameObject>.Handle> prefabHandleList =
        new List<LazyAsset<GameObject>.Handle>();

    private void Awake() {
        MainThreadDispatcher.StartUpdateMicroCoroutine(Initialize());
    }

    private void OnDestroy() {
        ReleaseAllHandles();
    }

    private IEnumerator Initialize() {
        App.OnWillRestart += OnWillRestart;

        foreach (LazyPrefab lazyObject in m_lazyPrefabs) {
            if (lazyObject == null) {
                Debug.LogWarning("Null lazy object in array m_lazyPrefabs.", gameObject);
                continue;
            }

            LazyAsset<GameObject>.Handle handle = null;
            lazyObject.Acquire(ref handle);
            prefabHandleList.Add(handle);
        }

        while (!(prefabHandleList.All(x => x.Done))) yield return null;

        // OnEnable may already have run before loading finished and found no Done handle, so the
        // spawn is retried here; the child-count check in InstantiateLazyPrefab stops a second
        // copy appearing.
        if (enabled) InstantiateLazyPrefab();
    }

    private void OnWillRestart(RestartMode restartMode) {
        if (prefabHandleList == null || restartMode == RestartMode.None) return;
        // The handler detaches itself, and ReleaseAllHandles clears the list, so a later release
        // finds nothing left to release.
        App.OnWillRestart -= OnWillRestart;
        ReleaseAllHandles();
    }

    private void ReleaseAllHandles() {
        foreach (LazyAsset<GameObject>.Handle h in prefabHandleList) {
            // Release takes the handle by ref, and a foreach variable cannot be passed by ref, so
            // a local copy is passed instead.
            LazyAsset<GameObject>.Handle localH = h;
            h.Lazy.Release(ref localH);
        }

        prefabHandleList.Clear();
    }

    private void OnEnable() {
        InstantiateLazyPrefab();
    }

    private void OnDisable() {
        GameObject go = gameObject.Children().FirstOrDefault();
        if (go) Destroy(go);
    }

    private void InstantiateLazyPrefab() {
        if (transform.childCount > 0) return;

        // Ordering by a fresh random key per element shuffles the finished handles; FirstOrDefault
        // gives null when none is Done yet, for example while OnEnable runs during loading.
        LazyAsset<GameObject>.Handle handle =
            prefabHandleList.Where(x => x.Done).OrderBy(d => UnityEngine.Random.value).FirstOrDefault();

        if (handle == null) return;
        Instantiate(handle.Asset, transform);
    }
}
