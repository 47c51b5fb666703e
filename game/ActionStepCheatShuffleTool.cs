/*
 * Action step that gives the configured level data to the first shuffle tool found in the meta
 * system, as its tutorial setup. It has no effect if the meta manager is not initialized or no
 * tool exists.
 */
using System.Collections;
using System.Linq;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;

public class ActionStepCheatShuffleTool : AM.ActionSystem.ActionStep
{
    [SerializeField] private M3_LevelData m_levelData;
    
    protected override IEnumerator OnRun()
    {
        if (!MetaManager.Initialized)
        {
            yield break;
        }

        // Only the first match is changed; any other shuffle tools are left as they are.
        var shuffleTool = MetaManager.Instance.FindObjects<MetaShuffleTool>().FirstOrDefault();
        if (shuffleTool == null)
        {
            yield break;
        }

        shuffleTool.TutorialDesireSetup = m_levelData;
    }
}
