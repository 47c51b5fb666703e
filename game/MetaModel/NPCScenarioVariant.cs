/*
 * One weighted variant of an NPC scenario, holding its ordered steps.
 */
using System;
using UnityEngine;
using AM.LocaleSystem;

namespace MetaModel
{
    [Serializable]
    public class NPCScenarioVariant
    {
        /// <summary>
        /// Inspector range 1 to 100, default 1; MetaNPCScenario normalizes it against the total.
        /// </summary>
        [SerializeField, Range(1, 100)] private float m_weight = 1;
        [SerializeField] private NPCScenarioStep[] m_steps;

        public float Weight => m_weight;
        public NPCScenarioStep[] Steps => m_steps;
    }
}
