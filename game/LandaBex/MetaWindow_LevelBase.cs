/*
 * Base window for level screens: resolves the level from the window context and shows it in the
 * optional level view when the window opens.
 */
using AM;
using AM.MetaSystem;
using AM.Utils;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace LandaBex
{
    public class MetaWindow_LevelBase : LandaBexWindow
    {
        [Header("Level base properties")]
        [SerializeField] protected MetaMatch3LevelView m_levelView;

        /// <summary>
        /// Accepts three context shapes: a match-3 level context (its metaLevel), a level itself,
        /// or an alternative explore context (its Level). Any other context, or a null resolved
        /// level, logs an error and yields null.
        /// </summary>
        protected MetaMatch3Level Level
        {
            get
            {
                if (context == null)
                {
                    Debug.LogErrorFormat("Window Level context is null: {0}", name);
                    return null;
                }

                MetaMatch3Level level = null;
                if (context is Match3LevelContext)
                {
                    level = ((Match3LevelContext)context).metaLevel;
                }
                else if (context is MetaMatch3Level)
                {
                    level = (MetaMatch3Level)context;
                }
                else if (context is MetaAlternativeLevelExploreContext)
                {
                    level = ((MetaAlternativeLevelExploreContext)context).Level;
                }

                if (level == null)
                {
                    Debug.LogErrorFormat("Level context not found in window: {0}", name);
                }
                
                return level;
            }
        }
        
        public override void OnWindowOpening()
        {
            base.OnWindowOpening();
            if (m_levelView != null)
            {
                // Passes false to SetObject, so the level view is filled without animation.
                m_levelView.SetObject(Level, false);
            }
        }
    }
}
