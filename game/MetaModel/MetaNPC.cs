/*
 * Holds an NPC's inspector setup (name, prefab, skins, scenarios, lock flag and starting POI
 * group) together with its saved and runtime state. On the first MetaStart, guarded by
 * m_initialized, the initial inspector values are copied into the tagged fields. InitializeRuntime
 * then derives the runtime values from them: the lock flag, a fallback skin, the start POI and the
 * current POI group. ResetNavigation and SwitchToNavigationImmediate only raise UnityEvents for
 * listeners to act on.
 */
using System.Collections.Generic;
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace MetaModel
{
	[WorkbookLoad("NPCs")]
	[WorkbookAssetPath("NPCs")]
	public class MetaNPC : MetaObject, NameObject, ILockable
	{
		#region Inspector Variables

		[WorkbookAlias("Name")]
		[SerializeField] protected LocaleString m_defaultName;
	    [SerializeField] protected LazyPrefab m_NPCPrefab;
		[SerializeField] protected List<MetaNPCSkin> m_skins;
		[SerializeField] protected List<MetaNPCScenario> m_scenarios;
		[SerializeField] protected bool m_initialLocked;
		[SerializeField] protected MetaNPCSkin m_initialSelectedSkin;
		[SerializeField] protected MetaNPCScenario m_initialDefaultScenario;
		[SerializeField] protected NPCPoiGroupData m_initialPoiGroup;
		#endregion Inspector Variables
		
		#region Runtime variables

		/// <summary>
		/// m_lockedSaved is the tagged value; m_locked is the runtime copy, reloaded from it by
		/// InitializeRuntime, so setting Locked alone does not change m_lockedSaved.
		/// </summary>
		[MetaData(true)] protected bool m_lockedSaved;
		protected bool m_locked;
		[MetaData] protected MetaNPCSkin m_selectedSkin;
		[MetaData] protected MetaNPCScenario m_defaultScenario;
		[MetaData] protected NPCPoiGroupData m_startPoiGroup;
		/// <summary>
		/// Stays null until a name is set, and ObjectName then falls back to the localized default
		/// name.
		/// </summary>
		[MetaData, MetaDataSerializedAs("m_name")] protected string m_objectName;

		/// <summary>
		/// Makes MetaStart copy the initial values only once; later starts keep the stored ones.
		/// </summary>
		[MetaData] protected bool m_initialized;
		
		public UnityEvent OnResetNavigation;
		public UnityEvent OnSwitchToNavigation;
		#endregion Runtime variables
		
		
		#region Properties
		public NPCPoiData StartPoi { get; private set; }

		public string ObjectName
		{
			get => m_objectName ?? m_defaultName;
			set => PropertySetter(ref m_objectName, value);
		}

		public bool Locked
		{
			get => m_locked;
			set => PropertySetter(ref m_locked, value);
		}

		public bool LockedSaved
		{
			get => m_lockedSaved;
			set => m_lockedSaved = value;
		}
		
		public NPCScenarioVariant CurrentScenario { get; set; }
		public int CurrentScenarioStepId { get; set; }
		public NPCPoiGroupData CurrentPoiGroup { get; set; }

		public NPCPoiGroupData StartPoiGroup
		{
			get => m_startPoiGroup;
			set
			{
				// Assigns directly, without PropertySetter, unlike Locked or SelectedSkin.
				if (value != m_startPoiGroup)
				{
					m_startPoiGroup = value;
				}
			}
		}
		
		/// <summary>
		/// Indexes the current scenario's steps by CurrentScenarioStepId, so it fails when no
		/// scenario is set or the id is out of range.
		/// </summary>
		public NPCScenarioStep CurrentScenarioStep => CurrentScenario.Steps[CurrentScenarioStepId];
		
		public LazyPrefab NPCPrefab => m_NPCPrefab;
		
		public List<MetaNPCScenario> Scenarios => m_scenarios;

		public MetaNPCScenario DefaultScenario
		{
			get => m_defaultScenario;
			set => m_defaultScenario = value;
		}

		public List<MetaNPCSkin> Skins => m_skins;

		public LocaleString DefaultName => m_defaultName;
		public bool InitialLocked => m_initialLocked;
		public MetaNPCScenario InitialDefaultScenario => m_initialDefaultScenario;
		public NPCPoiGroupData InitialPoiGroup => m_initialPoiGroup;
		
		public MetaNPCSkin SelectedSkin
		{
			get => m_selectedSkin;
			set => PropertySetter(ref m_selectedSkin, value);
		}

		public MetaNPCSkin DefaultSkin => m_initialSelectedSkin;
		#endregion Properties
		
		protected void MetaStart()
		{
			if (!m_initialized)
			{
				m_lockedSaved = m_initialLocked;
				m_locked = m_lockedSaved;
				m_selectedSkin = m_initialSelectedSkin;
				m_defaultScenario = m_initialDefaultScenario;
				m_startPoiGroup = m_initialPoiGroup;

				m_initialized = true;

				// The default skin is marked as collected and seen, so it does not show as a new
				// item.
				if (DefaultSkin != null)
				{
					DefaultSkin.MyCollectionState = CollectionState.CollectedSeen;
				}
			}
		}

		/// <summary>
		/// Reads the values MetaStart seeds on first start, so on a fresh object it gives
		/// meaningful results only after MetaStart has run.
		/// </summary>
		public void InitializeRuntime()
		{
			m_locked = m_lockedSaved;
			
			// A stored skin is kept; only a missing one falls back to the first skin in the list.
			if (m_selectedSkin == null && m_skins.Count > 0)
			{
				m_selectedSkin = m_skins[0];
			}
			
			// With a null or empty group, only a warning is logged and StartPoi keeps its previous
			// value; CurrentPoiGroup is assigned either way.
			if (StartPoiGroup == null || StartPoiGroup.Pois.Count == 0)
			{
				Debug.LogWarning($"{this} has empty or null start poi group");
			}
			else
			{
				StartPoi = StartPoiGroup.Pois[0];
			}
			CurrentPoiGroup = StartPoiGroup;
		}

		public void ResetNavigation()
		{
			OnResetNavigation.Invoke();
		}

		public void SwitchToNavigationImmediate()
		{
			OnSwitchToNavigation.Invoke();
		}
	}
}
