using System;
using System.Collections;
using System.Collections.Generic;

using AM.Utils;

using UnityEngine;

namespace AM.WindowSystem
{
	/// <summary>
	/// Opens and closes windows and keeps them in a stack. A window is made from the prefab named
	/// by its class's [StaticPrefab] when that prefab loads from Resources and has the window's
	/// component, otherwise on a new GameObject with that component; it lives under the manager,
	/// so it outlasts scene loads. The stack holds a window from OpenWindow until it is Closed or
	/// Terminated; the top is the window drawn over the others. Windows opened with showOver stay
	/// above the rest. The stack order sets the sorting order of each window's Canvas.
	/// </summary>
	public class WindowManager : Singleton<WindowManager>
	{
		[DevelopmentChannel("Window")]
		internal class Development : DevelopmentBase<Development> { }

		private class Entry
		{
			public Window Window;
			public bool ShowOver;
			public Action<Window, object> OnClose;
			public Action<Window> OnTerminate;
		}

		/// <summary>
		/// Sorting order of the lowest window; each window above it gets m_sortingOrderStep more.
		/// </summary>
		[SerializeField]
		private int m_sortingOrder = 10;

		/// <summary>
		/// Sorting order of the lowest window opened with showOver, above the HUD.
		/// </summary>
		[SerializeField]
		private int m_showOverSortingOrder = 110;

		[SerializeField]
		private int m_sortingOrderStep = 10;

		/// <summary>
		/// Bottom to top.
		/// </summary>
		private readonly List<Entry> m_windows = new List<Entry>();

		/// <summary>
		/// The window is about to play its opening animation (OnWindowOpening has run).
		/// </summary>
		public event Action<Window> WindowOpening;

		/// <summary>
		/// The window is about to play its closing animation (OnWindowClosing has run); it is still
		/// on the stack.
		/// </summary>
		public event Action<Window> WindowClosing;

		/// <summary>
		/// The window has left the stack: its state is Closed, or Terminated.
		/// </summary>
		public event Action<Window> WindowClosed;

		/// <summary>
		/// The windows' sorting orders have been set again.
		/// </summary>
		public event Action SortingOrderUpdated;

		/// <summary>
		/// Opens a window of type T with its opening animation. windowOpenResult gets the window
		/// and the value it was closed with, once it is Closed; windowOpenFail gets it if it is
		/// Terminated instead. showOver keeps it above the windows opened without it.
		/// </summary>
		public T OpenWindow<T>(object context = null, Action<Window, object> windowOpenResult = null, Action<Window> windowOpenFail = null, bool showOver = false) where T : Window
		{
			return (T)Open(typeof(T), context, windowOpenResult, windowOpenFail, true, showOver);
		}

		/// <summary>
		/// Opens a window of the given Window type; onClose and onTerminate as windowOpenResult and
		/// windowOpenFail of OpenWindow&lt;T&gt;.
		/// </summary>
		public Window OpenWindow(Type windowType, object context = null, Action<Window, object> onClose = null, Action<Window> onTerminate = null, bool animate = true)
		{
			return Open(windowType, context, onClose, onTerminate, animate, false);
		}

		/// <summary>
		/// The top window of type windowType (or a subclass), from opening until it is Closed.
		/// </summary>
		public Window GetOpenWindow(Type windowType)
		{
			for (int i = m_windows.Count - 1; i >= 0; i--)
			{
				if (windowType.IsInstanceOfType(m_windows[i].Window)) return m_windows[i].Window;
			}
			return null;
		}

		public T GetOpenWindow<T>() where T : Window
		{
			return (T)GetOpenWindow(typeof(T));
		}

		/// <summary>
		/// Null when no window is open. A window still opening or already closing counts.
		/// </summary>
		public Window GetTopWindow()
		{
			return m_windows.Count > 0 ? m_windows[m_windows.Count - 1].Window : null;
		}

