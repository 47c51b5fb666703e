/*
 * A serializable step of an NPC scenario variant: the animation to play, a duration mode, an
 * optional custom duration, a localized comment with an optional font size override, and a special
 * behaviour value. It only exposes these configured values, read-only.
 */
using System;
using AM.MetaSystem;
using AM.Workbook;
using AM.Utils;
using AM.LocaleSystem;
using UnityEngine;

namespace MetaModel
{
    [Serializable]
    public class NPCScenarioStep
    {
        [SerializeField] private string m_animationName;
        [SerializeField] private NPCScenarioDurationMode m_durationMode;
        /// <summary>
        /// Read together with DurationMode; the step stores both and doesn't choose between them
        /// itself.
        /// </summary>
        [SerializeField] private TimeSpanSerialized m_customDuration;
        [SerializeField] private LocaleString m_comment;
        [SerializeField] private bool m_useCustomFontSize;
        /// <summary>
        /// Stored apart from m_useCustomFontSize; the step does not link the two.
        /// </summary>
        [SerializeField] private float m_customFontSize;

        [SerializeField] private SpecialScenarioBehaviour m_specialBehaviour;


        public string AnimationName => m_animationName; 
        public NPCScenarioDurationMode DurationMode => m_durationMode;
        public TimeSpanSerialized CustomDuration => m_customDuration;
        public LocaleString Comment => m_comment;
        public bool UseCustomFontSize => m_useCustomFontSize;
        public float CustomFontSize => m_customFontSize;
        public SpecialScenarioBehaviour SpecialBehaviour => m_specialBehaviour;
    }
}
