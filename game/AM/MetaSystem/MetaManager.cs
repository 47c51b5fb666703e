using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AM.SaveSystem;
using UnityEngine;

namespace AM.MetaSystem
{
	/// <summary>
	/// Runs the meta game's data. Its GameObject (or children) carries the MetaBuckets that supply
	/// the meta objects, the MetaSaveReaders tried in turn for the player's state (the first that loads
	/// wins), the MetaSaveWriter, and the MetaComponents whose [MetaData] is saved with the objects.
	/// Initializing loads the objects into the MetaCollection, sets their [MetaData] defaults, calls
	/// the static and instance MetaAwake hooks, loads the save, turns the MetaDispatcher's events on
	/// and calls the MetaStart hooks; Instance is published after that. Every frame it calls MetaUpdate
	/// hooks, then (LateUpdate) runs the queued dispatcher listeners and writes a requested save unless
	/// auto save is suspended.
	/// </summary>
	public class MetaManager : Singleton<MetaManager>
	{
		[DevelopmentChannel("Meta")]
		internal class Development : DevelopmentBase<Development> { }

		private readonly MetaCollection m_metaCollection = new MetaCollection();
		private readonly List<MetaObject> m_updatedObjects = new List<MetaObject>();
		private MetaBucket[] m_buckets = new MetaBucket[0];
		private IMetaComponent[] m_components = new IMetaComponent[0];
		private bool m_loading = true;
		private bool m_saveRequested;

		/// <summary>
		/// Set by editor tools that change meta objects for their own use: nothing is saved meanwhile.
		/// </summary>
		public static bool EditorDisableSave { get; set; }

		/// <summary>
		/// While set, requested saves wait (for example during a loading screen); ForceSave still saves.
		/// </summary>
		public bool SuspendAutoSave { get; set; }

		public MetaCollection MetaCollection => m_metaCollection;

		/// <summary>
		/// Version written with the save; a save of a newer version is not loaded.
		/// </summary>
		public virtual ArchiveVersion SaveVersion => new ArchiveVersion(1, 0, 0);

		public static void RequestSaveIfHasInstance()
		{
			if (Initialized)
			{
				Instance.RequestSave();
			}
		}

		/// <summary>
		/// True until the objects and the save are loaded.
		/// </summary>
		public bool IsLoading()
		{
			return m_loading;
		}

		public T[] FindObjects<T>() where T : MetaObject
		{
			return m_metaCollection.FindObjects<T>().ToArray();
		}

		public MetaObject FindObject(string metaID)
		{
			return m_metaCollection.FindObject(metaID);
		}

		/// <summary>
		/// The save is written at the end of the frame (once, however many requests came).
		/// </summary>
		public void RequestSave()
		{
			m_saveRequested = true;
		}

		/// <summary>
		/// Saves now, even while auto save is suspended.
		/// </summary>
		public bool ForceSave()
		{
			return Save(true);
		}

		protected override IEnumerator OnInitialize()
		{
			m_loading = true;
			MetaDispatcher.Reset();
			m_metaCollection.Clear();
			m_metaCollection.LoadedDynamic += HandleLoadedDynamic;
			// Objects are set up and loaded without telling anyone; their properties may change.
			var eventsDisabled = MetaDispatcher.DisableEvents(allowPropertyChange: true);

			m_buckets = GetComponentsInChildren<MetaBucket>(true);
			foreach (var bucket in m_buckets)
			{
				yield return bucket.LoadObjects();
				if (bucket.Objects != null)
				{
					m_metaCollection.Add(bucket.Objects);
				}
			}

			m_components = GetComponentsInChildren<IMetaComponent>(true);
			m_metaCollection.Add(m_components);
			Development.Log("Loaded " + m_metaCollection.AllObjects.Count + " meta objects and " + m_components.Length + " components.");

			var objects = m_metaCollection.AllObjects.ToArray();
			foreach (var metaObject in objects)
			{
				MetaReflection.FindType(metaObject).ResetData(metaObject);
			}

			CallStaticHooks(objects, type => type.StaticAwakeHooks);
			foreach (var metaObject in objects)
			{
				MetaReflection.FindType(metaObject).CallAwake(metaObject);
			}

			yield return LoadSave();

			eventsDisabled.Dispose();
			MetaDispatcher.Enabled = true;
			// Auto save: any change of the meta state asks for a save (written at the end of the frame).
			MetaDispatcher.OnPropertyChanged += RequestSave;
			MetaDispatcher.OnObjectCreated += RequestSave;
			MetaDispatcher.OnObjectDestroyed += RequestSave;

			objects = m_metaCollection.AllObjects.ToArray();
			CallStaticHooks(objects, type => type.StaticStartHooks);
			foreach (var metaObject in objects)
			{
				var type = MetaReflection.FindType(metaObject);
				type.CallStart(metaObject);
				if (type.HasUpdate)
				{
					m_updatedObjects.Add(metaObject);
				}
			}

			m_loading = false;
			Development.Log("Meta initialized.");
		}

