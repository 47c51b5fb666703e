/*
 * Condition that tests one property of a match-3 level meta object, chosen in the inspector: the
 * finished flag, moves left, tries, or whether it is the current level. The level comes from a
 * serialized lazy reference or, if m_UseCurentLevel is set, from the main path's current level. It
 * is cached after the first non-null lookup, so the current-level option stays fixed to whatever
 * level was current on that first check.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using LazyUtils;

namespace AM.ActionSystem
{
    public class ActionConditionMatch3Level : ActionCondition
    {
        enum Match3LevelConditionType
        {
            Finished,
            MovesLeftEqualOrLess,
            TriesEqualOrGreater,
            Current,
            TriesEqual
        }
        [SerializeField, BoxGroup("Condition"), HideIf("m_UseCurentLevel")]
        LazyMetaObject m_lazyMatch3Level;

        [SerializeField, BoxGroup("Condition"), HideIf("m_lazyMatch3Level")]
        [Tooltip("If set then active level (at check time) will be used as context. Works only for MainPath")]
        bool m_UseCurentLevel;

        [SerializeField, BoxGroup("Condition")]
        Match3LevelConditionType m_conditionType;

        [ShowIf("NA_IsBool")]
        [SerializeField, BoxGroup("Condition"), LabelOverride("Value")]
        bool m_boolValue = true;

        [HideIf("NA_IsBool")]
        [SerializeField, BoxGroup("Condition"), LabelOverride("Value")]
        int m_intValue;


        MetaMatch3Level _level;
        /// <summary>
        /// Inspector helper: only Finished compares against the bool, and the other modes show
        /// m_intValue, which Current does not read.
        /// </summary>
        bool NA_IsBool() => m_conditionType == Match3LevelConditionType.Finished;

        MetaMatch3Level Level
        {
            get
            {
                if(null == _level)
                {
                    if(m_UseCurentLevel)
                    {
                        _level = MetaLevelPath.MainPath.CurrLevel;
                    }
                    else
                    {
                        _level = m_lazyMatch3Level.GetMetaObject<MetaMatch3Level>();
                    }
                }
                return _level;
            }
        }
        protected override bool IsTrue()
        {
            // A missing level makes every mode false, even Finished with an expected value of
            // false.
            if(null == Level)
                return false;

            switch(m_conditionType)
            {
                case Match3LevelConditionType.Finished:
                    return Level.Finished == m_boolValue;
                case Match3LevelConditionType.MovesLeftEqualOrLess:
                    // Example: with m_intValue 3, MovesLeft values of 3 or 2 pass and 4 fails.
                    return Level.MovesLeft <= m_intValue;
                case Match3LevelConditionType.TriesEqualOrGreater:
                    return Level.Tries >= m_intValue;
                case Match3LevelConditionType.Current:
                    return MetaMatch3Level.CurrentLevel == Level;
                case Match3LevelConditionType.TriesEqual:
                    return Level.Tries == m_intValue;
            }
            // Reached only for an enum value outside the listed cases.
            return false;
        }
    }
}
