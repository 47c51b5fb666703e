/*
 * Summary screen shown after a match-3 level. Continue switches back to meta at default priority
 * with the level context, except during the initial flow, where it only logs.
 */
using AM;
using System.Collections;
using AM.WindowSystem;
using UnityEngine;

[StaticPrefab("Assets/_Prefabs/MetaScreens/Screen_Match3Summary.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaScreens/Screen_Match3Summary.unity")]
public class CanvasScreenMatch3Summary : Match3CanvasScreen
{
    private IEnumerator Start()
    {
        yield return WindowManager.WaitUntilInitialized();
    }

    public void Continue()
    {
        // The null-conditional cast gives null when the screen's context is not a
        // Match3LevelContext.
        var ctx = (context as Match3LevelContext);
        if (ctx.initialFlow)
        {
            Debug.Log($"{nameof(CanvasScreenMatch3Summary)}: Continue, calling NextStep");
            return;
        }
        
        SceneLoader.Instance.SwitchToMeta(SceneLoader.Priority.Default, ctx);
    }
    
    public void DebugRestart()
    {
        (context as Match3LevelContext).metaLevel.Explore(null);
    }
}
