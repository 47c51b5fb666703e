/*
 * Frees memory when the app goes to the background or the OS reports low memory, by running a
 * garbage collection, unloading unused assets and collecting again. Each request sets a flag, and
 * a cleanup starts only if none is running, so overlapping requests collapse into one pass. The
 * low-memory handler is attached during initialization and detached during finalization.
 */
using System.Collections;
using AM;
using UnityEngine;
using UnityEngine.Profiling;
using UniRx;


#pragma warning disable 


[StaticPrefab("Assets/_Prefabs/Singletons/(Singleton)MemoryKeeper.prefab")]
public class MemoryKeeper : Singleton<MemoryKeeper>
{
    [DevelopmentChannel("MemoryKeeper", Color = "#2F4F4F")]
    internal class Development : DevelopmentBase<Development> { }

    private bool m_clearRequested;
    private bool m_duringClear;

    protected override IEnumerator OnInitialize()
    {
        // Runs the base initialization to completion before subscribing to low-memory events.
        var base_instance = base.OnInitialize();
        if (base_instance != null)
            yield return base_instance;
        Application.lowMemory += OnLowMemory;
    }

    protected override void OnFinalize()
    {
        base.OnFinalize();
        Application.lowMemory -= OnLowMemory;
    }

    protected virtual void OnApplicationPause(bool pause)
    {
        if (!pause)
            return;

        Development.Log("MemoryKeeper_OnPause");
        RequestMemoryCleanUp();
    }

    protected virtual void OnLowMemory()
    {
        Development.Log("MemoryKeeper_LowMemory");
        LogProfilerMemory();
        RequestMemoryCleanUp();
    }

    private void LogProfilerMemory()
    {
        // Stats are logged only in debug builds; the values are byte counts as returned by the
        // Profiler.
        if (!Debug.isDebugBuild)
            return;

        long monoHeapSize = Profiler.GetMonoHeapSizeLong();
        long monoUsedSize = Profiler.usedHeapSizeLong;

        long totalReservedMemory = Profiler.GetTotalReservedMemoryLong();
        long unusedReservedMemory = Profiler.GetTotalUnusedReservedMemoryLong();

        string endLine = System.Environment.NewLine;

        Development.Log(
            $"Memory stats: {endLine}" +
            $"Heap size: {monoHeapSize}{endLine}" +
            $"Heap used: {monoUsedSize}{endLine}" +
            $"Reserved: {totalReservedMemory}{endLine}" +
            $"Reserved unusued:{unusedReservedMemory}{endLine}");
    }

    public void RequestMemoryCleanUp()
    {
        m_clearRequested = true;
        TryRunMemoryClearing();
    }

    /// <summary>
    /// Returns at once while a pass is running. Otherwise it consumes the request and marks the
    /// pass as running before starting the coroutine, so a second request in the same frame does
    /// not start another pass.
    /// </summary>
    private void TryRunMemoryClearing()
    {
        if (m_duringClear || !m_clearRequested)
            return;

        m_clearRequested = false;
        m_duringClear = true;

        MainThreadDispatcher.StartUpdateMicroCoroutine(ClearUnusedMemory());
    }

    private IEnumerator ClearUnusedMemory()
    {
        m_duringClear = true;
        Development.Log("Clearing unused memory...");

        System.GC.Collect();
        // The first collection lets objects held only by managed garbage be unloaded; after the
        // unload completes, a second collection frees what it released.
        var op = Resources.UnloadUnusedAssets();
        while (!op.isDone)
            yield return null;

        System.GC.Collect();
        Development.Log("Clearing done");
        m_duringClear = false;
    }
}
