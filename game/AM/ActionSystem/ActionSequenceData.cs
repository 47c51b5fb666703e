/*
 * A meta object that decides whether an action sequence counts as completed, based on its
 * completion quests or the player's progress on the main level path. It checks at MetaStart. If
 * asked to refresh, it checks again each time the loading screen hides while in meta, and it drops
 * that subscription once completed. WaitUntilCanStart waits in turn on each prerequisite
 * sequence's WaitUntilCompleted.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using MetaModel;
using UniRx;

namespace AM.ActionSystem
{
    [WorkbookLoad("ActionSequences")]
    [WorkbookAssetPath("ActionSequenceData")]
    public class ActionSequenceData : MetaObject
    {
        [SerializeField] private List<ActionSequenceData> m_requiredCompletedSequences = new List<ActionSequenceData>();
        [SerializeField] private List<MetaQuest> m_completionQuests;
        [SerializeField] private int m_completionLevelNumber;
        [SerializeField] private bool m_refreshWhenMetaLoaded;

        public bool IsCompleted { get; set; }

        private IDisposable m_loadingScreenVisibilityDisposable;

        [UsedImplicitly]
        protected void MetaStart()
        {
            CheckConditions();

            // Rechecking is wired up only when it is requested, the sequence is not already
            // completed and the scene loader exists.
            if (m_refreshWhenMetaLoaded && !IsCompleted && SceneLoader.Initialized)
            {
                m_loadingScreenVisibilityDisposable = SceneLoader.Instance.OnLoadingScreenVisibilityChange
                    .Where(visible => !visible && SceneLoader.Initialized && SceneLoader.Instance.InMeta)
                    .Subscribe(_ => { CheckConditions(); });
            }
        }

        private void CheckConditions()
        {
            // True only when the quest list is non-empty and no quest is both unfinished and not
            // done; an empty list never completes through quests.
            var qestsCompleted = m_completionQuests != null && m_completionQuests.Count > 0 && m_completionQuests.FirstOrDefault(t => !t.IsFinished && !t.IsDone) ==
                                 null;
            var hasQestConditions = m_completionQuests != null && qestsCompleted;
            // With m_completionLevelNumber 3, this holds once the first two main-path levels are
            // finished, because the current level number is then 3.
            var hasLevelCondition = m_completionLevelNumber > 0 &&
                             CalculateCurrentLevelNumber() >= m_completionLevelNumber;
            
            IsCompleted = hasQestConditions || hasLevelCondition;
            
            if(IsCompleted)
                m_loadingScreenVisibilityDisposable?.Dispose();
        }

        public IEnumerator WaitUntilCompleted()
        {
            // Polls once per frame until IsCompleted turns true.
            while (!IsCompleted)
            {
                yield return null;
            }
            
            m_loadingScreenVisibilityDisposable?.Dispose();
        }

        public IEnumerator WaitUntilCanStart()
        {
            foreach (var sequence in m_requiredCompletedSequences)
            {
                // Skipping itself avoids waiting on its own completion.
                if (sequence != null && sequence != this)
                {
                    yield return sequence.WaitUntilCompleted();
                }
            }
        }

        private static int CalculateCurrentLevelNumber()
        {
            var mainPath = MetaManager.EarlyInstance.FindObjects<MetaLevelPath>().FirstOrDefault(t => t.PathType == MetaLevelPathType.Main);

            var levelObjs = MetaManager.EarlyInstance.FindObjects<MetaMatch3Level>().Where(l => l.m_path == mainPath).OrderBy(l => l.m_number)
                .ToList();

            // Counts finished levels in number order up to the first unfinished one. With levels 1
            // and 2 finished and 3 not, the result is 3.
            var currentLevelNumber = 1;

            foreach (var level in levelObjs)
            {
                if(!level.Finished)
                    break;

                currentLevelNumber++;
            }

            return currentLevelNumber;
        }
    }
}
