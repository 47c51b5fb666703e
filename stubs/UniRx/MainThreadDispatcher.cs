// Stands in for UniRx's MainThreadDispatcher: the hidden MonoBehaviour (on a DontDestroyOnLoad GameObject, made again
// when it is gone) that drives every frame-based and time-based piece of UniRx and UniTask from the engine's frame
// loop: work run each Update, LateUpdate and end of frame, micro coroutines, application pause/focus, and
// continuations handed over from other threads.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace UniRx
{
	public enum FrameCountType { Update, EndOfFrame }

	public sealed class MainThreadDispatcher : MonoBehaviour
	{
		/// <summary>A piece of frame work: its step runs once per frame (from the frame after it was added) until it returns false or is disposed.</summary>
		internal sealed class Work : IDisposable
		{
			internal Func<bool> m_step;
			internal int m_fromFrame;
			internal bool m_done;
			public void Dispose() { m_done = true; m_step = null; }
		}

		static MainThreadDispatcher s_instance;
		static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
		static int s_loopThread;

		readonly List<Work> m_destroyWatch = new List<Work>();
		readonly List<Work> m_update = new List<Work>();
		readonly List<Work> m_lateUpdate = new List<Work>();
		readonly List<Work> m_endOfFrame = new List<Work>();
		Subject<Unit> m_onLateUpdate;
		Subject<bool> m_onApplicationPause, m_onApplicationFocus;

		internal static MainThreadDispatcher Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_loopThread = Thread.CurrentThread.ManagedThreadId;
					var go = new GameObject("MainThreadDispatcher");
					s_instance = go.AddComponent<MainThreadDispatcher>();
					DontDestroyOnLoad(go);
				}
				return s_instance;
			}
		}

		internal static void Ensure() { var _ = Instance; }

		/// <summary>True on the thread that runs the frame loop (or before any frame ran).</summary>
		internal static bool IsLoopThread { get { return s_loopThread == 0 || s_loopThread == Thread.CurrentThread.ManagedThreadId; } }

		/// <summary>Runs the action now on the frame loop's thread, or at the dispatcher's next Update from any other thread.</summary>
		internal static void RunOnLoopThread(Action action)
		{
			if (IsLoopThread) action();
			else s_posted.Enqueue(action);
		}

		/// <summary>Queues the action for the dispatcher's next Update; safe from any thread.</summary>
		public static void Post(Action<object> action, object state) { s_posted.Enqueue(() => action(state)); }

		internal static Work AddWork(FrameCountType type, Func<bool> step, int fromFrame)
		{
			var d = Instance;
			var work = new Work { m_step = step, m_fromFrame = fromFrame };
			(type == FrameCountType.EndOfFrame ? d.m_endOfFrame : d.m_update).Add(work);
			return work;
		}
		/// <summary>Work whose step runs each frame from the next one on.</summary>
		internal static Work AddWork(FrameCountType type, Func<bool> step) { return AddWork(type, step, Time.frameCount + 1); }
		/// <summary>Work checked at each Update before any other: it notices GameObjects destroyed since the last frame.</summary>
		internal static Work AddDestroyWatch(Func<bool> step)
		{
			var work = new Work { m_step = step, m_fromFrame = Time.frameCount + 1 };
			Instance.m_destroyWatch.Add(work);
			return work;
		}
		internal static Work AddLateUpdateWork(Func<bool> step)
		{
			var work = new Work { m_step = step, m_fromFrame = Time.frameCount + 1 };
			Instance.m_lateUpdate.Add(work);
			return work;
		}

		public static void StartUpdateMicroCoroutine(IEnumerator routine)
		{
			if (routine == null) return;
			if (!StepMicro(routine)) return;
			AddWork(FrameCountType.Update, () => StepMicro(routine));
		}
		public static void StartEndOfFrameMicroCoroutine(IEnumerator routine)
		{
			if (routine == null) return;
			AddWork(FrameCountType.EndOfFrame, () => StepMicro(routine), Time.frameCount);
		}
		/// <summary>A micro coroutine moves one step per frame, whatever it yields.</summary>
		static bool StepMicro(IEnumerator routine)
		{
			try { return routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); return false; }
		}

		public static new Coroutine StartCoroutine(IEnumerator routine)
		{
			return ((MonoBehaviour)Instance).StartCoroutine(routine);
		}

		/// <summary>Destroys dispatchers other than the one in use.</summary>
		public static void CullAllExcessDispatchers()
		{
			foreach (var d in FindObjectsOfType<MainThreadDispatcher>())
				if (d != s_instance) Destroy(d.gameObject);
		}

		public static IObservable<Unit> LateUpdateAsObservable()
		{
			var d = Instance;
			return d.m_onLateUpdate ?? (d.m_onLateUpdate = new Subject<Unit>());
		}
		public static IObservable<bool> OnApplicationPauseAsObservable()
		{
			var d = Instance;
			return d.m_onApplicationPause ?? (d.m_onApplicationPause = new Subject<bool>());
		}
		internal static IObservable<bool> OnApplicationFocusAsObservable()
		{
			var d = Instance;
			return d.m_onApplicationFocus ?? (d.m_onApplicationFocus = new Subject<bool>());
		}

		void Awake()
		{
			if (s_instance == null) s_instance = this;
			StartCoroutine(EndOfFrameLoop());
		}

		void OnDestroy()
		{
			if (s_instance == this) s_instance = null;
			foreach (var list in new[] { m_destroyWatch, m_update, m_lateUpdate, m_endOfFrame }) list.Clear();
		}

		void Update()
		{
			s_loopThread = Thread.CurrentThread.ManagedThreadId;
			while (s_posted.TryDequeue(out var action))
			{
				try { action(); } catch (Exception e) { Debug.LogException(e); }
			}
			Run(m_destroyWatch);
			Run(m_update);
		}

		void LateUpdate()
		{
			Run(m_lateUpdate);
			if (m_onLateUpdate != null)
				try { m_onLateUpdate.OnNext(Unit.Default); } catch (Exception e) { Debug.LogException(e); }
		}

		IEnumerator EndOfFrameLoop()
		{
			var wait = new WaitForEndOfFrame();
			while (true)
			{
				yield return wait;
				Run(m_endOfFrame);
			}
		}

		void OnApplicationPause(bool pause) { m_onApplicationPause?.OnNext(pause); }
		void OnApplicationFocus(bool focus) { m_onApplicationFocus?.OnNext(focus); }

		/// <summary>Steps the work that was there when the run began; work added meanwhile waits for the next run.</summary>
		static void Run(List<Work> list)
		{
			int count = list.Count, frame = Time.frameCount;
			for (int i = 0; i < count && i < list.Count; i++)
			{
				var w = list[i];
				if (w.m_done || w.m_fromFrame > frame) continue;
				bool keep;
				try { keep = w.m_step(); }
				catch (Exception e) { Debug.LogException(e); keep = false; }
				if (!keep) w.Dispose();
			}
			list.RemoveAll(w => w.m_done);
		}
	}
}
