/*
 * Holds a quest's saved state machine (NotStarted, Pending, Working, Done, Finished) and the
 * effects tied to it. A quest turns Pending once every unlocking quest is Finished, listening on
 * their QuestState until then. PayAndStart spends flames and moves to Working; Work starts or
 * finishes the decorations and waits on their build state to reach Done; Finish closes the quest.
 * StabilizeSaveState applies POI, lock and unlock changes and records this in m_stabilized, which
 * MetaStart checks on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using LazyUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace MetaModel
{
	[WorkbookLoad("Quests"), WorkbookAssetPath("Quests")]
	public class MetaQuest : MetaObject
	{
		[Serializable]
		public class UnityEventQuest : UnityEvent<MetaQuest>
		{
		}

		public enum QuestState
		{
			NotStarted,
			Pending,
			Working,
			Done,
			Finished
		}
		
		/// <summary>
		/// Persisted. The enum order matters because IsActive, WasStarted and MetaStart compare
		/// states with &lt; and &gt;=, and CheatFinish steps through the states by adding one.
		/// </summary>
		[MetaData(QuestState.NotStarted)]
		protected QuestState m_state;

		[SerializeField]
		protected LocaleString m_description;

		[SerializeField]
		protected LazySprite m_icon;

		[SerializeField]
		protected MetaQuest[] m_unlockingQuests;
		
		[SerializeField]
		protected MetaQuestGroup m_group;

		[SerializeField]
		protected MetaDecoration[] m_decorations;

		[SerializeField]
		protected MetaStartButtonType m_startButtonType;

		[SerializeField]
		[ValidateCount(0, Operators.GreaterOrEqual, null, InfoMessageType.Error)]
		protected int m_startCost;
		
		[SerializeField]
		protected NPCPoiGroupData[] m_startPoiChanges;
		
		[SerializeField]
		protected MetaObject[] m_metaObjectsToLock;
		
		[SerializeField]
		protected MetaObject[] m_metaObjectsToUnlock;
		
		[MetaData(null)]
		protected bool m_stabilized;
		
		public QuestState State
		{
			get => m_state;
			protected set => PropertySetter(ref m_state, value, MetaProperties.QuestState);
		}

		public LocaleString Description =>
			m_description;

		public LazySprite Icon =>
			m_icon;

		public MetaDecoration[] Decorations =>
			m_decorations;

		public int StartCost =>
			m_startCost;
		
		public MetaQuest[] UnlockingQuests =>
			m_unlockingQuests;

		public MetaQuestGroup Group =>
			m_group;

		public MetaObject[] MetaObjectsToUnlock =>
			m_metaObjectsToUnlock;

		public bool IsActive =>
			(State >= QuestState.Pending && State < QuestState.Finished);

		public bool WasStarted =>
			(State >= QuestState.Working);

		public bool IsDone =>
			State == QuestState.Done;

		public bool IsWorking =>
			State == QuestState.Working;

		public bool IsFinished =>
			State == QuestState.Finished;

		[UsedImplicitly]
		public string StartButtonText =>
			m_startButtonType.m_type.text;

		/// <summary>
		/// Longest chain of unlocking quests above this one. A quest with none gives 0, so for A
		/// unlocked by B unlocked by C: C gives 0, B gives 1 and A gives 2. A quest listing itself
		/// returns int.MaxValue.
		/// </summary>
		public int PredecessorsCount
		{
			get
			{
				int pScore = 0;
				foreach (var uq in m_unlockingQuests)
				{
					if (uq == this)
					{
						return int.MaxValue;
					}
					
					pScore = Math.Max(pScore, uq.PredecessorsCount);
				}

				return pScore + (m_unlockingQuests.Length == 0 ? 0 : 1);
			}
		}

		protected virtual void MetaStart()
		{
			if (State == QuestState.NotStarted)
			{
				if (UnlockingQuestsAreFinished())
				{
					Activate();
				}
				else
				{
					RegisterUnlockingQuestStateChange();
				}
			}

			// A quest saved mid-Working is completed on load: its decorations are finished and it
			// jumps to Done without waiting for build events.
			if (State == QuestState.Working)
			{
				foreach (var decoration in m_decorations)
				{
					decoration.FinishBuilding();
				}

				State = QuestState.Done;
			}

			if (State >= QuestState.Done && !m_stabilized)
			{
				StabilizeSaveState();
			}
		}

		protected bool UnlockingQuestsAreFinished()
		{
			// A null list counts as not finished; an empty one counts as finished.
			return UnlockingQuests != null && UnlockingQuests.All(x => x.State == QuestState.Finished);
		}

		protected void RegisterUnlockingQuestStateChange()
		{
			foreach (var parentQuest in UnlockingQuests)
			{
				MetaDispatcher.AddObjectPropertyDependency(parentQuest, MetaProperties.QuestState, HandleUnlockingQuestStateChange);
			}
		}

		protected void HandleUnlockingQuestStateChange()
		{
			if (UnlockingQuestsAreFinished())
			{
				Activate();
			}
		}
		
		/// <summary>
		/// Also removes the unlocking-quest listeners, since this is reached from
		/// HandleUnlockingQuestStateChange as well as from MetaStart.
		/// </summary>
		public virtual void Activate()
		{
			State = QuestState.Pending;
			foreach (var parentQuest in UnlockingQuests)
			{
				MetaDispatcher.RemObjectPropertyDependency(parentQuest, MetaProperties.QuestState, HandleUnlockingQuestStateChange);
			}
		}
		
		public virtual void PayAndStart()
		{
			if (WasStarted)
			{
				return;
			}

			// When Take returns false the quest stays unstarted; State only advances after the
			// cost is paid.
			if (!MetaControllers.Instance.Flames.Take(m_startCost))
			{
				return;
			}

			State = QuestState.Working;
			
			Work();
		}

		public virtual void Work()
		{
			StabilizeSaveState();

			var refresh = false;
			foreach (var d in m_decorations)
			{
				// Decorations with an active view build visibly. The rest are finished at once,
				// before their listener is added, so their change is missed and an immediate
				// readiness check is forced instead.
				if (d.ActiveViewsCount > 0)
				{
					d.StartBuilding();
				}
				else
				{
					d.FinishBuilding();
					refresh = true; 
				}

				MetaDispatcher.AddObjectPropertyDependency(d, MetaProperties.DecorationState, CheckIfDecorationsReady);
			}

			// With no decorations, the quest goes straight to Done.
			if (refresh || m_decorations.Length == 0)
			{
				CheckIfDecorationsReady();
			}
		}
		
		public virtual void Finish()
		{
			State = QuestState.Finished;
		}

		/// <summary>
		/// Collects this quest and its unfinished ancestors, ancestors first, and cheat-finishes
		/// them in that order.
		/// </summary>
		public void CheatFinishToThis()
		{
			var list = new List<MetaQuest>();
			GetPreviousUnfinishedQuests(ref list);

			foreach (var q in list)
			{
				q.CheatFinish();
			}
		}

		protected virtual void CheatFinish()
		{
			// Steps one value at a time so the property setter sees each intermediate state in
			// turn, e.g. Pending to Working to Done to Finished.
			while (!IsFinished)
			{
				State = (QuestState) ((int) State + 1);
			}

			foreach (var d in m_decorations)
			{
				d.FinishBuilding();
			}

			StabilizeSaveState();
		}

		private void CheckIfDecorationsReady()
		{
			// Runs on every decoration state change and completes the quest only once all
			// decorations are Built.
			if (m_decorations == null || 
			    m_decorations.Length == 0 || 
			    m_decorations.All(x => x.DecorationState == MetaDecoration.State.Built))
			{
				HandleDecorationsReady();
			}
		}

		private void HandleDecorationsReady()
		{
			foreach (var d in m_decorations)
			{
				MetaDispatcher.RemObjectPropertyDependency(d, MetaProperties.DecorationState, CheckIfDecorationsReady);
			}

			State = QuestState.Done;
		}
		
		private void OnDestroy()
		{
			// Removes only the listeners that the current State would have registered.
			if (State == QuestState.Working)
			{
				foreach (var d in m_decorations)
				{
					MetaDispatcher.RemObjectPropertyDependency(d, MetaProperties.DecorationState, CheckIfDecorationsReady);
				}
			}
			else if (State == QuestState.NotStarted)
			{
				foreach (var parentQuest in UnlockingQuests)
				{
					MetaDispatcher.RemObjectPropertyDependency(parentQuest, MetaProperties.QuestState, HandleUnlockingQuestStateChange);
				}
			}
		}

		// Some quests may have other sides effects (whether they be locking/unlocking metaobjects,
		// changing locations of MetaNPCs through their StartPois etc).
		// Those specific quests should override this method to handle their effects.
		// It should be called in initial call to MetaStart (or later, but that is really discouraged).
		// Note: that if state is already > Working, it has already been called before.
		protected virtual void StabilizeSaveState()
		{
			foreach (var change in m_startPoiChanges)
			{
				change.SaveAsStartPoi();
			}

			foreach (var metaObject in m_metaObjectsToUnlock)
			{
				// Entries that are not ILockable are logged and skipped rather than throwing.
				var lockable = metaObject as ILockable;
				if (lockable != null)
				{
					lockable.LockedSaved = false;
				}
				else
				{
					Debug.LogError("Tried to unlock " + metaObject.MetaID + " but it is not ILockable");
				}
			}

			// Runs after the unlock pass, so an object listed in both arrays ends locked.
			foreach (var metaObject in m_metaObjectsToLock)
			{
				var lockable = metaObject as ILockable;
				if (lockable != null)
				{
					lockable.LockedSaved = true;
				}
				else
				{
					Debug.LogError("Tried to lock " + metaObject.MetaID + " but it is not ILockable");
				}
			}

			m_stabilized = true;
		}
		
		private void GetPreviousUnfinishedQuests(ref List<MetaQuest> list)
		{
			foreach (var q in m_unlockingQuests)
			{
				if (!q.IsFinished && !list.Contains(q))
				{
					q.GetPreviousUnfinishedQuests(ref list);
				}
			}

			list.Add(this);
			list.Distinct().ToList();
		}
	}
}
