using System;
using System.Collections;

using UnityEngine;

namespace AM
{
	/// <summary>
	/// Persistent counterpart of SceneSingleton. The instance is parented under ParentContainer
	/// (Singleton.Container by default, which is kept with DontDestroyOnLoad), so it survives scene
	/// loads. It is created from the prefab named by [StaticPrefab] when that prefab loads from
	/// Resources, otherwise on a new GameObject.
	/// On App restart it stops being Operational at OnWillRestart. Once the scenes are unloaded
	/// (OnRestart) an initialized instance runs OnRestart(mode) while holding a
	/// HoldEmptyRestartScene lock, so the start scene is loaded only after that routine ends. Then,
	/// if ShouldRestart is true, it is finalized and destroyed, and the next access creates a fresh
	/// one; otherwise it stays and is Operational again.
	/// </summary>
	public abstract class Singleton<T> : Singleton where T : Singleton<T>
	{
		public static bool Initialized
		{
			get { return s_Instance != null; }
		}

		public static bool Instantiated
		{
			get { return s_EarlyInstance != null; }
		}

		/// <summary>
		/// Set by the subclass while its OnInitialize runs to report that it gave up. Instance is
		/// then never published; only EarlyInstance reaches the object. Cleared when that object is
		/// finalized.
		/// </summary>
		public static bool InitializationFailed
		{
			get { return s_InitializationFailed; }
			protected set { s_InitializationFailed = value; }
		}

		/// <summary>
		/// Initialized, not failed, and no App restart is running.
		/// </summary>
		public static bool Operational
		{
			get { return s_Instance != null && !s_InitializationFailed && !s_Instance.m_Restarting; }
		}

		public static T Instance
		{
			get
			{
				if (s_Instance) return s_Instance;
				if (!s_EarlyInstance) CreateInstance();
				if (s_Instance) return s_Instance;

				// Reached when the component exists but OnInitialize has not finished or has failed,
				// so only EarlyInstance is set.
				throw new InvalidOperationException("Singleton " + typeof(T) + ": Instance already created but not initialized (still initializing or initialization failed). Use EarlyInstance to get Instance while initializing or wait until initialized using WaitUntilInitialized.");
			}
		}

		public static T EarlyInstance
		{
			get
			{
				if (s_EarlyInstance == null) CreateInstance();
				return s_EarlyInstance;
			}
		}

		private bool m_Initialized;
		private bool m_Restarting;
		private bool m_WillFinalizeCalled;
		private IDisposable m_RestartLock;
		private static T s_Instance;
		private static T s_EarlyInstance;
		private static bool s_InitializationFailed;

		/// <summary>
		/// Parent of the singleton's GameObject, set in Awake.
		/// </summary>
		protected virtual Transform ParentContainer
		{
			get { return Container; }
		}

		/// <summary>
		/// True: finalized and destroyed after OnRestart, so a fresh one is created on next access.
		/// False: kept across restarts.
		/// </summary>
		protected virtual bool ShouldRestart
		{
			get { return true; }
		}

		/// <summary>
		/// Like SceneSingleton.WaitUntilInitialized, this keeps waiting while initialization has
		/// failed.
		/// </summary>
		public static IEnumerator WaitUntilInitialized()
		{
			// This access creates the singleton if none exists yet.
			var instance = EarlyInstance;
			if (instance != null && instance.m_Initialized) yield break;
			while (s_Instance == null) yield return null;
		}

		protected virtual IEnumerator OnInitialize() { return null; }
		protected virtual void OnAfterInitialize() { }

		/// <summary>
		/// Runs before OnFinalize, only for an initialized instance. On restart it runs at
		/// App.OnWillRestart, while the scenes are still loaded, and OnFinalize follows after
		/// OnRestart.
		/// </summary>
		protected virtual void OnWillFinalize() { }
		protected virtual void OnFinalize() { }

		/// <summary>
		/// Runs on an initialized instance after the scenes have been unloaded; the restart waits
		/// for the returned routine.
		/// </summary>
		protected virtual IEnumerator OnRestart(RestartMode mode) { return null; }

