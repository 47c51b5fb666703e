/*
 * A bootstrap step that, when invoked, may initialize SRDebug and the cheat manager for the
 * console channel. It then waits for MetaManager and may resume MetaInitialFlow. IsUnloading
 * reports true while this runs.
 */
using AM.MetaSystem;
using AM.SceneSystem;
using System.Collections;
using AM;
using UnityEngine;

public class SyncBootstrap : BootstrapElement, ISceneUnloadingElement
{
    private const ulong ConsoleChannel = 4ul;

    [Space(20.0f)]
    [SerializeField]
    private bool m_initializeDevelopment = true;
    [Space(20.0f)]
    [SerializeField]
    private bool m_resumeInitialFlow = true;

    [SerializeField]
    GameObject m_cheatManager;

    /// <summary>
    /// True only between the start and the end of Invoke.
    /// </summary>
    private bool IsLoading { get; set; }

    protected override void Initialize()
    {
    }

    protected override IEnumerator Invoke()
    {
        IsLoading = true;

        InitializeDevelopment();

        // Resume is reached only after MetaManager has initialized.
        yield return MetaManager.WaitUntilInitialized();

        ResumeInitialFlow();

        IsLoading = false;
    }

    private void ResumeInitialFlow()
    {
        // Both optional steps are controlled by inspector flags that default to true.
        if (!m_resumeInitialFlow)
            return;
        MetaInitialFlow.Instance.Resume();
    }

    private void InitializeDevelopment()
    {
        if (!m_initializeDevelopment)
            return;
        DevelopmentBase.DoIfEnabled(ConsoleChannel, () =>
        {
            SRDebug.Init();
            if(m_cheatManager != null)
            {
                GameObject.Instantiate(m_cheatManager);
            }
        });
    }

    public bool IsUnloading()
    {
        // Returns the flag set during Invoke, so it is true while that coroutine is in progress.
        return IsLoading;
    }
}
