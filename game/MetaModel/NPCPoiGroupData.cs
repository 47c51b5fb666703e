/*
 * A group of points of interest loaded from the workbook and tied to one NPC. Editing helpers add
 * or clear points and register the group as that NPC's start group.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UniRx;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;

namespace MetaModel
{
    [WorkbookLoad("NPCPoIGroups")]
    [WorkbookAssetPath("NPCs/PoIGroups")]
    public class NPCPoiGroupData : MetaObject
    {
        [SerializeField, Required]
        private MetaNPC m_targetNPC;
        [SerializeField]
        private List<NPCPoiData> m_pois;

        
        public MetaNPC TargetNPC => m_targetNPC;
        public List<NPCPoiData> Pois => m_pois;


        #region Pois editing
            
        public void AddPoi(NPCPoiData newPoiData)
        {
            m_pois.Add(newPoiData);
        }
        
        public void ClearPois()
        {
            m_pois.Clear();
        }
        
        /// <summary>
        /// Writes this group into the target NPC's StartPoiGroup; m_targetNPC is marked Required,
        /// and the call depends on it.
        /// </summary>
        public void SaveAsStartPoi() =>
            TargetNPC.StartPoiGroup = this;
        
        #endregion
    }
}