		protected sealed override void Awake()
		{
			base.Awake();
			if (s_EarlyInstance && s_EarlyInstance != this)
			{
				// Only the component is destroyed, not its GameObject.
				Debug.LogError("Singleton " + typeof(T) + ": Instance already registered! Destroying duplicate!", this);
				enabled = false;
				Destroy(this);
			}
			else
			{
				s_EarlyInstance = (T)this;
				transform.SetParent(ParentContainer, false);
				App.OnWillRestart += HandleWillRestart;
				App.OnRestart += HandleRestart;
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
			// A deactivated or destroyed object's restart routine no longer runs, so its lock is
			// let go here.
			ReleaseRestartLock();
			base.OnDisable();
		}

		protected sealed override void OnDestroy()
		{
			base.OnDestroy();
		}

		protected override void OnApplicationQuit()
		{
			base.OnApplicationQuit();
			FinalizeIfRequired();
		}

		private void HandleWillRestart(RestartMode mode)
		{
			m_Restarting = true;
			if (ShouldRestart && m_Initialized)
			{
				m_WillFinalizeCalled = true;
				OnWillFinalize();
			}
		}

		private void HandleRestart(RestartMode mode)
		{
			m_RestartLock = App.RestartLock(RestartLockType.HoldEmptyRestartScene);
			StartCoroutine(Restart(mode));
		}

		private IEnumerator Restart(RestartMode mode)
		{
			if (m_Initialized)
			{
				IEnumerator restart = OnRestart(mode);
				if (restart != null) yield return restart;
			}

			if (ShouldRestart)
			{
				FinalizeIfRequired();
				Destroy(gameObject);
			}
			else
			{
				m_Restarting = false;
			}

			ReleaseRestartLock();
		}

		private void ReleaseRestartLock()
		{
			if (m_RestartLock == null) return;
			m_RestartLock.Dispose();
			m_RestartLock = null;
		}

		private static void CreateInstance()
		{
			if (IsApplicationQuiting) throw new InvalidOperationException("Singleton " + typeof(T) + ": Instance already destroyed on application quit. Use OnApplicationQuit message for last operations on Singleton.");

			T prefab = LoadPrefab();
			// Awake has already registered the new component; the assignment also covers a prefab
			// whose root is inactive, where Awake waits until it is activated.
			s_EarlyInstance = prefab ? Instantiate(prefab) : new GameObject(typeof(T).ToString(), typeof(T)).GetComponent<T>();
		}

		/// <summary>
		/// Null when T has no [StaticPrefab], when the prefab does not load from Resources, or when
		/// it has no T component.
		/// </summary>
		private static T LoadPrefab()
		{
			var attribute = (StaticPrefabAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(StaticPrefabAttribute));
			if (attribute == null) return null;
			var prefab = Resources.Load<GameObject>(ResourcesHelper.ToResourcePath(attribute.PrefabPath));
			return prefab ? prefab.GetComponent<T>() : null;
		}

		private IEnumerator Initialize()
		{
			IEnumerator init = OnInitialize();
			if (init != null) yield return init;
			// Nothing is published for an object finalized meanwhile (for example by a restart) or
			// for a failed initialization.
			if (s_EarlyInstance != this || s_InitializationFailed) yield break;
			m_Initialized = true;
			// Instance becomes visible only after the OnInitialize coroutine has fully run, so
			// OnAfterInitialize can already use it.
			s_Instance = (T)this;
			OnAfterInitialize();
		}

		/// <summary>
		/// Runs from OnDisable too, so disabling the component finalizes it. Clearing the statics
		/// lets the next access create a new one; a finalized object no longer takes part in
		/// restarts.
		/// </summary>
		private void FinalizeIfRequired()
		{
			App.OnWillRestart -= HandleWillRestart;
			App.OnRestart -= HandleRestart;
			if (m_Initialized)
			{
				m_Initialized = false;
				if (!m_WillFinalizeCalled) OnWillFinalize();
				OnFinalize();
			}
			if (s_Instance == this) s_Instance = null;
			if (s_EarlyInstance == this)
			{
				s_EarlyInstance = null;
				s_InitializationFailed = false;
			}
		}
	}
}
