/*
 * An endless autoplay playtest loop on one level template. Each game builds a new level and board,
 * subscribes to the game-finished event, and activates the autoplayer when m_launchAutoPlay is
 * set. When a game finishes, the handler unsubscribes and logs a win or loss with running totals.
 * It then destroys the board and starts the next game at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class M3_Match3DebugPlay : MonoBehaviour {

    [SerializeField]
    M3_Board m_playableBoardPrefab;

    [SerializeField]
    M3_LevelData m_levelTemplate;

    M3_Board m_playtestObject;

    [SerializeField]
    private bool m_launchAutoPlay = true;

    int m_games;
    int m_wins;
    float m_startTime;

    /// <summary>
    /// Whole seconds since Start, measured in real time.
    /// </summary>
    int TestTime => (int)(Time.realtimeSinceStartup - m_startTime);
    

    // Use this for initialization
    void Start () {
        m_startTime = Time.realtimeSinceStartup;
        Debug.Log($"M3 Test starttime: {m_startTime}");
        StartPlayTest();
    }

    public void StartPlayTest()
    {
        StartCoroutine(StartPlayTestCoroutine());
    }

    IEnumerator StartPlayTestCoroutine()
    {
        MetaMatch3Level.CurrentLevel = new MetaMatch3Level(m_levelTemplate);
        m_playtestObject = Instantiate(m_playableBoardPrefab);
        m_playtestObject.GetComponent<M3_LevelLoader>().LoadData(MetaMatch3Level.CurrentLevel);
        // The handler removes itself when it runs, so each game holds exactly one subscription.
        M3_EventSystem.OnGameFinished += OnM3GameFinished;
        m_playtestObject.gameObject.SetActive(true);
        
        yield return M3_AutoPlay.WaitUntilInitialized();
        
        if (m_launchAutoPlay)
        {
            M3_AutoPlay.Instance.Activate();
        }

    }

    public void EndPlayTest()
    {
        // DestroyImmediate removes the board before the next one is instantiated in the same call
        // chain.
        DestroyImmediate(m_playtestObject.gameObject);
    }

    void OnM3GameFinished(bool win, bool cascade)
    {
        M3_EventSystem.OnGameFinished -= OnM3GameFinished;
        if (win)
        {
            OnLevelWon();
        }
        else
        {
            OnLevelLost();
        }
        
        EndPlayTest();
        StartPlayTest();
    }

    void OnLevelLost()
    {
        m_games++;
        
        var tasks = MetaMatch3Level.CurrentLevel.Tasks;
        // Task slots that are missing log 0.
        var piles = new[] {0, 1, 2}.Select(
            l => l < tasks.Count ? (tasks[l].MetaObject as MetaMatch3Task).UnfulfilledCount : 0
        ).ToArray();
        
        // The win rate is truncated: 2 wins in 3 games gives 66%. m_games is incremented first, so
        // the division never divides by zero.
        Debug.Log($"M3 end loss tasks left: {piles[0]} {piles[1]} {piles[2]}; {m_wins}/{m_games} ({TestTime}s) {(int)((float)m_wins/m_games*100)}%");

    }

    void OnLevelWon()
    {
        m_games++;
        m_wins++;
        Debug.Log($"M3 end win moves left: {MetaMatch3Level.CurrentLevel.MovesLeft}; {m_wins}/{m_games} ({TestTime}s) {(int)((float)m_wins/m_games*100)}%");
    }
}
