/*
 * Sets a progress bar to the event's normalised progress on each change. With
 * m_onlyPendingProgressAnimation, it first sets the value before the last gain and resets
 * PendingProgress to 0, so that gain is shown only once.
 */
using System.Linq;
using AM.MetaSystem;
using Utils;

public class MetaTLEProgressBarView : MetaView<MetaTLEWinLevels>
{
    [UnityEngine.SerializeField] private bool m_onlyPendingProgressAnimation;
    [UnityEngine.SerializeField] private SimpleProgressBar m_progressBar;

    protected override void OnChanged()
    {
        base.OnChanged();

        var obj = GetObject();
        
        if (obj == null || m_progressBar == null)
        {
            return;
        }

        var progress = obj.ProgressNorm;

        if (!progress.HasValue)
        {
            return;
        }

        if (m_onlyPendingProgressAnimation)
        {
            float progressBeforeUpdate = obj.Progress - obj.PendingProgress;
            var lastStageEndValue = obj.ProgressStageEndValues?.Last();
            var prevProgNorm = progressBeforeUpdate / lastStageEndValue;

            obj.PendingProgress = 0;
            
            // Uses <=, so a zero gain still sets the start value; with null stage ends the
            // comparison is false and this step is skipped.
            if (prevProgNorm <= progress)
            {
                m_progressBar.SetProgress(prevProgNorm.Value, false);
            }
        }
        
        m_progressBar.SetProgress(progress.Value);
    }
}
