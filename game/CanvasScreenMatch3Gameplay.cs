/*
 * Gameplay screen that reports a level's outcome to the level object in the scene loader's current
 * context. It then opens the matching result window and passes that same context to it.
 */
using AM;
using System.Collections;
using AM.WindowSystem;
using LandaBex;

[StaticPrefab("Assets/_Prefabs/MetaScreens/Screen_Match3Gameplay.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaScreens/Screen_Match3Gameplay.unity")]
public class CanvasScreenMatch3Gameplay : Match3CanvasScreen
{
    /// <summary>
    /// Re-read from the scene loader on every access. It is null when the loader's context is
    /// another type.
    /// </summary>
    private Match3LevelContext Context => SceneLoader.Instance.Context as Match3LevelContext;

    public MetaMatch3Level Match3Level => Context.metaLevel;

    private IEnumerator Start()
    {
        yield return WindowManager.WaitUntilInitialized();
    }

    public override void OnScreenDidShow()
    {
        base.OnScreenDidShow();
    }

    public override void OnFinalize()
    {
        base.OnFinalize();
    }

    public void Win(int movesUsed)
    {
        // The moves count is stored in the context before Win runs and before the summary window
        // receives the context.
        Context.movesUsed = movesUsed;
        Context.metaLevel.Win(Context, false);

        WindowManager.Instance.OpenWindow<MetaWindow_Match3Summary>(Context);
    }

    public void Lose()
    {
        Context.metaLevel.Lose(Context);

        WindowManager.Instance.OpenWindow<MetaWindow_LevelOutOfMoves>(Context);
    }

    /// <summary>
    /// Same as Lose, except that it opens the restart window instead of the out-of-moves window.
    /// </summary>
    public void DebugLose()
    {
        Context.metaLevel.Lose(Context);

        WindowManager.Instance.OpenWindow<MetaWindow_LevelRestart>(Context);
    }
}
