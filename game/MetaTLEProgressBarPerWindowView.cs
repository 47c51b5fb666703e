/*
 * Fills a progress label and bar for the win-levels event, with the animation chosen by the type
 * of the window on top. OnObjectChanged looks up the matching ProgressBarBehaviour. It then shows
 * progress within the current stage, steps one win forward, replays the progress gained since the
 * last view, or grows the bar from zero. When completion objects are configured, it subscribes to
 * the bar's AnimationCompleted event. OnAnimationComplete then unsubscribes and toggles those
 * objects once the bar is nearly full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using TMPro;
using UnityEngine;
using Utils;

public class MetaTLEProgressBarPerWindowView : MetaView<MetaTLEWinLevels>
{
    private enum AnimationType
    {
        Non = 0,
        OneStepOnly = 1,
        PendingProgress = 2,
        FromZero = 3,
    }

    [Serializable]
    private struct ProgressBarBehaviour
    {
        /// <summary>
        /// WindowType holds a type name that is resolved with Reflection.GetType and compared with
        /// the type of the top window.
        /// </summary>
        [TypeProperty(AllowAbstract = false, BaseType = typeof(LandaBexWindow), OnlyUserAssemblies = true)]
        public string WindowType;
        public AnimationType Animation;
    }

    [SerializeField]
    private TextMeshProUGUI m_progressLabel;
    [SerializeField]
    private SimpleProgressBar m_progressBar;
    [SerializeField]
    private List<ProgressBarBehaviour> m_behaviours;
    [SerializeField]
    private UnityEngine.GameObject[] m_setActiveWhenComplete;
    [SerializeField]
    private UnityEngine.GameObject[] m_setInactiveWhenComplete;

    protected override void OnObjectChanged()
    {
        var obj = GetObject();
        if (obj == null || m_progressBar == null || !Singleton<WindowManager>.Initialized || m_behaviours == null)
        {
            return;
        }

        var windowType = Singleton<WindowManager>.Instance.GetTopWindow()?.GetType();

        if (windowType == null)
        {
            return;
        }

        var normProgress = obj.ProgressNorm;

        if (!normProgress.HasValue)
        {
            return;
        }

        // With no matching entry, FirstOrDefault yields a default struct, whose Animation is Non.
        var behaviour = m_behaviours.FirstOrDefault(b => Reflection.GetType(b.WindowType) == windowType);

        switch (behaviour.Animation)
        {
            case AnimationType.Non:
                var defaultValues = GetDefaultProgressValues(obj);
                Helpers.SetText(m_progressLabel, string.Format("{0}/{1}", defaultValues.Item1, defaultValues.Item2));
                NonAnimation((float)defaultValues.Item1 / defaultValues.Item2);
                break;
            case AnimationType.OneStepOnly:
                var summaryValues = GetSummaryProgressValues(obj);
                Helpers.SetText(m_progressLabel, string.Format("{0}/{1}", summaryValues.Item1, summaryValues.Item2));
                OneStepAnimation(summaryValues, obj);
                break;
            case AnimationType.PendingProgress:
                PendingProgressAnimation(normProgress.Value, obj);
                break;
            case AnimationType.FromZero:
                FromZeroAnimation(normProgress.Value);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (m_setActiveWhenComplete != null || m_setInactiveWhenComplete != null)
        {
            m_progressBar.AnimationCompleted += OnAnimationComplete;
        }
    }

    private void NonAnimation(float progress)
    {
        m_progressBar.SetProgress(progress, false);
    }

    /// <summary>
    /// Sets the bar to one win less with the second argument false, then calls SetProgress with the
    /// current value; for 3/5 that is 0.4, then 0.6. At 0 wins the earlier value is negative and is
    /// skipped.
    /// </summary>
    private void OneStepAnimation(Tuple<int, int> progress, MetaTLEWinLevels obj)
    {
        var prevProgNorm = (float)(progress.Item1 - 1) / progress.Item2;
        var progNorm = (float)progress.Item1 / progress.Item2;

        if (prevProgNorm >= 0)
        {
            m_progressBar.SetProgress(prevProgNorm, false);
        }

        m_progressBar.SetProgress(progNorm);
    }
    
    private void PendingProgressAnimation(float progress, MetaTLEWinLevels obj)
    {
        // Progress minus PendingProgress is the value before the latest gain, normalised by the
        // last stage end; Progress 9, PendingProgress 2 and a last end of 20 give 0.35.
        // PendingProgress is then set to 0 so the gain plays only once. With null stage ends the
        // comparison is false and only the target is set.
        float progressBeforeUpdate = obj.Progress - obj.PendingProgress;
        var lastStageEndValue = obj.ProgressStageEndValues?.Last();
        var prevProgNorm = progressBeforeUpdate / lastStageEndValue;

        obj.PendingProgress = 0;
        
        if (prevProgNorm < progress)
        {
            m_progressBar.SetProgress(prevProgNorm.Value, false);
        }
        
        m_progressBar.SetProgress(progress);
    }
    
    private void FromZeroAnimation(float progress)
    {
        m_progressBar.SetProgress(0, false);
        m_progressBar.SetProgress(progress);
    }

    private Tuple<int, int> GetDefaultProgressValues(MetaTLEWinLevels obj)
    {
        // Fewer than three stage ends gives 0/1. Progress at or past the last end gives the final
        // stage count twice, which is a full bar.
        if (obj.ProgressStageEndValues == null || obj.ProgressStageEndValues.Length < 3)
        {
            return new Tuple<int, int>(0, 1);
        }

        if (obj.Progress >= obj.ProgressStageEndValues.Last())
        {
            var finalCount = obj.WinLvlCountStages.Last();
            return new Tuple<int, int>(finalCount, finalCount);
        }

        var stage = 0;

        // The stage is the first end value strictly above Progress; with ends [5, 12, 20], counts
        // [5, 7, 8] and Progress 5, the stage is 1, current is 5 - 5 = 0 and required is 7, so the
        // label reads 0/7.
        for (var i = 0; i < obj.ProgressStageEndValues.Length; i++)
        {
            if (obj.Progress < obj.ProgressStageEndValues[i])
            {
                stage = i;
                break;
            }
        }

        var required = obj.WinLvlCountStages[stage];
        var previousStage = stage - 1;
        var current = previousStage >= 0
            ? obj.Progress - obj.ProgressStageEndValues[previousStage]
            : obj.Progress;

        return new Tuple<int, int>(current, required);
    }

    private Tuple<int, int> GetSummaryProgressValues(MetaTLEWinLevels obj)
    {
        if (obj.ProgressStageEndValues == null || obj.ProgressStageEndValues.Length < 3)
        {
            return new Tuple<int, int>(0, 1);
        }

        if (obj.Progress >= obj.ProgressStageEndValues.Last())
        {
            var finalCount = obj.WinLvlCountStages.Last();
            return new Tuple<int, int>(finalCount, finalCount);
        }

        var stage = 0;

        // This uses <= where GetDefaultProgressValues uses <, so progress exactly on a stage end
        // stays in that stage; with the same numbers, Progress 5 gives stage 0 and 5/5.
        for (var i = 0; i < obj.ProgressStageEndValues.Length; i++)
        {
            if (obj.Progress <= obj.ProgressStageEndValues[i])
            {
                stage = i;
                break;
            }
        }

        var required = obj.WinLvlCountStages[stage];
        var previousStage = stage - 1;
        var current = previousStage >= 0
            ? obj.Progress - obj.ProgressStageEndValues[previousStage]
            : obj.Progress;

        return new Tuple<int, int>(current, required);
    }

    private void OnAnimationComplete()
    {
        if (m_progressBar != null)
        {
            // The handler runs once per subscription and then detaches itself.
            m_progressBar.AnimationCompleted -= OnAnimationComplete;
        }

        if (m_progressBar.Progress >= 0.98f)
        {
            m_setActiveWhenComplete.SetActive(true);
            m_setInactiveWhenComplete.SetActive(false);
        }
    }
}