		/// <summary>
		/// The windows on the stack, top first; those that are closing only with includeClosing.
		/// </summary>
		public IEnumerable<Window> GetWindows(bool includeClosing = false)
		{
			var windows = new List<Window>();
			for (int i = m_windows.Count - 1; i >= 0; i--)
			{
				var window = m_windows[i].Window;
				if (includeClosing || window.state != Window.State.Closing) windows.Add(window);
			}
			return windows;
		}

		/// <summary>
		/// Closes an opened window. A window still opening or already closing is left as it is.
		/// This does not go through the window's own CloseWindow.
		/// </summary>
		public void CloseWindow(Window window, object returnValue = null, bool animate = true)
		{
			var entry = Find(window);
			if (entry == null)
			{
				Debug.LogWarning("WindowManager: " + window + " is not open and can't be closed.", this);
				return;
			}
			if (window.state != Window.State.Opened)
			{
				Development.Log("Close of " + window.GetType().Name + " ignored: it is " + window.state);
				return;
			}

			Development.Log("Closing " + window.GetType().Name);
			window.state = Window.State.Closing;
			StartCoroutine(CloseRoutine(entry, returnValue, animate));
		}

		/// <summary>
		/// Closes every opened window for which filter is true (all when it is null), top first,
		/// each with a null return value.
		/// </summary>
		public void CloseAllWindows(bool animate = false, Func<Window, bool> filter = null)
		{
			var entries = m_windows.ToArray();
			for (int i = entries.Length - 1; i >= 0; i--)
			{
				var window = entries[i].Window;
				if (!window || window.state != Window.State.Opened) continue;
				if (filter != null && !filter(window)) continue;
				CloseWindow(window, null, animate);
			}
		}

		private Window Open(Type windowType, object context, Action<Window, object> onClose, Action<Window> onTerminate, bool animate, bool showOver)
		{
			if (windowType == null) throw new ArgumentNullException(nameof(windowType));
			if (!typeof(Window).IsAssignableFrom(windowType) || windowType.IsAbstract)
			{
				throw new ArgumentException("WindowManager: " + windowType + " is not a concrete Window type.", nameof(windowType));
			}

			Development.Log("Opening " + windowType.Name);
			var window = CreateWindow(windowType);
			window.context = context;
			window.state = Window.State.Initializing;
			window.AttachCloseButtons();

			var entry = new Entry { Window = window, ShowOver = showOver, OnClose = onClose, OnTerminate = onTerminate };
			// A window without showOver goes below those opened with it.
			int index = showOver ? -1 : m_windows.FindIndex(e => e.ShowOver);
			m_windows.Insert(index < 0 ? m_windows.Count : index, entry);
			InputManager.AddCancelHandler(window);
			UpdateSortingOrder();

			StartCoroutine(OpenRoutine(entry, animate));
			return window;
		}

		private Window CreateWindow(Type windowType)
		{
			var prefab = LoadPrefab(windowType);
			if (prefab) return Instantiate(prefab, transform);

			var gameObject = new GameObject(windowType.Name);
			gameObject.transform.SetParent(transform, false);
			return (Window)gameObject.AddComponent(windowType);
		}

		/// <summary>
		/// Null when the type has no [StaticPrefab] of its own, when the prefab does not load from
		/// Resources, or when it has no component of the type.
		/// </summary>
		private static Window LoadPrefab(Type windowType)
		{
			var attribute = (StaticPrefabAttribute)Attribute.GetCustomAttribute(windowType, typeof(StaticPrefabAttribute), false);
			if (attribute == null) return null;
			var prefab = Resources.Load<GameObject>(ResourcesHelper.ToResourcePath(attribute.PrefabPath));
			return prefab ? (Window)prefab.GetComponent(windowType) : null;
		}

