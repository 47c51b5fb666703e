// Stand-in for Unity's player loop. The one member set Unity itself doesn't have: the start and the tests call
// EngineLoop.Frame()/RunUntil() to run frames, and Reset() for a fresh world with build scene 0 loaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Object> s_assets = new List<Object>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static readonly List<Action> s_mainThread = new List<Action>();

		class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }

		/// <summary>Game time added per frame (Time.deltaTime at timeScale 1).</summary>
		public static float FrameTime = 1f / 30f;
		/// <summary>Exceptions Unity would have logged from scripts' messages and coroutines since the last Reset.</summary>
		public static int ExceptionCount { get; internal set; }
		public static bool HasQuit { get; private set; }

		/// <summary>Clears the world, then loads build scene 0 (built by its registered builder, if any).</summary>
		public static void Reset()
		{
			foreach (var root in AllRoots().ToList()) DestroyNow(root);
			s_behaviours.Clear(); s_assets.Clear(); s_coroutines.Clear(); s_destroyQueue.Clear(); s_operations.Clear(); s_invokes.Clear();
			lock (s_mainThread) s_mainThread.Clear();
			SceneManager.ResetScenes();
			Resources.ForgetLoaded();
			Time.ResetTime();
			Input.ResetInput();
			ExceptionCount = 0; HasQuit = false;
			SceneManager.LoadSceneNow(0, LoadSceneMode.Single);
		}

		/// <summary>Runs one frame: pending loads, Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys.</summary>
		public static void Frame()
		{
			Time.Advance();
			Action[] posted;
			lock (s_mainThread) { posted = s_mainThread.ToArray(); s_mainThread.Clear(); }
			foreach (var a in posted) Guard(a);
			foreach (var op in s_operations.ToList())
			{
				if (op.m_frame >= Time.frameCount) continue;
				if (!op.allowSceneActivation && op.m_work != null) { op.m_progress = 0.9f; continue; }
				s_operations.Remove(op);
				if (op.m_work != null) Guard(op.m_work);
				op.Complete();
			}
			foreach (var mb in s_behaviours.ToList())
				if (!mb.m_started && mb.isActiveAndEnabled && !mb.m_destroyed) { mb.m_started = true; Call(mb, "Start", null); }
			// Called once per frame whatever the time scale, unlike Unity, which calls FixedUpdate
			// on its fixed timestep, zero or more times a frame, and not at all while the time
			// scale is 0.
			Broadcast("FixedUpdate");
			Broadcast("Update");
			foreach (var inv in s_invokes.ToList())
			{
				if (Time.time < inv.at) continue;
				if (!inv.owner) { s_invokes.Remove(inv); continue; }
				if (inv.repeat > 0) inv.at += inv.repeat; else s_invokes.Remove(inv);
				if (inv.owner.isActiveAndEnabled || inv.repeat <= 0) Call(inv.owner, inv.method, null);
			}
			ResumeCoroutines(false);
			Broadcast("LateUpdate");
			ResumeCoroutines(true);
			foreach (var d in s_destroyQueue.ToList())
				if (d.Value <= Time.time) { s_destroyQueue.Remove(d); if (d.Key) DestroyNow(d.Key); }
		}

		/// <summary>Runs frames until the condition holds (checked before each frame); false if maxFrames ran out first.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 100000, int sleepMilliseconds = 0)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Frame();
				if (sleepMilliseconds > 0) System.Threading.Thread.Sleep(sleepMilliseconds);
			}
			return condition();
		}
		public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }

		/// <summary>Runs an action on the frame loop's thread at the next frame (Unity's main thread).</summary>
		internal static void Post(Action action) { lock (s_mainThread) s_mainThread.Add(action); }

		internal static void Quit()
		{
			if (HasQuit) return;
			Broadcast("OnApplicationQuit", true);
			HasQuit = true;
			foreach (var root in AllRoots().ToList()) DestroyNow(root);
		}

		static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (var c in s_coroutines.ToList())
			{
				if (c.m_done) { s_coroutines.Remove(c); continue; }
				if (c.IsReady(endOfFrame)) c.Advance();
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void StartCoroutine(Coroutine c) { s_coroutines.Add(c); c.Advance(); }

		internal static void Broadcast(string message, bool includeDisabled = false)
		{
			foreach (var mb in s_behaviours.ToList())
				if (!mb.m_destroyed && (includeDisabled || mb.isActiveAndEnabled)) Call(mb, message, null);
		}
		public static void SendApplicationMessage(string message, bool value)
		{
			foreach (var mb in s_behaviours.ToList())
				if (!mb.m_destroyed && FindMessage(mb.GetType(), message, 1) != null) Call(mb, message, value, 1);
		}

		static MethodInfo FindMessage(Type type, string name, int args)
		{
			if (!s_messages.TryGetValue(type, out var map)) s_messages[type] = map = new Dictionary<string, MethodInfo>();
			var key = name + args;
			if (map.TryGetValue(key, out var m)) return m;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
			return map[key] = m;
		}

		static bool Call(MonoBehaviour mb, string name, object arg, int args = 0)
		{
			var m = FindMessage(mb.GetType(), name, args);
			if (m == null) return false;
			try
			{
				var r = m.Invoke(mb, args == 0 ? null : new[] { arg });
				// Any message that returns an IEnumerator starts a coroutine here, Update and
				// LateUpdate included, unlike Unity, which reports an error when Update,
				// LateUpdate or FixedUpdate is written as a coroutine.
				if (r is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException, mb); }
			return true;
		}

		internal static void CallScriptableMessage(ScriptableObject so, string name)
		{
			var m = FindMessage(so.GetType(), name, 0);
			if (m == null) return;
			try { m.Invoke(so, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException, so); }
		}

		internal static bool Send(MonoBehaviour mb, string name, object value)
		{
			if (mb.m_destroyed) return false;
			if (value != null && FindMessage(mb.GetType(), name, 1) != null) return Call(mb, name, value, 1);
			return Call(mb, name, null, 0) || (value == null && Call(mb, name, null, 1));
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method) { s_invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method)); }
		internal static bool IsInvoking(MonoBehaviour owner, string method) { return s_invokes.Any(i => i.owner == owner && (method == null || i.method == method)); }

		// Objects
		internal static void Register(Object obj) { if (!(obj is GameObject) && !(obj is Component)) s_assets.Add(obj); }

		internal static IEnumerable<GameObject> AllRoots() { return SceneManager.AllSceneData().SelectMany(s => s.m_roots).ToList(); }
		internal static void AddRoot(GameObject go) { SceneManager.AddRoot(go); }
		internal static void RemoveRoot(GameObject go) { SceneManager.RemoveRoot(go); }

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			foreach (var a in s_assets.ToList()) if (!a.m_destroyed && type.IsInstanceOfType(a)) yield return a;
			foreach (var root in AllRoots())
				foreach (var go in root.SelfAndDescendants(includeInactive))
				{
					if (type.IsInstanceOfType(go)) yield return go;
					foreach (var c in go.m_components.ToList()) if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
				}
		}

		/// <summary>Brings every MonoBehaviour under go to the state its activation asks for: Awake, OnEnable, OnDisable.</summary>
		internal static void RefreshState(GameObject go)
		{
			if (go.transform.root.gameObject.m_isAsset) return;
			foreach (var g in go.SelfAndDescendants(true).ToList())
			{
				foreach (var c in g.m_components.ToList())
				{
					if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
					if (!mb.m_awoken && g.activeInHierarchy)
					{
						mb.m_awoken = true;
						s_behaviours.Add(mb);
						Call(mb, "Awake", null);
					}
					bool enable = mb.m_awoken && !mb.m_destroyed && mb.m_enabled && g.activeInHierarchy;
					if (enable && !mb.m_enableCalled) { mb.m_enableCalled = true; Call(mb, "OnEnable", null); }
					else if (!enable && mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable", null); }
					if (!g.activeInHierarchy) mb.StopAllCoroutines();
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			if (obj is GameObject go)
			{
				var all = go.SelfAndDescendants(true).ToList();
				var behaviours = all.SelectMany(g => g.m_components.OfType<MonoBehaviour>()).Where(b => !b.m_destroyed).ToList();
				foreach (var mb in behaviours) { mb.StopAllCoroutines(); if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable", null); } }
				foreach (var mb in behaviours) if (mb.m_awoken) Call(mb, "OnDestroy", null);
				foreach (var g in all) { foreach (var c in g.m_components) c.m_destroyed = true; g.m_destroyed = true; }
				foreach (var mb in behaviours) s_behaviours.Remove(mb);
				var t = go.transform;
				if (t.m_parent != null) { t.m_parent.m_children.Remove(t); t.m_parent = null; }
				else RemoveRoot(go);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					mb.StopAllCoroutines();
					if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable", null); }
					if (mb.m_awoken) Call(mb, "OnDestroy", null);
					s_behaviours.Remove(mb);
				}
				c.m_destroyed = true;
				c.gameObject?.m_components.Remove(c);
			}
			else
			{
				if (obj is ScriptableObject so) { CallScriptableMessage(so, "OnDisable"); CallScriptableMessage(so, "OnDestroy"); }
				obj.m_destroyed = true; s_assets.Remove(obj);
			}
		}

		internal static void QueueOperation(AsyncOperation op, Action work)
		{
			op.m_work = work; op.m_frame = Time.frameCount;
			s_operations.Add(op);
		}
	}
}
