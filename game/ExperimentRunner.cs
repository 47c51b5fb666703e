/*
 * Runs one autoplayed match-3 level per call to RunExperiment and keeps its outcome in
 * LastResults. Each run forces the given seed and builds a new board from the prefab. It then
 * waits for the autoplayer to initialize and activates it, and polls until the game-finished event
 * fires. Win, moves left and up to three task counts are then copied into a new result object.
 * CleanUpRun destroys the board and clears shared runtime state after the run, and also before it
 * when a board from an earlier run is still referenced.
 */
using System.Linq;
using UniRx.Async;
using AM;
using DG.Tweening;
using DG.Tweening.Core;
using MetaModel;
using UniRx;
using UnityEngine;

public class ExperimentRunner : MonoBehaviour
{
    [SerializeField]
    private M3_Board boardPrefab;

    public int RunId { get; set; }

    private AutoplayerExperimentData m_runData;
    public AutoplayerExperimentData LastResults => m_runData;

    private M3_Board m_boardObject;

    public void Awake()
    {
        // Keeps the experiment loop advancing while the player window is unfocused.
        Application.runInBackground = true;
    }
    /// <summary>
    /// Returns true once a run completes. Any exception is logged with the run id, seed and level
    /// data, then rethrown. RunId is incremented first, so the first run is numbered 1 when it
    /// started at 0.
    /// </summary>
    public async UniTask<bool> RunExperiment(int seed, M3_LevelData levelData)
    {
        try
        {
            RunId++;
            Debug.Log($"Starting run {RunId}");
            if (m_boardObject != null)
            {
                await CleanUpRun();
            }

            // The order matters: the board must exist before the autoplayer can initialize, and
            // results are read from the current level before cleanup destroys the board.
            CreateBoard(levelData, seed);
            await CreateAutoplayer();
            await WaitForLevelFinish();
            GatherResults(seed);
            await CleanUpRun();

            await Observable.NextFrame();
        }
        catch (System.Exception)
        {
            Debug.LogError($"Uncaught exception while running experiment {RunId}. Seed: {seed} LevelData: {levelData}");
            throw;
        }
        finally
        {
            Debug.Log($"Finishing experiment {RunId}");
            CleanUpRun();
        }
        
        return true;
    }

    void CreateBoard(M3_LevelData levelData, int seed)
    {
        // The seed is consumed once by SeedController.GetSeed, so this board uses it instead of a
        // test or dynamic seed.
        SeedController.SetUnconditionalSeed(seed);
        MetaMatch3Level.CurrentLevel = new MetaMatch3Level(levelData)
        {
            m_levelData = { m_showFinalCascade = false }
        };
        m_boardObject = Instantiate(boardPrefab);
        
        // The level is handed to the loader before the board is activated.
        m_boardObject.GetComponent<M3_LevelLoader>().Match3Level = MetaMatch3Level.CurrentLevel;
        m_boardObject.gameObject.SetActive(true);
    }

    static async UniTask CreateAutoplayer()
    {
        // Wraps the autoplayer's initialization coroutine so it can be awaited; Instance is used
        // only after it has completed.
        await Observable.FromCoroutine(M3_AutoPlay.WaitUntilInitialized);
        M3_AutoPlay.Instance.Activate();
    }

    /// <summary>
    /// Checks the flag once per frame until the finish event clears it. The win and cascade
    /// arguments are ignored, because results are read from the level afterwards. There is no
    /// timeout.
    /// </summary>
    static async UniTask WaitForLevelFinish()
    {
        bool waiting = true;
        
        // The handler is never removed; it goes to this run's board, whose event hub is new each run.
        M3_EventSystem.OnGameFinished += (win, cascade) =>
        {
            waiting = false;
        };

        while (waiting)
        {
            await UniTask.Yield();
        }
    }

    void GatherResults(int seed)
    {
        m_runData = new AutoplayerExperimentData()
        {
            runId = RunId,
            seed = seed,
            win = MetaMatch3Level.CurrentLevel.AllTasksFulfilled,
            movesLeft = MetaMatch3Level.CurrentLevel.MovesLeft
        };

        // Reads up to three task slots, and a missing slot reports 0. For example, with two tasks
        // the result is {a, b, 0}. The cast requires each MetaObject to be a MetaMatch3Task.
        var tasks = MetaMatch3Level.CurrentLevel.Tasks;
        var piles = new[] {0, 1, 2}.Select(
            l => l < tasks.Count ? ((MetaMatch3Task)tasks[l].MetaObject).UnfulfilledCount : 0
        ).ToArray();

        m_runData.task1Left = piles[0];
        m_runData.task2Left = piles[1];
        m_runData.task3Left = piles[2];
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the yield lets the board go before assets
    /// are unloaded and memory is collected.
    /// </summary>
    async UniTask CleanUpRun()
    {
        if (m_boardObject != null)
        {
            Destroy(m_boardObject.gameObject);
            await UniTask.Yield(PlayerLoopTiming.Update);
        }
        // IMPORTANT!
        MainThreadDispatcher.CullAllExcessDispatchers();
        // Kills every tween so that none from the destroyed board carry into the next run.
        DOTween.Clear();
        await Resources.UnloadUnusedAssets().ToUniTask();
        System.GC.Collect();
    }
}