		private IEnumerator OpenRoutine(Entry entry, bool animate)
		{
			var window = entry.Window;
			// WindowBeforeOpen and OnWindowOpening run before the window's Start (the next frame, as
			// Unity starts a new object), OnWindowOpened after it.
			var madeInFrame = Time.frameCount;

			var beforeOpen = window.WindowBeforeOpen();
			if (beforeOpen != null)
			{
				yield return beforeOpen;
				if (!IsOnStack(entry)) yield break;
			}

			window.state = Window.State.Opening;
			window.OnWindowOpening();
			if (WindowOpening != null) WindowOpening.Invoke(window);

			if (animate)
			{
				var anim = window.WindowOpeningAnim();
				if (anim != null)
				{
					yield return anim;
					if (!IsOnStack(entry)) yield break;
				}
			}

			if (Time.frameCount == madeInFrame)
			{
				yield return null;
				if (!IsOnStack(entry)) yield break;
			}

			window.state = Window.State.Opened;
			Development.Log("Opened " + window.GetType().Name);
			window.OnWindowOpened();
			window.RaiseOpened();
		}

		private IEnumerator CloseRoutine(Entry entry, object returnValue, bool animate)
		{
			var window = entry.Window;

			window.OnWindowClosing();
			if (WindowClosing != null) WindowClosing.Invoke(window);

			if (animate)
			{
				var anim = window.WindowClosingAnim();
				if (anim != null)
				{
					yield return anim;
					if (!IsOnStack(entry)) yield break;
				}
			}

			m_windows.Remove(entry);
			RemoveCancelHandler(window);
			window.state = Window.State.Closed;
			Destroy(window.gameObject);
			UpdateSortingOrder();
			Development.Log("Closed " + window.GetType().Name);

			window.OnWindowClosed();
			if (WindowClosed != null) WindowClosed.Invoke(window);
			if (entry.OnClose != null) entry.OnClose.Invoke(window, returnValue);
		}

		/// <summary>
		/// False once the entry has left the stack. A window destroyed meanwhile is terminated here.
		/// </summary>
		private bool IsOnStack(Entry entry)
		{
			if (!m_windows.Contains(entry)) return false;
			if (entry.Window) return true;
			Terminate(entry);
			return false;
		}

		/// <summary>
		/// Takes a window off the stack without closing it: no OnWindowClosed, no result.
		/// </summary>
		private void Terminate(Entry entry)
		{
			if (!m_windows.Remove(entry)) return;

			var window = entry.Window;
			RemoveCancelHandler(window);
			window.state = Window.State.Terminated;
			if (window) Destroy(window.gameObject);
			UpdateSortingOrder();
			Development.Log("Terminated " + window.GetType().Name);

			if (WindowClosed != null) WindowClosed.Invoke(window);
			if (entry.OnTerminate != null) entry.OnTerminate.Invoke(window);
		}

		private static void RemoveCancelHandler(Window window)
		{
			// While the app quits or restarts, InputManager may be gone already; reaching it would
			// make a new one.
			if (InputManager.Instantiated) InputManager.RemCancelHandler(window);
		}

		private Entry Find(Window window)
		{
			return window ? m_windows.Find(e => e.Window == window) : null;
		}

		private void UpdateSortingOrder()
		{
			int below = 0, over = 0;
			for (int i = 0; i < m_windows.Count; i++)
			{
				var entry = m_windows[i];
				int order = entry.ShowOver ? m_showOverSortingOrder + m_sortingOrderStep * over++ : m_sortingOrder + m_sortingOrderStep * below++;
				var canvas = entry.Window ? entry.Window.GetComponent<Canvas>() : null;
				if (canvas == null) continue;
				canvas.overrideSorting = true;
				canvas.sortingOrder = order;
			}

			if (SortingOrderUpdated != null) SortingOrderUpdated.Invoke();
		}

		private void Update()
		{
			// A window destroyed by anything but its own closing ends Terminated.
			foreach (var entry in m_windows.ToArray())
			{
				if (!entry.Window) Terminate(entry);
			}
		}

		protected override void OnFinalize()
		{
			// Windows still on the stack go with the manager.
			for (int i = m_windows.Count - 1; i >= 0; i--)
			{
				if (i < m_windows.Count) Terminate(m_windows[i]);
			}
			base.OnFinalize();
		}
	}
}
