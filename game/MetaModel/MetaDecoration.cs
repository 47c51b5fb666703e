/*
 * Models a decoration whose look depends on a build state that moves from Default to Building
 * through StartBuilding and to Built through FinishBuilding. Subclasses decide which lazy prefab
 * shows for the current state. Two optional quests gate visibility: nothing shows before the
 * unlock quest starts or after the destroy quest starts. MetaDecorationStandard maps each state
 * directly to one of its own prefabs, while the variant-based subclass takes the prefabs from a
 * chosen variant.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using AM.LazySystem;
using AM.MetaSystem;
using AM.Workbook;

namespace MetaModel
{
    public abstract class MetaDecoration : MetaObject
    {
        #region State enum
        /// <summary>
        /// SwitchingPreview is entered by the variant preview flow in MetaDecorationWithVariants,
        /// not by the methods here.
        /// </summary>
        public enum State
        {
            Default,
            Building,
            SwitchingPreview,
            Built
        }
        #endregion State enum

        [SerializeField] protected LazyPrefab m_defaultPrefab;
        [SerializeField] protected MetaQuest m_unlockDefaultAfterQuest;
        [SerializeField] protected MetaQuest m_destroyAfterQuest;

        /// <summary>
        /// Tagged for the meta system; change it through DecorationState so PropertySetter sees the
        /// change.
        /// </summary>
        [MetaData]
        protected State m_state;
        public int ActiveViewsCount;
        
        public State DecorationState
        {
            get => m_state;
            protected set => PropertySetter(ref m_state, value);
        }

        public LazyPrefab DefaultPrefab => m_defaultPrefab;
        public MetaQuest UnlockDefaultAfterQuest => m_unlockDefaultAfterQuest;
        public MetaQuest DestroyAfterQuest => m_destroyAfterQuest;

        public virtual void StartBuilding()
        {
            DecorationState = State.Building;
        }

        public virtual void FinishBuilding()
        {
            DecorationState = State.Built;
        }

        public abstract LazyPrefab GetPrefabForCurrentState();
        
        public abstract LazyPrefab GetAnyNotNullPrefab();

        public abstract IEnumerable<LazyPrefab> GetAllLazyPrefabs();
    }
    
    

    [WorkbookLoad("DecorationsStandard")]
    [WorkbookAssetPath("DecorationsStandard")]
    public class MetaDecorationStandard : MetaDecoration
    {
        [SerializeField] private LazyPrefab m_buildingPrefab;
        [SerializeField] private LazyPrefab m_builtPrefab;
       
        
        public LazyPrefab BuildingPrefab => m_buildingPrefab;
        public LazyPrefab BuiltPrefab => m_builtPrefab;
     
        public override LazyPrefab GetPrefabForCurrentState()
        {
            // A null result means nothing is shown: before the unlock quest has started, and again
            // once the destroy quest has started, whatever the build state.
            if (UnlockDefaultAfterQuest != null && !UnlockDefaultAfterQuest.WasStarted) return null;
            
            if (DestroyAfterQuest != null && DestroyAfterQuest.WasStarted) return null;
            
            if (DecorationState == State.Built) return BuiltPrefab;
            if (DecorationState == State.Building) return BuildingPrefab;
            
            // Default and SwitchingPreview both fall through to the default prefab here.
            return DefaultPrefab;
        }
        
        /// <summary>
        /// Tries default, then building, then built, and returns the first that is set.
        /// </summary>
        public override LazyPrefab GetAnyNotNullPrefab()
        {
            if (DefaultPrefab != null) return DefaultPrefab;
            if (BuildingPrefab != null) return BuildingPrefab;
            if (BuiltPrefab != null) return BuiltPrefab;
            return null;
        }

        public override IEnumerable<LazyPrefab> GetAllLazyPrefabs()
        {
            yield return m_builtPrefab;
            yield return m_defaultPrefab;
        }
    }
}
