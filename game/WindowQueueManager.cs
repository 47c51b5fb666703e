/*
 * Queues windows by priority and opens them one at a time once the meta game is idle. Windows
 * enter through Add or AddAsObservable. The queue is checked after each scene load, on resume from
 * pause and on RequestActivation. A wait coroutine polls once per second until nothing blocks,
 * then WindowsPopCoroutine opens the highest-priority entry, waits for it to close and repeats
 * until the queue is empty. A forced restart clears the queue and blocks further adds and runs.
 */
using AM;
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UniRx.Async;
using AM.WindowSystem;
using AM.ActionSystem;
using Sirenix.OdinInspector;


public class WindowQueueManager : Singleton<WindowQueueManager>
{
	[SerializeField]
	private List<WindowPriority> m_priorities;

	/// <summary>
	/// Keyed by priority; SortedList keeps keys ascending, so the last entry is the one opened
	/// next. Keys must be unique, so a taken priority is moved down by one until free.
	/// </summary>
	private SortedList<int, WindowQueueContext> m_windowsQueue;
	/// <summary>
	/// Created by the first AddAsObservable and shared by all observable entries; each returned
	/// stream filters it by window type.
	/// </summary>
	private Subject<WindowReturnState> m_windowClosed;

	/// <summary>
	/// True from the start of a queue run until the queue empties or the run finds nothing to open;
	/// it stops a second run from starting.
	/// </summary>
	private bool m_isQueueActive;
	/// <summary>
	/// Set only by a forced restart and never cleared here; once set, adds, activations and pending
	/// opens all stop.
	/// </summary>
	private bool m_isRestarting;

	public bool IsQueueActive
	{
		get
		{
			return m_isQueueActive;
		}
	}

	[Serializable]
	private class WindowPriority
	{
		/// <summary>
		/// Used for window types that have no entry in m_priorities.
		/// </summary>
		internal const int DefaultPriority = 100;

		[AM.TypeProperty(BaseType = typeof(LandaBexWindow), OnlyUserAssemblies = true, AllowAbstract = false)]
		public string WindowType;
		public int Priority;
	}

	private struct WindowQueueContext
	{
		public readonly Type WindowType;
		public readonly object WindowContext;
		public readonly bool Animate;
		/// <summary>
		/// Not readonly so AddAsObservable can set it after construction; entries with it set
		/// report close and terminate through m_windowClosed.
		/// </summary>
		public bool IsObservable;

		internal WindowQueueContext(Type windowType, object windowContext = null, bool animate = true)
		{
			WindowType = windowType;
			WindowContext = windowContext;
			Animate = animate;
			IsObservable = false;
		}
	}

	public struct WindowReturnState
	{
		internal readonly Type WindowType;
		public readonly object ReturnValue;
		public readonly Window.State State;

		public WindowReturnState(Type windowType, object returnValue, Window.State state)
		{
			WindowType = windowType;
			ReturnValue = returnValue;
			State = state;
		}
	}

	protected override IEnumerator OnInitialize()
	{
		// Each finished scene load re-checks the queue; OnFinalize removes the same handler.
		SceneLoader.EndLoading += CheckWindowsOpenConditions;

		return base.OnInitialize();
	}

	protected override void OnFinalize()
	{
		SceneLoader.EndLoading -= CheckWindowsOpenConditions;
	}

    private void OnApplicationPause(bool pause)
    {
        if (pause == false)
        {
            CheckWindowsOpenConditions();
        }
    }

    // Typed method 
    public void Add<T>(object context = null, bool animate = true, int? customPriority = null) where T : LandaBexWindow
	{
		var windowType = typeof(T);
		Add<T>(new WindowQueueContext(windowType, context, animate), customPriority);
	}

	// Non-typed method
	public void Add(Type windowType, object context = null, bool animate = true, int? customPriority = null)
	{
		Add(windowType, new WindowQueueContext(windowType, context, animate), customPriority);
	}

	private void Add<T>(WindowQueueContext windowContext, int? customPriority = null) where T : LandaBexWindow
	{
		if (m_isRestarting) return;

		var windowType = typeof(T);

		// lazy initialization
		if (m_windowsQueue == null)
			m_windowsQueue = new SortedList<int, WindowQueueContext>();

		// A window type already queued is ignored even if its context or priority differ; the
		// first entry is kept.
		bool isWindowInstanceExists = m_windowsQueue.Any(pair => pair.Value.WindowType == windowType);

		if (isWindowInstanceExists)
		{
			Debug.Log($"Window {windowType.Name} already added");
			return;
		}

		// This loop also covers a custom priority; e.g. priority 100 with keys 100 and 99 taken
		// ends at 98.
		int priority = customPriority ?? GetPriorityFrom(windowType);
		while (m_windowsQueue.ContainsKey(priority)) --priority;

		m_windowsQueue.Add(priority, windowContext);
	}

