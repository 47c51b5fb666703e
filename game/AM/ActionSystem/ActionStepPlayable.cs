/*
 * Plays or stops one of four kinds of animator chosen in the inspector, and can wait for a started
 * animation to finish. The Is...Playable predicates decide which animator field the inspector
 * shows. The Playable property maps the chosen kind to the matching field, so only that field is
 * used at run time.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepPlayable : ActionStep
    {
        #region STEP PARAMETERS

        public enum PlayModeType { Play, Stop }

        private enum PlayableType { Timeline, Spine, Tweener, FX }

        [SerializeField]
        [BoxGroup("Action")]
        private PlayableType m_playableType;

        [SerializeField]
        [BoxGroup("Action")]
        [ShowIf("IsTimelinePlayable")]
        private TimelineAnimator m_timelineAnimator;

        [SerializeField]
        [BoxGroup("Action")]
        [ShowIf("IsTweenerPlayable")]
        private TweenAnimator m_tweenAnimator;

        [SerializeField]
        [BoxGroup("Action")]
        [ShowIf("IsSpinePlayable")]
        private SpineAnimator m_spineAnimator;

        [SerializeField]
        [BoxGroup("Action")]
        [ShowIf("IsFXPlayable")]
        private FXAnimator m_fxAnimator;

        [SerializeField]
        [BoxGroup("Action")]
        private PlayModeType m_operation;

        /// <summary>
        /// This setting only matters when m_operation is Play.
        /// </summary>
        [SerializeField]
        [BoxGroup("Action")]
        private bool m_waitForCompletion;
        #endregion

        #region STEP METHODS

        private bool IsTimelinePlayable()
        {
            return m_playableType == PlayableType.Timeline;
        }

        private bool IsSpinePlayable()
        {
            return m_playableType == PlayableType.Spine;
        }

        private bool IsTweenerPlayable()
        {
            return m_playableType == PlayableType.Tweener;
        }

        private bool IsFXPlayable()
        {
            return m_playableType == PlayableType.FX;
        }

        /// <summary>
        /// Returns the field that matches m_playableType as an IPlayable. A field of another kind
        /// is ignored even if it is assigned, and an unassigned field yields null.
        /// </summary>
        protected IPlayable Playable
        {
            get
            {
                switch (m_playableType)
                {
                    case PlayableType.Spine:
                        return m_spineAnimator;
                    case PlayableType.Timeline:
                        return m_timelineAnimator;
                    case PlayableType.Tweener:
                        return m_tweenAnimator;
                    case PlayableType.FX:
                        return m_fxAnimator;
                    default:
                        return null;
                }
            }
        }

        protected override IEnumerator OnRun()
        {
            // If no animator is available, the step ends at once without playing, stopping or
            // waiting.
            if (Playable == null)
            {
                yield break;
            }

            switch (m_operation)
            {
                case PlayModeType.Play:
                    Playable.Play();
                    break;
                case PlayModeType.Stop:
                    Playable.Stop();
                    break;
            }

            // Waiting applies only to Play, so a Stop with m_waitForCompletion set finishes
            // immediately.
            if (m_waitForCompletion && m_operation == PlayModeType.Play)
            {
                // Yields the coroutine from WaitForAnimationComplete, so the step lasts until the
                // animation reports completion.
                yield return Playable.WaitForAnimationComplete();
            }
        }
        #endregion
    }
}
