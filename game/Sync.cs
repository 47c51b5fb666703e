/*
 * When its scene finishes loading, a coroutine waits for the locale, scene, window, meta, audio
 * and events systems to initialize. It then sets up development aids for the enabled channels and
 * polls until meta and scene loading both end.
 */
using System.Collections;
using System.Collections.Generic;
using AM;
using AM.AudioSystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using UnityEngine;

public class Sync : MonoBehaviour, AM.SceneSystem.ISceneLoadedHandler
{
    /// <summary>
    /// Channel ids checked by DevelopmentBase.DoIfEnabled; profiling and the console use separate
    /// ids.
    /// </summary>
    private const ulong ProfilingChannel = 1ul;
    private const ulong ConsoleChannel = 4ul;

    [SerializeField]
    GameObject m_cheatManager;
    public void OnSceneLoaded()
    {
        StartCoroutine(WaitAndLaunchMetaMap());
    }

    IEnumerator WaitAndLaunchMetaMap()
    {
        yield return LocaleSystem.WaitUntilInitialized();
        yield return SceneLoader.WaitUntilInitialized();
        yield return WindowManager.WaitUntilInitialized();
        yield return MetaManager.WaitUntilInitialized();
        yield return AudioManager.WaitUntilInitialized();
        yield return EventsManager.WaitUntilInitialized();

        // Runs only after every awaited system has initialized.
        InitializeDevelopment();

        // Wait until global load:
        while (MetaManager.Instance.IsLoading())
            yield return new WaitForSeconds(0.1f);
        // Polls every 0.1 seconds rather than every frame.
        while (SceneLoader.Instance.IsLoading)
            yield return new WaitForSeconds(0.1f);

        yield return null;
    }

    private void InitializeDevelopment()
    {
        DevelopmentBase.DoIfEnabled(ProfilingChannel, () =>
        {
            DigitalRubyShared.FingersScript.Instance.ShowTouches = true;
        });
        DevelopmentBase.DoIfEnabled(ConsoleChannel, () =>
        {
            SRDebug.Init();
            // The cheat manager prefab is optional; without it only SRDebug is initialized.
            if (m_cheatManager != null)
            {
                GameObject.Instantiate(m_cheatManager);
            }
        });
    }
}