	private void Add(Type windowType, WindowQueueContext windowContext, int? customPriority = null)
	{
		if (m_isRestarting) return;

		if (windowType == null)
			throw new System.ArgumentNullException(nameof(windowType));

		// Checked at run time because, unlike the generic form, the type is not constrained.
		if (!typeof(LandaBexWindow).IsAssignableFrom(windowType))
			throw new InvalidOperationException($"{nameof(windowType)} needs to inherit from type {nameof(LandaBexWindow)}");

		// lazy initialization
		if (m_windowsQueue == null)
			m_windowsQueue = new SortedList<int, WindowQueueContext>();

		bool isWindowInstanceExists = m_windowsQueue.Any(pair => pair.Value.WindowType == windowType);

		if (isWindowInstanceExists)
		{
			Debug.Log($"Window {windowType.Name} already added");
			return;
		}

		int priority = customPriority ?? GetPriorityFrom(windowType);
		while (m_windowsQueue.ContainsKey(priority)) --priority;

		m_windowsQueue.Add(priority, windowContext);
	}

	// Typed method
	public IObservable<WindowReturnState> AddAsObservable<T>(object context = null, bool animate = true, int? customPriority = null) where T : LandaBexWindow
    {
		var windowType = typeof(T);

		var windowContext = new WindowQueueContext(windowType, context, animate);
		windowContext.IsObservable = true;

		// forwarding
		Add<T>(windowContext, customPriority);

		// lazy initialization
		if (m_windowClosed == null)
			m_windowClosed = new Subject<WindowReturnState>();

		// The stream emits only when a queued observable entry of type T closes or terminates. If
		// T was already queued without this flag, nothing is emitted. Subject does not replay, so
		// events before subscription are lost.
		return m_windowClosed.Where(ctx => ctx.WindowType == typeof(T));
	}

	public void RequestActivation()
	{
		// Ignored while a run is active; the running chain already picks up entries added
		// meanwhile.
		if (m_isRestarting || m_isQueueActive)
			return;

		CheckWindowsOpenConditions();
	}

	public bool IsQueueContains(Type windowType)
	{
		return m_windowsQueue != null && m_windowsQueue.Any(c => c.Value.WindowType == windowType);
	}

	public bool IsQueueContains<T>() where T : LandaBexWindow
	{
		return IsQueueContains(typeof(T));
	}

	private int GetPriorityFrom(Type window)
	{
		var priority = WindowPriority.DefaultPriority;

		// The first inspector entry whose type name, resolved through Reflection.GetType, equals
		// the window type sets the priority.
		var registry = m_priorities.FirstOrDefault(p => Reflection.GetType(p.WindowType) == window);
		if (registry != null)
			priority = registry.Priority;

		while (m_windowsQueue.ContainsKey(priority))
		{
			--priority;
		}

		return priority;
	}

	private void CheckWindowsOpenConditions()
	{
		// Outside the meta nothing starts; the queue waits for the next trigger.
		if (m_isRestarting || m_isQueueActive || !SceneLoader.EarlyInstance.InMeta)
			return;

		MainThreadDispatcher.StartUpdateMicroCoroutine(WaitForWindowOpenPossibility());
	}

	// Typed method
	public void OpenWhenPossible<T>(object context = null, bool animate = true) where T : LandaBexWindow
	{
		var windowType = typeof(T);
		OpenWhenPossible(windowType, context, animate);
	}

	// Non-typed method
	public void OpenWhenPossible(Type type, object context = null, bool animate = true)
	{
		if (m_isRestarting) return;

		// Bypasses the queue: opens the window directly once no run is active and the meta is
		// idle, without adding it to m_windowsQueue.
		MainThreadDispatcher.StartUpdateMicroCoroutine(WaitForWindowOpenPossibility(type, context, animate));
	}

	private bool IsMetaBusy()
	{
		if (!WindowManager.Instantiated || !WindowManager.Initialized)
			return true;

		var topWindow = WindowManager.Instance.GetTopWindow();

		// Any one condition means busy. A top window marked ignoredByQueue does not block, and the
		// current screen must be exactly CanvasScreenMap in the Idle state.
		if (
			m_isRestarting || 
			
			ActionManager.EarlyInstance.PlayingSequence != null ||

			SceneLoader.EarlyInstance.IsVisible ||
			(topWindow != null && topWindow.ignoredByQueue == false) ||
			
			(CanvasScreenManager.Initialized == false ||
			CanvasScreenManager.Instance.Current.GetType() != typeof(CanvasScreenMap) ||
			CanvasScreenManager.Instance.Current.state != AM.ScreenSystem.Screen.State.Idle)
			)
			return true;
		else
			return false;
	}

