/*
 * Declares the no-valid-moves level window, which adds nothing to MetaWindow_LevelTasks and binds
 * it to its own prefab and scene.
 */
using AM;
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace LandaBex
{
    [StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_LevelNoValidMoves.prefab")]
    [StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_LevelNoValidMoves.unity")]
    public class MetaWindow_LevelNoValidMoves : MetaWindow_LevelTasks
    {
        
    }
}
