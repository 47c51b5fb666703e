/*
 * Describes the crystal ball rewarded ad, adding a meta-data state, a queueable cutscene and the
 * window it was opened from to the day-limited ad base; IsAvailable combines the base Locked and
 * Enable flags with that state.
 */
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

[WorkbookLoad("AdsFeatures")]
[WorkbookAssetPath("AdsFeatures")]
public class MetaCrystalBallAd : MetaDayLimitedRewardedAd
{
    /// <summary>
    /// Starts as Disable, so IsAvailable stays false until the state moves to a ready value.
    /// </summary>
    [MetaData]
    private State m_state = State.Disable;

    [SerializeField]
    private MetaQueueableCutScene m_cutScene;
    public MetaQueueableCutScene CutScene => m_cutScene;

    public State CrystalBallState
    {
        get
        {
            return m_state;
        }
        set
        {
            // Goes through PropertySetter keyed by CrystalBallState instead of assigning m_state
            // directly.
            PropertySetter(ref m_state, value, MetaProperties.CrystalBallState);
        }
    }

    public OpenFrom WindowOpenFrom { get; set; }

    /// <summary>
    /// Needs unlocked, enabled, and a state other than Disable or LimitReached.
    /// </summary>
    public bool IsAvailable => !Locked && Enable && CrystalBallState != State.LimitReached && CrystalBallState != State.Disable;

    public enum State
    {
        Disable,
        ReadyToWatch,
        /// <summary>
        /// A second ready state that still counts as available.
        /// </summary>
        ReadyToWatchSecondStage,
        LimitReached
    }

    public enum OpenFrom
    {
        [UsedImplicitly]
        MetaWindow_Quest,

        [UsedImplicitly]
        Meta,

        [UsedImplicitly]
        Screen_HUD
    }
}