	#region WaitForMetaIdle()
	public IEnumerator WaitForMetaIdle()
	{
		while (m_isQueueActive || IsMetaBusy())
		{
			// wait 1 second for re-check
			var awaiter = Observable.Timer(TimeSpan.FromSeconds(1)).GetAwaiter();
			while (!awaiter.IsCompleted)
				yield return null;
		}
	}
	#endregion

	#region WaitForWindowOpenPossibility()

	private IEnumerator WaitForWindowOpenPossibility(Type windowType, object context = null, bool animate = true)
	{
		while (m_isQueueActive || IsMetaBusy())
		{
			// wait 1 second for re-check
			var awaiter = Observable.Timer(TimeSpan.FromSeconds(1)).GetAwaiter();
			while (!awaiter.IsCompleted)
				yield return null;

			// IsMetaBusy counts a restart as busy, so after a restart the loop keeps going until
			// this check ends it.
			if (m_isRestarting)
			{
				// stop waiting
				yield break;
			}
		}

		if (WindowManager.Initialized)
			WindowManager.Instance.OpenWindow(windowType, context, animate: animate);
	}

	private IEnumerator WaitForWindowOpenPossibility()
	{
		if (m_isRestarting) yield break;

		// Set before waiting so other triggers return early for the whole wait.
		m_isQueueActive = true;

		while (IsMetaBusy())
		{
			// wait 1 second for re-check
			var awaiter = Observable.Timer(TimeSpan.FromSeconds(1)).GetAwaiter();
			while (!awaiter.IsCompleted)
				yield return null;
		}

		// A missing or empty queue ends the run and clears the flag so the next trigger can start
		// again.
		if (m_isRestarting || (m_windowsQueue == null || m_windowsQueue.Count == 0))
		{
			m_isQueueActive = false;
			yield break;
		}

		MainThreadDispatcher.StartUpdateMicroCoroutine(WindowsPopCoroutine());
	}

	private IEnumerator WindowsPopCoroutine()
	{
		if (m_isRestarting) yield break;

		if (m_windowsQueue.Count - 1 < 0)
		{
			m_isQueueActive = false;
			yield break;
		}

		// Last() holds the highest key, which is the highest priority.
		var queueContext = m_windowsQueue.Last().Value;

		Window openWindow;

		// open window and handle state
		if (queueContext.IsObservable)
			openWindow = WindowManager.Instance.OpenWindow(queueContext.WindowType, queueContext.WindowContext, onClose: (windowInst, obj) =>
			{
				m_windowClosed?.OnNext(new WindowReturnState(queueContext.WindowType, obj, Window.State.Closed));
			}, onTerminate: windowInst =>
			{
				m_windowClosed?.OnNext(new WindowReturnState(queueContext.WindowType, null, Window.State.Terminated));
			}, animate: queueContext.Animate);
		else
			openWindow = WindowManager.Instance.OpenWindow(queueContext.WindowType, queueContext.WindowContext, animate: queueContext.Animate);

		// wait until added window closed (or terminated)
		while (openWindow.state != Window.State.Closed && openWindow.state != Window.State.Terminated && openWindow.ignoredByQueue == false
			|| (WindowManager.Instance.GetTopWindow() != null && WindowManager.Instance.GetTopWindow().ignoredByQueue == false))
		{
			yield return null;
		}

		// Looked up by value rather than taking the last entry, since higher-priority entries may
		// have been added while the window was open.
		if (m_windowsQueue.ContainsValue(queueContext))
		{
			int index = m_windowsQueue.IndexOfValue(queueContext);
			m_windowsQueue.RemoveAt(index);
		}

		// Entries added while a window was open are picked up here, so a single run drains the
		// whole queue.
		if (m_windowsQueue.Count > 0)
			MainThreadDispatcher.StartUpdateMicroCoroutine(WindowsPopCoroutine());
		else
			m_isQueueActive = false;
	}

	#endregion

	#region Restarting

	protected override IEnumerator OnRestart(RestartMode mode)
	{
		// Only a forced restart resets the queue; other modes leave it untouched.
		if (mode != RestartMode.Force)
		{
			yield break;
		}

		// Completing the subject ends every stream handed out by AddAsObservable; it is not
		// recreated, so later subscribers receive completion immediately.
		m_windowClosed?.OnCompleted();
		m_windowsQueue?.Clear();

		m_isQueueActive = false;
		m_isRestarting = true;

		yield break;
	}

	#endregion
}
