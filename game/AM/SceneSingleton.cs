/*
 * Keeps one instance of T per scene, found in the scene or created on a new GameObject, and
 * exposes it in two stages: EarlyInstance once Awake has registered it, and Instance only after
 * the OnInitialize coroutine has finished. Awake rejects duplicates, subscribes to App restarts
 * and starts initialization. Disabling, quitting or restarting runs OnFinalize and clears both
 * static slots.
 */
#define DEVELOPMENT

using System;
using System.Collections;

using UnityEngine;

namespace AM
{
	public abstract class SceneSingleton<T> : Singleton where T : SceneSingleton<T>
	{
		public static bool Initialized
		{
			get { return s_Instance != null; }
		}

		public static bool Instantiated
		{
			get { return s_EarlyInstance != null; }
		}

		public static T Instance
		{
			get
			{
				// An instance that is registered but still inside OnInitialize makes this getter
				// throw, for example when OnInitialize waits several frames.
				if (s_Instance) return s_Instance;
				if (!s_EarlyInstance) Instantiate();
				if (s_Instance) return s_Instance;

				throw new InvalidOperationException("SceneSingleton " + typeof(T) + ": Instance already created but still initializing. Use EarlyInstance to get Instance while initializing or wait until initialized using WaitUntilInitialized.");
			}
		}
		public static T EarlyInstance
		{
			get
			{
				if (s_EarlyInstance == null) Instantiate();
				return s_EarlyInstance;
			}
		}
		private bool m_Initialized;
		private static T s_Instance;
		private static T s_EarlyInstance;

		/// <summary>
		/// Returning false leaves finalization on quit and restart to OnDisable alone.
		/// </summary>
		protected virtual bool AllowEarlyFinalization
		{
			get { return true; }
		}

		public static IEnumerator WaitUntilInitialized()
		{
			var instance = EarlyInstance;
			// When no instance is initialized yet, the loop below polls once per frame until
			// Initialize sets s_Instance.
			if (instance != null && instance.m_Initialized) yield break;
			while (s_Instance == null) yield return null;
		}

		protected virtual IEnumerator OnInitialize() { return null; }
		protected virtual void OnAfterInitialize() { }
		protected virtual void OnFinalize() { }

		protected sealed override void Awake()
		{
			base.Awake();
			if (s_EarlyInstance && s_EarlyInstance != this)
			{
				Debug.LogError("SceneSingleton " + typeof(T) + ": Instance already registered! Destroying duplicate!", this);
				enabled = false;
				Destroy(this);
			}
			else
			{
				// Registering here lets EarlyInstance return this object while OnInitialize is
				// still running.
				s_EarlyInstance = (T)this;
				App.OnWillRestart += HandleWillRestart;
				// When OnInitialize returns null, Initialize has no yield to wait on, so
				// initialization finishes during Awake itself.
				StartCoroutine(Initialize());
			}
		}

		protected sealed override void Start()
		{
			base.Start();
		}

		protected sealed override void OnEnable()
		{
			base.OnEnable();
		}

		protected sealed override void OnDisable()
		{
			FinalizeIfRequired();
			base.OnDisable();
		}

		protected sealed override void OnDestroy()
		{
			App.OnWillRestart -= HandleWillRestart;
			base.OnDestroy();
		}

		protected override void OnApplicationQuit()
		{
			base.OnApplicationQuit();
			if (AllowEarlyFinalization) FinalizeIfRequired();
		}

		private void HandleWillRestart(RestartMode mode)
		{
			if (AllowEarlyFinalization) FinalizeIfRequired();
		}

		private static void Instantiate()
		{
			if (IsApplicationQuiting) throw new InvalidOperationException("Singleton " + typeof(T) + ": Instance already destroyed on application quit. Use OnApplicationQuit message for last operations on Singleton.");

			var instance = FindObjectOfType<T>();
			if (instance)
			{
				s_EarlyInstance = instance;
				// A found instance that is still initializing fills only the early slot.
				if (instance.m_Initialized) s_Instance = instance;
			}
			else s_EarlyInstance = new GameObject(typeof(T).ToString(), typeof(T)).GetComponent<T>();
		}

		private IEnumerator Initialize()
		{
			IEnumerator init = OnInitialize();
			if (init != null) yield return init;
			m_Initialized = true;
			s_Instance = (T)this;
			OnAfterInitialize();
		}

		private void FinalizeIfRequired()
		{
			// The flag makes OnFinalize run at most once per initialization, even though disable,
			// quit and restart can all reach this method.
			if (m_Initialized) { m_Initialized = false; OnFinalize(); }
			if (s_Instance == this) s_Instance = null;
			if (s_EarlyInstance == this) s_EarlyInstance = null;
		}
	}
}