		/// <summary>
		/// Components write their last state; a save still requested is written.
		/// </summary>
		protected override void OnWillFinalize()
		{
			foreach (var component in m_components)
			{
				if (component as UnityEngine.Object)
				{
					component.CallOnBeforeFinalize(this);
				}
			}

			if (m_saveRequested)
			{
				Save(true);
			}
		}

		protected override void OnFinalize()
		{
			MetaDispatcher.OnPropertyChanged -= RequestSave;
			MetaDispatcher.OnObjectCreated -= RequestSave;
			MetaDispatcher.OnObjectDestroyed -= RequestSave;
			foreach (var metaObject in m_metaCollection.DynamicObjects.ToArray())
			{
				MetaDispatcher.NotifyObjectDestroyed(metaObject);
				Destroy(metaObject);
			}

			MetaDispatcher.Reset();
			m_metaCollection.LoadedDynamic -= HandleLoadedDynamic;
			m_metaCollection.Clear();
			m_updatedObjects.Clear();

			foreach (var bucket in m_buckets)
			{
				if (bucket && bucket.Objects != null)
				{
					bucket.UnloadObjects();
				}
			}
		}

		private void Update()
		{
			for (int i = 0; i < m_updatedObjects.Count; i++)
			{
				MetaReflection.FindType(m_updatedObjects[i]).CallUpdate(m_updatedObjects[i]);
			}
		}

		private void LateUpdate()
		{
			MetaDispatcher.InvokeListeners();

			if (m_saveRequested && !SuspendAutoSave && !m_loading && !EditorDisableSave)
			{
				Save(false);
			}
		}

		/// <summary>
		/// The readers are tried in order until one loads; with none, the game starts new.
		/// </summary>
		private IEnumerator LoadSave()
		{
			foreach (var reader in GetComponentsInChildren<MetaSaveReader>(true))
			{
				var loaded = false;
				var load = reader.Load(SaveVersion, m_metaCollection, m_metaCollection, result => loaded = result);
				while (true)
				{
					// A save that throws while it is read counts as not loaded.
					try
					{
						if (!load.MoveNext())
						{
							break;
						}
					}
					catch (Exception e)
					{
						Debug.LogException(e, reader);
						break;
					}

					yield return load.Current;
				}

				if (loaded)
				{
					Development.Log("Loaded meta save with " + reader.GetType().Name + ".");
					yield break;
				}
			}

			Development.Log("No meta save loaded: new game.");
		}

		private bool Save(bool forced)
		{
			if (EditorDisableSave)
			{
				Development.Log("Meta save disabled.");
				return false;
			}

			if (m_loading)
			{
				Development.LogWarning("Meta state is still loading: not saved.");
				return false;
			}

			var writer = GetComponentInChildren<MetaSaveWriter>(true);
			if (writer == null)
			{
				Development.LogWarning("No MetaSaveWriter: meta state not saved.");
				return false;
			}

			m_saveRequested = false;
			var saved = writer.Save(SaveVersion, m_metaCollection, m_metaCollection, forced);
			if (saved)
			{
				Development.Log("Meta state saved.");
			}
			else
			{
				Development.LogError("Failed to save the meta state!");
			}

			return saved;
		}

		private void HandleLoadedDynamic()
		{
			foreach (var component in m_components)
			{
				component.CallOnLoadedDynamic(this);
			}
		}

		/// <summary>
		/// Each class's static hook runs once, base classes first.
		/// </summary>
		private static void CallStaticHooks(IEnumerable<MetaObject> objects, Func<MetaReflection.Type, IEnumerable<MethodInfo>> hooks)
		{
			var called = new HashSet<MethodInfo>();
			foreach (var metaObject in objects)
			{
				foreach (var hook in hooks(MetaReflection.FindType(metaObject)))
				{
					if (called.Add(hook))
					{
						MetaReflection.Type.Call(hook, null);
					}
				}
			}
		}
	}
}
