/*
 * Runs a match-3 board as a Unity component. Start loads the level into a flat list of fields plus
 * off-board spawn fields, fills them with orbs that avoid ready-made matches, and hands everything
 * to the graph and the child modes. Each Update refreshes the fields, scans for matches every 0.1
 * s unless the graph is frozen, lets the special-orb mode or field hits resolve them, and advances
 * orb movement through the graph. A busy timer detects when the board settles; at each settle,
 * quiet events fire and a win, a loss or a reshuffle is chosen. Player swaps enter through
 * OrbMoveIsValid, and every ending goes through MetaEndGame, which opens the result windows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AM;
using AM.Extensions;
using AM.MetaSystem;
using AM.WindowSystem;
using LandaBex;
using M3_Utils;
using UniRx.Async;
using DG.Tweening;
using MetaModel;
using UniRx;
using UnityEngine;

/// <summary>
/// Singleton board component. EnableBoard, called from Awake, publishes it as Instance, and the
/// required sibling components supply the graph, level data, effects, frames and input.
/// </summary>
[RequireComponent(typeof(M3_Graph))]
[RequireComponent(typeof(M3_LevelLoader))]
[RequireComponent(typeof(M3_BoardSfx))]
[RequireComponent(typeof(M3_Frames))]
[RequireComponent(typeof(M3_Input))]
public class M3_Board : MonoBehaviour {
    /// <summary>
    /// Replaced in Start by the loaded level's size. Fields are stored row by row with this width.
    /// </summary>
    public Vector2Int BoardSize { get; private set; } = new Vector2Int(10, 10);
    public int OrbDistance { get { return m_orbDistance;} }
    /// <summary>
    /// Set in EnableBoard and cleared in DisableBoard only while it still points at this board.
    /// </summary>
    public static M3_Board Instance { get; private set; }
    /// <summary>
    /// Seeded in Start from the level context or from SeedController. Reshuffle and the final crush
    /// draw from it.
    /// </summary>
    public M3_RandomController RandomController { get; private set; } = new M3_RandomController();

    public M3_EventSystem EventSystem { get; private set; }
    [SerializeField] private List<M3_OrbView> m_orbPrefabs = new List<M3_OrbView>();
    [SerializeField] private M3_StageView m_grassPrefab;
    /// <summary>
    /// Distance in world units between neighbouring field centres, also used as each field's world
    /// size.
    /// </summary>
    [SerializeField] private int m_orbDistance = 50;
    [SerializeField] private GameObject m_pipePrefab;

    /// <summary>
    /// First M3_SpecialOrbMode among the child modes. Start destroys the board when none is found.
    /// </summary>
    private M3_SpecialOrbMode m_specialMode;
    private bool m_tutorialMode = false;
    private bool m_metaGameEnd = false;
    [System.NonSerialized]
    Match3LevelContext m_metaM3LevelContext = null;

    /// <summary>
    /// Every board field in row-major order, so a field's Index equals y * width + x.
    /// </summary>
    private List<M3_Field> m_fields = new List<M3_Field>();
    /// <summary>
    /// Key is an off-board spawn field and Value is the board field it feeds. The graph receives
    /// the keys along with m_fields.
    /// </summary>
    private List<KeyValuePair<M3_Field, M3_Field>> m_spawnFields = new List<KeyValuePair<M3_Field, M3_Field>>();

    /// <summary>
    /// Per column, the colors that newly spawned orbs take before random ones, dequeued one per new
    /// orb.
    /// </summary>
    private readonly Dictionary<int, Queue<int>> m_predefinedOrbs = new Dictionary<int, Queue<int>>();

    private List<M3_Mode> m_modes = new List<M3_Mode>();
    /// <summary>
    /// Matches from the last full FindMatches. The list is cleared at the start of each Update, and
    /// while it is non-empty the board counts as busy.
    /// </summary>
    private List<M3_Match> m_matches = new List<M3_Match>();
    /// <summary>
    /// Above zero the board counts as busy, zero means settled and waiting for the end-of-move
    /// check, and minus one means that check has run. It starts at 1 so the board reads as busy
    /// until Start sets it to 0.
    /// </summary>
    private float m_busyTimer = 1.0f;
    /// <summary>
    /// Countdown to the next match scan. CheckMatchInNextUpdate zeroes it to force a scan on the
    /// next Update.
    /// </summary>
    private float m_matchTimer;
    private bool m_busy{ get { return m_busyTimer > 0.0f; } }

    private M3_LevelLoader m_loader;
    private M3_ColorController m_colorController;
    private M3_BoardSfx m_boardSfx;
    private M3_Input m_input;
    private M3_Graph m_graph;
    /// <summary>
    /// Looked up on every access. Start requires it to exist.
    /// </summary>
    private M3_AI m_ai { get { return AM.SceneSingleton<M3_AI>.Instance; } }
    /// <summary>
    /// While true, Update neither scans for matches nor processes graph paths.
    /// </summary>
    private bool m_graphFrozen = false;
    private bool m_initialized = false;

    private Coroutine m_finalCascadeCoroutine = null;
    private Coroutine m_finalCrushCoroutine = null;
    private Tween m_extraCoinsTween = null;
    /// <summary>
    /// Pending delayed actions keyed by their coroutine, each valued with the owner tag that
    /// StopDelayedActions compares against. Any entry keeps the board busy.
    /// </summary>
    private Dictionary<Coroutine, object> m_delayedActions = new Dictionary<Coroutine, object>();

    /// <summary>
    /// True once every task is fulfilled or no moves remain, whether or not the end-of-game
    /// handling has run yet.
    /// </summary>
    public bool GameFinished => m_loader.Match3Level.AllTasksFulfilled || m_loader.Match3Level.MovesLeft == 0;
    public bool PowerUpActive { get; set; } = false;
    public bool ReadyToPlay { get; private set; } = false;

    /// <summary>
    /// Becomes true in MetaEndGame, even when there is no level context.
    /// </summary>
    public static bool HasGameEnded => Instance != null && Instance.m_metaGameEnd;
	/// <summary>
	/// Power-ups are offered outside the tutorial until the level is finished.
	/// </summary>
	public bool PowerUpPossible => !m_tutorialMode && !GameFinished;

    public int MovesLeft => m_loader.Match3Level.MovesLeft;
    /// <summary>
    /// Null-safe, unlike the other level shortcuts, which need Start to have loaded the level.
    /// </summary>
    public MetaMatch3Level Level => m_loader == null ? null : m_loader.Match3Level;
    public int MovesCount => m_loader.Match3Level.MovesCount;
    public M3_SpecialOrbMode SpecialMode => m_specialMode;
    /// <summary>
    /// A move is accepted only when the board has settled, the state is Play, no tutorial step or
    /// tutorial tap is pending, the level is not finished and no tutorial input blocker is up.
    /// </summary>
    public bool CanMakeMove => !m_busy && GameState == GameStateType.Play && 
                               !m_tutorialMode && !GameFinished &&
                               !M3_Input.Instance.TutorialTapMode &&
                               (!AM.Singleton<TutorialHelperManager>.Instantiated || !AM.Singleton<TutorialHelperManager>.Instance.InputBlockerActive);

    public bool IsWin => GameState == GameStateType.Win;
    /// <summary>
    /// Set to each match while Update processes it, so code reached from ProcessMatch or Hit can
    /// read the match in progress. It is null otherwise.
    /// </summary>
    public M3_Match? CurrentMatchGroup { get; private set; } = null;

    /// <summary>
    /// Stays at Play until an ending is chosen. Lose goes back to Play in Update once moves are
    /// added.
    /// </summary>
    private GameStateType GameState = GameStateType.Play;
    enum GameStateType {Win, Lose, Play, NoValidMoves};

    void Awake(){
        EnableBoard();
    }

    void OnDestroy(){
        DisableBoard();
    }

    /// <summary>
    /// The order of setup matters. The level must be loaded before BoardSize is read and fields are
    /// built. Modes are initialised before fields are loaded because LoadField and CreateOrb
    /// consult them. ReleaseData runs only after the fields, the predefined orbs and the frames
    /// have read the level data.
    /// </summary>
    private IEnumerator Start(){
        Debug.Log("M3_Board: Board is starting "+name);

        if (Singleton<SceneLoader>.Initialized)
        {
            // Context takes precedence. TargetContext is used when Context is not a match-3 level
            // context.
            m_metaM3LevelContext = Singleton<SceneLoader>.Instance.Context as Match3LevelContext ??
             Singleton<SceneLoader>.Instance.TargetContext as Match3LevelContext;
        }

        GetComponentsInChildren(m_modes);
        // Both the special mode and the scene's M3_AI are required. Without either, the board
        // destroys itself and Start stops.
        m_specialMode = (M3_SpecialOrbMode)m_modes.FirstOrDefault(m => m is M3_SpecialOrbMode);
        if(m_specialMode == null || m_ai == null){
            Debug.LogError($"M3_Board: not all of components were created, board will be destroyed: m_specialMode=null({m_specialMode == null}), m_ai=null({m_ai == null})");
            gameObject.DestroySelf();
            yield break;
        }

        m_graph = GetComponent<M3_Graph>();
        m_loader = GetComponent<M3_LevelLoader>();

        var level = m_metaM3LevelContext != null ? m_metaM3LevelContext.metaLevel : m_loader.Match3Level;
        // An explicit seed in the context wins over the seed derived from the level.
        RandomController.Init(m_metaM3LevelContext?.seed ?? SeedController.GetSeed(level));
        m_loader.LoadData(level);
        BoardSize = m_loader.BoardSize;
        m_colorController = new M3_ColorController(m_loader.Match3Level);
        m_colorController.Init(m_loader);
        CreateFields(m_loader);

        foreach(var m in m_modes){
            m.Init(m_loader);
        }

        LoadFields();
        
        //preload Orbs
        CreatePredefinedOrbLists(m_loader);

        GetComponent<M3_Frames>().DrawFrame(m_loader);
        m_boardSfx = GetComponent<M3_BoardSfx>();
        m_input = GetComponent<M3_Input>();
        m_loader.ReleaseData();

        if(AM.Singleton<MetaRewardedAdsController>.Initialized){
            // Extra moves granted by rewarded ads are added on top of the level's moves.
            m_loader.Match3Level.MovesLeft += AM.Singleton<MetaRewardedAdsController>.Instance.UseExtraMovesIfAvailable();
        }

        foreach(var m in m_modes){
            m.BoardCreated();
        }

        // Zero makes the first UpdateBusyState treat the board as settled and run the end-of-move
        // check.
        m_busyTimer = 0.0f;

        // Falls back to 1.0 when MetaPreferences is missing. The result becomes the path's current
        // coin multiplier.
        var levelCoinMultiplier = 1.0f;
        MetaPreferences metaPref = MetaPreferences.Instance;
        if (metaPref != null)
        {
            levelCoinMultiplier = metaPref.GetGoldMultiplier(level.Difficulty);
        }
        else
        {
            Debug.LogError("Missing MetaPreferences - setting gold multiplier for level to 1.0");
        }
        if (level.Path != null)
        {
            level.m_path.CurrCoinsMultiplier = levelCoinMultiplier;
        }
        else
        {
            Debug.LogError($"Loaded level {level.name} has no assigned path.");
        }

        if (SceneSingleton<Match3Scene>.Instantiated)
        {
            // Waits until the match-3 scene has run its initial sequence, or has stopped being
            // initialized, before Update may act.
            yield return SceneSingleton<Match3Scene>.WaitUntilInitialized();
            System.Func<bool> match3SceneDone = ()=>!SceneSingleton<Match3Scene>.Initialized || SceneSingleton<Match3Scene>.Instance.PerformedInitialSequence;
            yield return UniTask.WaitUntil(match3SceneDone).ToCoroutine();       
        }

        // Update does nothing until this is set.
        m_initialized = true;
        Development.Log("M3_Board: successfuly started game");
    }

    /// <summary>
    /// Builds m_predefinedOrbs from the level data. It skips null sets, repeated columns, columns
    /// outside the board width and empty color lists, and the do/while(false) block lets each check
    /// leave the current set with break. Colors are enqueued from the end of the list, so Colors
    /// [1, 2, 3] for a column are dequeued as 3, then 2, then 1.
    /// </summary>
    private void CreatePredefinedOrbLists(M3_LevelLoader loader){
        if (loader == null) return;
        var level = loader.Match3Level;
        if (level == null) return;
        var levelData = level.m_levelData;
        if (levelData == null) return;
        var predefinedOrbs = levelData.m_predefinedOrbs;
        if (predefinedOrbs == null) return;

        for(int i = 0; i < predefinedOrbs.Count; i++){
            var preDefOrbList = predefinedOrbs[i];
            do{    
                if(preDefOrbList == null) break;
                var column = preDefOrbList.Column;
                // The first set for a column wins. Later sets for the same column are logged and
                // dropped.
                if(m_predefinedOrbs.ContainsKey(preDefOrbList.Column)){
                    Debug.LogError($"Duplicate predefined orbs defined for column {preDefOrbList}. Skipping this set. M3_LevelData={levelData.name}");
                    break;
                }
                var minIndex = 0;
                var maxIndex = levelData.m_boardSize.x - 1;
                if(column < minIndex || column > maxIndex){
                    Debug.LogError($"Invalid column index defined for set of predefined orbs. Skipping this set. M3_LevelData={levelData.name}, index={column}");
                    break;
                }
                var orbList = preDefOrbList.Colors;
                if(orbList == null || orbList.Count == 0){
                    Debug.LogError($"Empty predefined orbs set defined for column {column}. Skipping this set. M3_LevelData={levelData.name}");
                    break;
                }
                var orbQueue = new Queue<int>();
                for(int j=orbList.Count-1;j>=0;j--){
                    orbQueue.Enqueue(orbList[j]);
                }
                m_predefinedOrbs[column] = orbQueue;
            }while(false);
        }
    }

    /// <summary>
    /// Publishes this board as Instance, creates a fresh event system and subscribes to the static
    /// orb-destroy and cheat events. ReadyToPlay becomes true half a second after the level task
    /// window closes, and AddTo ties that subscription to this component's lifetime.
    /// </summary>
    public void EnableBoard()
    {
        Instance = this;
        EventSystem = new M3_EventSystem();
        M3_EventSystem.OnOrbBeforeDestroy += OrbHitted;
        M3_EventSystem.OnCheatEndGame += CheatEndGame;
        EventSystem.OnLevelTaskWindowClosed().Delay(System.TimeSpan.FromSeconds(0.5)).Subscribe((_) => ReadyToPlay = true).AddTo(this);
    }
    /// <summary>
    /// Drops the event system and lets each mode react to unloading. Instance is cleared only if no
    /// newer board has replaced it.
    /// </summary>
    private void DisableBoard()
    {
        EventSystem = null;
        if (Instance == this) Instance = null;
        foreach (var item in m_modes)
        {
            item.BoardUnloaded();
        }
    }

    private void CheckMatchInNextUpdate(){
        m_matchTimer = 0.0f;
    }

    /// <summary>
    /// Each frame: go back to Play if moves were bought after a loss, update fields, clear the
    /// previous frame's matches, scan and resolve matches when the timer allows, advance the graph,
    /// then refresh the busy state. Matches found this frame stay in m_matches, so UpdateBusyState
    /// sees the board as busy.
    /// </summary>
    private void Update(){
        if(!m_initialized)
            return;

		// Moves added while in Lose resume play and announce the purchase.
		if (GameState == GameStateType.Lose && m_loader.Match3Level.MovesLeft > 0)
		{ 
			GameState = GameStateType.Play;
			EventSystem.InvokeOnMovesBought();
		}

        foreach (var field in m_fields)
        {
            field.Update();
        }

        m_matches.Clear();

        if (!m_graphFrozen){
            m_matchTimer.CountDown();
            if(m_matchTimer == 0.0f){
                m_matchTimer = 0.1f;
                // A cheap check pass, limited to three-in-line and square shapes, runs first. The
                // full pass that fills m_matches with every shape runs only when the check finds
                // something.
                if(FindMatches(true, Vector2Int.zero, BoardSize)){
                    FindMatches(false, Vector2Int.zero, BoardSize);

                    m_boardSfx.MatchPerformed(m_matches.Count);
                    m_boardSfx.MovesCountChanged(MovesLeft);

                    foreach(var match in m_matches){
                        CurrentMatchGroup = match;
                        // When the special mode handles a match, its fields are not hit here.
                        if(m_specialMode != null && m_specialMode.ProcessMatch(match)){

                        }
                        else{
                            foreach(var field in match.MatchedFields){
                                field.Hit();
                            }
                        }
                    }
                    CurrentMatchGroup = null;
                }
            }
            // Paths are processed on every unfrozen frame, not only on scan frames.
            m_graph.ProcessPaths();
        }
        UpdateBusyState();
    }

    /// <summary>
    /// While anything is busy, the timer is pinned at 0.1. Once the board is idle the timer counts
    /// down, and reaching zero raises OnLastActionOnBoard. On the next frame, with the timer at
    /// zero and the state Play, OnBoardQuiet is raised. If a handler made the board busy again, the
    /// cycle restarts; otherwise the timer goes to -1 and the win, loss or reshuffle check runs
    /// once, until something makes the board busy again.
    /// </summary>
    private void UpdateBusyState(){
        if(IsBoardBusy()){
            m_busyTimer = 0.1f;
            return;
        }
        else{
            if(m_busyTimer == 0.0f && GameState == GameStateType.Play){
				// Listeners may start new actions here, so busyness is checked again before any
				// ending is chosen.
				EventSystem.InvokeOnBoardQuiet();
                if (IsBoardBusy())
                {
                    m_busyTimer = 0.1f;
                    return;
                }
                m_busyTimer = -1.0f;
                // Win is checked before running out of moves, so fulfilling the last task with the
                // last move counts as a win.
                if (m_loader.Match3Level.AllTasksFulfilled)
                {
                    StartCoroutine(WinGame());
                }
                else if (m_loader.Match3Level.MovesLeft == 0)
                {
                    LoseGame();
                }
                else
                {
                    ReshuffleIfNeeded();
                }
            }
        }

        if(m_busyTimer > 0.0f){
            m_busyTimer.CountDown();
            if(m_busyTimer == 0.0f){
                EventSystem.InvokeOnLastActionOnBoard();
            }
        }
    }

    /// <summary>
    /// Busy while a delayed action is pending, matches from this frame exist, an active mode
    /// reports busy, or any field or its orb is busy.
    /// </summary>
    private bool IsBoardBusy(){
        if(m_delayedActions.Count > 0 || m_matches.Count > 0 || m_modes.Any(m => m.Active && m.Busy))
            return true;

        if(m_fields.Any(f => f.Busy || (f.Orb != null && f.Orb.Busy))) 
            return true;

        return false;
    }

    public M3_Field GetFieldInDir(M3_Field field, M3_Utils.Direction dir){
        return GetField(field.BoardPosition + dir.DirToVec());
    }

    public M3_Field GetFieldOffset(M3_Field field, Vector2Int offset){
        return GetField(field.BoardPosition + offset);
    }

    /// <summary>
    /// Returns null outside the board. Example with width 10: (3, 2) maps to index 2 * 10 + 3 = 23.
    /// </summary>
    public M3_Field GetField(Vector2Int position){
        if(position.x < 0 || position.x >= BoardSize.x || position.y < 0 || position.y >= BoardSize.y)
            return null;
        else
            return m_fields[position.y * BoardSize.x + position.x];
    }

    /// <summary>
    /// No bounds check; index must lie within m_fields.
    /// </summary>
    public M3_Field GetField(int index){
        return m_fields[index];
    }

    /// <summary>
    /// Returns the board field fed by the given spawn field, or null when spawnField is not a
    /// registered spawn field.
    /// </summary>
    public M3_Field GetFieldBelowSpawn(M3_Field spawnField){
        return m_spawnFields.Find((p) => p.Key == spawnField).Value;
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<M3_Field> GetFieldList(){
        return m_fields;
    }

    /// <summary>
    /// Tagged with this board, so StopDelayedActions(this) cancels a pending freeze or unfreeze.
    /// </summary>
    public void FreezeGraph(float delay = 0.0f){
        StartDelayedAction(delay, () => m_graphFrozen = true, this);
    }

    public void UnfreezeGraph(float delay = 0.0f){
        StartDelayedAction(delay, () => m_graphFrozen = false, this);
    }

    /// <summary>
    /// An orb takes part in matching only when it exists and is not busy, so a busy orb never
    /// matches.
    /// </summary>
    private M3_Orb GetActiveOrb(M3_Field field){
        return field != null ? field.Orb != null && !field.Orb.Busy ? field.Orb : null : null;
    }

    /// <summary>
    /// Removes null entries from the caller's list in place and sorts it by field index. It then
    /// reports whether some three-in-line or square match has one of the listed orbs among its
    /// shape points. At least one orb must remain after the nulls are removed.
    /// </summary>
    private bool CheckMatchesInArea(List<M3_Orb> requiredOrbs){
        requiredOrbs.RemoveAll(x => x == null);

        Vector2Int topLeft, bottomRight;

        if(requiredOrbs.Count > 1){
            requiredOrbs.Sort((o1, o2) => o1.Field.Index - o2.Field.Index);
            topLeft = (requiredOrbs[0].Field.BoardPosition - new Vector2Int(2, 2)).Max(Vector2Int.zero);
            bottomRight = ((Vector2Int)(requiredOrbs.Last().Field.BoardPosition + Vector2Int.one));
        }
        else{
            topLeft = (requiredOrbs[0].Field.BoardPosition - new Vector2Int(2, 2)).Max(Vector2Int.zero);
            bottomRight = (requiredOrbs[0].Field.BoardPosition + new Vector2Int(3, 3)).Min(BoardSize);
        }      

        return FindMatches(true, topLeft, bottomRight, requiredOrbs);
    }

    /// <summary>
    /// With onlyCheck set, returns true at the first three-in-line or square match that meets
    /// requiredAnyOrb, and leaves m_matches alone. Otherwise it clears m_matches and records every
    /// match of every shape. Fields already used by a recorded match cannot start or join another,
    /// so shapes earlier in M3_MatchShape.AllShapes claim fields first. A match needs each shape
    /// point, offset from the anchor field, to hold an active orb that matches the anchor's orb.
    /// </summary>
    private bool FindMatches(bool onlyCheck, Vector2Int topLeft, Vector2Int bottomRight, List<M3_Orb> requiredAnyOrb = null){
        var matchFound = false;
        List<M3_Field> checked_fields = null;
        if(!onlyCheck){
            m_matches.Clear();
            checked_fields = new List<M3_Field>();
        }

        for(var i = 0; i < M3_MatchShape.AllShapes.Count; ++i){
            var shape = M3_MatchShape.AllShapes[i];
            if(onlyCheck && shape.Type != M3_MatchShapeType.Shape_3 && shape.Type != M3_MatchShapeType.Shape_Square)
                continue;

            foreach(var field in m_fields){
                if(GetActiveOrb(field) == null)
                    continue;

                if(!onlyCheck && checked_fields.Contains(field))
                    continue;

                var requiredOrbFound = requiredAnyOrb == null;

                var p = shape.Points.Count - 1;
                for(; p >= 0; --p){
                    var orb = GetActiveOrb(GetField(field.BoardPosition + shape.Points[p]));
                    if(!field.Orb.Matches(orb) || (!onlyCheck && checked_fields.Contains(orb.Field))){
                        break;
                    }

                    requiredOrbFound = requiredOrbFound || requiredAnyOrb.Contains(orb);
                }

                // p stays at zero or above only when the point loop broke on a point that did not
                // match.
                if(p >= 0)
                    continue;

                if(onlyCheck){
                    // If no required orb is among the points, this match is ignored and the search
                    // continues.
                    if(!requiredOrbFound)
                        continue;

                    return true;
                }

                var match = new M3_Match(shape);
                for(p = shape.Points.Count - 1; p >= 0; --p){
                    var point = GetField(field.BoardPosition + shape.Points[p]);
                    match.MatchedFields.Add(point);
                    checked_fields.Add(point);
                }

                m_matches.Add(match);
                matchFound = true;
            }
        }

        return matchFound;
    }

    /// <summary>
    /// During a tutorial, only the two tutorial fields may be picked.
    /// </summary>
    public bool SwapPossible(M3_Orb orb){
        return !GameFinished && !PowerUpActive && ReadyToPlay && (!m_tutorialMode || (orb != null && (orb.Field == m_tutorialFields[0] || orb.Field == m_tutorialFields[1])));
    }

    /// <summary>
    /// Judges a swap between field and oldField. It fails when no moves are left, or in tutorial
    /// mode for any pair other than the tutorial pair in either order; a correct tutorial swap ends
    /// tutorial mode. A move is spent only when the special mode accepts an instant match or a
    /// match forms around the swapped orbs. In that case the next Update scans at once.
    /// </summary>
    public bool OrbMoveIsValid(M3_Field field, M3_Field oldField){
        if(m_loader.Match3Level.MovesLeft == 0)
            return false;

        if(m_tutorialMode){
            if((m_tutorialFields[0] == field && m_tutorialFields[1] == oldField) || (m_tutorialFields[1] == field && m_tutorialFields[0] == oldField)){
                m_tutorialMode = false;
                EventSystem.InvokeOnTutorialStepCompleted();
            }
            else{
                return false;
            }
        }

        var orbList = new List<M3_Orb>{field.Orb};
        if(oldField.Orb != null)
            orbList.Add(oldField.Orb);

        // Reads as (special mode accepts an instant match) or (area check), so the area check runs
        // only when no instant match applies.
        var match = m_specialMode != null && m_specialMode.InstantMatchValid(orbList) || CheckMatchesInArea(orbList);
        if(match){
            CheckMatchInNextUpdate();
            m_loader.Match3Level.UseMove();
            EventSystem.InvokeOnUserPerformMove(m_loader.Match3Level.MovesLeft);
            if(m_specialMode != null && m_specialMode.ProcessInstantMatch(orbList)){
				EventSystem.InvokeOnInstantMatch(orbList);
            }
        }

        // Effects play for both outcomes, with the result passed in.
        m_boardSfx.OrbsSwapped(match, field, oldField);
        return match;
    }

    /// <summary>
    /// Orbs destroyed after the game leaves Play no longer count toward tasks.
    /// </summary>
    private void OrbHitted(M3_Orb orb, bool centerHit){
        if(GameState == GameStateType.Play){
            PerformTask(orb.TaskType, orb.FlyToHUD);
        }
    }
    
    public bool PerformTask(MetaMatch3TaskType taskType, M3_OrbView taskView = null)
    {
        return PerformTask(taskType, taskView != null ? taskView.FlyToHUD: (System.Action<Vector2, System.Action>)null);
    }

    /// <summary>
    /// The event is raised only when the level counted the task.
    /// </summary>
    private bool PerformTask(MetaMatch3TaskType taskType, System.Action<Vector2, System.Action> flyToHudAction){
        var taskFullfilled = m_loader.Match3Level.PerformTask(taskType);
        if(!taskFullfilled)
            return false;

        M3_EventSystem.Instance.InvokeOnTaskFullfilled(taskType, flyToHudAction);
        return true;
    }

    public bool IncTaskRepetitionCount(MetaMatch3TaskType taskType){
        return m_loader.Match3Level.IncTaskRepetitionCount(taskType);
    }

    /// <summary>
    /// Fills the board at start and leaves out walls and skip fields. Modes load each field first.
    /// Fields that are still empty get grass or a fixed-color orb from the descriptor, and the
    /// remaining ones are offered to the modes through FieldsLoaded before CreateOrb fills them.
    /// Undefined colors are then resolved without matches, ice overlays are added once every orb
    /// exists, and views are initialised last.
    /// </summary>
    private void LoadFields(){
        // This query is lazy. It re-runs, calling GetDescriptor again, each time it is enumerated
        // below.
        var fieldInfos = m_fields.Select(field => new { field, desc = m_loader.GetDescriptor(field.Index) })
                             .Where(pair => !pair.desc.Wall && !pair.desc.Skip);

        foreach(var pair in fieldInfos){
            foreach(var m in m_modes){
                m.LoadField(pair.field, pair.desc, m_loader);
            }

            if(pair.field.Orb == null && pair.desc.GrassStage > 0){
                pair.field.Orb = new M3_GrassOrb(pair.desc.GrassStage);
            }
            else if (pair.field.Orb == null && pair.desc.HasColor() ){
                pair.field.Orb = new M3_Orb(pair.desc.OrbColor);
            }
        }

        // Also lazy: a field that gets an orb during FieldsLoaded no longer passes the filter when
        // the loop below enumerates the query again.
        var newFields = fieldInfos.Where(pair => pair.field.Orb == null && !pair.desc.Empty).Select(pair => pair.field); 
        foreach(var m in m_modes){
            m.FieldsLoaded(newFields);
        }

        foreach (var field in newFields)
        {
            CreateOrb(field);
        }

        // Orbs still at UndefinedColor, whether they came from descriptors or modes, get a color
        // here that avoids matches.
        var randomOrbs = m_fields.Where(field => field.Orb != null && field.Orb.Color == M3_Orb.UndefinedColor).Select(field => field.Orb);
        foreach(var o in randomOrbs){
            SetOrbColorNoMatch(o);
        }

        foreach (var pair in fieldInfos){
            if(pair.field.Orb != null && pair.desc.IceStage > 0){
                pair.field.Orb.Overlay = new M3_Ice(pair.desc.IceStage);
            }
        }

        foreach (var field in m_fields){
            field.Orb?.InitView();
        }
    }

    /// <summary>
    /// Places newOrb once the field's AccessDeniedTime has passed, then initialises its view 0.8 s
    /// later. That second action is tagged with the orb, so StopDelayedActions(newOrb) can cancel
    /// it. With an AccessDeniedTime of 0, the orb is placed immediately.
    /// </summary>
    public void CreateOrbInPlace(M3_Field targetField, M3_Orb newOrb){
        StartDelayedAction(targetField.AccessDeniedTime, () => {
            targetField.Orb = newOrb;
            StartDelayedAction(0.8f, () => targetField.Orb.InitView(), targetField.Orb);
        }, this);
    }

    /// <summary>
    /// Builds the new orb on destField so the column's predefined color or the usual creation rules
    /// apply. SwapOrbs then moves it onto spawnField, where its view is initialised.
    /// </summary>
    public void CreateOrb(M3_Field spawnField, M3_Field destField){
        if (!CreatePredefinedOrb(destField))
        {
            CreateOrb(destField);
        }
        destField.SwapOrbs(spawnField);
        spawnField.Orb.InitView();
    }

    /// <summary>
    /// Returns false when the column has no predefined color left. GetPredefinedOrbColor signals
    /// that with int.MinValue, hence the &lt;= -1 test.
    /// </summary>
    private bool CreatePredefinedOrb(M3_Field field){
        if(field == null) return false;
        var color = GetPredefinedOrbColor(field.BoardPosition.x);
        if(color <= -1) return false;
        if(field.Orb == null) field.Orb = new M3_Orb(color);
        return true;
    }

    /// <summary>
    /// Returns int.MinValue for columns outside the board or without a non-empty queue. Otherwise
    /// it removes and returns the column's next color.
    /// </summary>
    private int GetPredefinedOrbColor(int column){
        var minIndex = 0;
        var maxIndex = m_loader != null ? m_loader.Match3Level.m_levelData.m_boardSize.x - 1 : 11;
        if(column < minIndex || column > maxIndex) return int.MinValue;
        if(m_predefinedOrbs == null || !m_predefinedOrbs.ContainsKey(column)) return int.MinValue;
        var orbList = m_predefinedOrbs[column];
        if(orbList == null || orbList.Count == 0) return int.MinValue;
        return orbList.Dequeue();
    }

    /// <summary>
    /// Modes are asked in order, and the first one that returns true supplies the orb; otherwise an
    /// undefined-color orb is made. Any undefined color is then replaced by one that avoids
    /// matches.
    /// </summary>
    private void CreateOrb(M3_Field field){
        foreach(var m in m_modes){
            if(m.CreateOrb(field))
                break;
        }

        if(field.Orb == null){
            field.Orb = new M3_Orb(M3_Orb.UndefinedColor);
        }

        if(field.Orb.Color == M3_Orb.UndefinedColor){
            SetOrbColorNoMatch(field.Orb);
        }
    }

    /// <summary>
    /// Picks up to 10 colors and stops at the first one that creates no match around the orb. It
    /// returns true on success. After 10 matching picks, iter reaches 0 and the last pick stays.
    /// Example: a match-free color on the third pick leaves iter at 8 and returns true.
    /// </summary>
    private bool SetOrbColorNoMatch(M3_Orb orb){
        var orbs = new List<M3_Orb> {orb};

        var iter = 10;
        do{
            // The argument tells the color controller whether the game has left Play.
            orb.Color = m_colorController.PickOrbColor(GameState != GameStateType.Play);
            if(!CheckMatchesInArea(orbs))
                break;
        }while(--iter > 0);

        return iter > 0;        
    }

    /// <summary>
    /// Indexed directly by color, so color must be a valid index into m_orbPrefabs.
    /// </summary>
    public M3_OrbView GetOrbPrefab(int color){
        return m_orbPrefabs[color];
    }

    public M3_StageView GetGrassPrefab(){
        return m_grassPrefab;
    }

    /// <summary>
    /// The board is centred on the transform, with x growing right and y growing down. Example with
    /// a 10x10 board and distance 50: the offset is (-250, 250), and (3, 2) lands at (-100, 150)
    /// from the transform.
    /// </summary>
    public Vector2 GetFieldWorldPosition(Vector2Int boardPosition){
        return (Vector2)transform.position +
               new Vector2(-BoardSize.x * 0.5f, BoardSize.y * 0.5f) * m_orbDistance +
               new Vector2(boardPosition.x * m_orbDistance, -boardPosition.y * m_orbDistance);
    }

    /// <summary>
    /// Creates one field per descriptor in row-major order and sets its board position, world
    /// position, size and gravity direction. Skip and wall fields cannot hold orbs, and skip fields
    /// also get a pipe prefab. Spawn fields are added afterwards, and the graph is initialised with
    /// the board fields followed by the spawn fields.
    /// </summary>
    private void CreateFields(M3_LevelLoader loader){
        for(var i = 0; i < loader.FieldsCount; ++i){
            var field = new M3_Field(this, m_fields.Count);
            // Example with width 10: index 23 gives (23 % 10, 23 / 10) = (3, 2).
            field.BoardPosition = new Vector2Int(field.Index % BoardSize.x, field.Index / BoardSize.x);
            field.WorldPosition = GetFieldWorldPosition(field.BoardPosition);
            field.WorldSize = new Vector2(m_orbDistance, m_orbDistance);

            var fD = loader.GetDescriptor(field);
            field.MainDirection = fD.GravDir;

            if(fD.Skip || fD.Wall){
                field.CanKeepOrb = false;
                if(fD.Skip){
                    M3_OrbPool.Instance.CreatePrefab(field.WorldPosition, m_pipePrefab, M3_OrbPool.M3_PrefabParent.PipesParent);
                }
            }

            m_fields.Add(field);
        }

        CreateSpawnFields(loader);
        var allFields = m_fields.Select(field => field).Concat(m_spawnFields.Select(pair => pair.Key));
        m_graph.Init(allFields.ToList());
    }

    /// <summary>
    /// Each spawn descriptor gets an off-board field one step against its gravity direction. That
    /// field has index -1, no board and the spawn flag set.
    /// </summary>
    private void CreateSpawnFields(M3_LevelLoader loader){
        foreach(var field in m_fields){
            var fD = loader.GetDescriptor(field);
            if(fD.Spawn){
                var spawnField = new M3_Field(null, -1);
                spawnField.WorldPosition = GetFieldWorldPosition(field.BoardPosition + fD.GravDir.OppositeDir().DirToVec());
                spawnField.SpawnField = true;
                m_spawnFields.Add(new KeyValuePair<M3_Field, M3_Field>(spawnField, field));
            }
        }
    }

    /// <summary>
    /// Lets a delayed-action coroutine find its own handle, which exists only after StartCoroutine
    /// returns.
    /// </summary>
    private class CoroutineWrapper
    {
        public Coroutine coroutine;
    }

    /// <summary>
    /// A delay of exactly zero runs the action synchronously and tracks nothing. Otherwise the
    /// action runs after the delay has counted down frame by frame. Until then it is stored in
    /// m_delayedActions under obj, which keeps the board busy.
    /// </summary>
    public void StartDelayedAction(float delay, System.Action action, object obj = null){
        if(delay == 0.0f){
            action?.Invoke();
        }
        else{
            var coroutineWrapper = new CoroutineWrapper();
            // The coroutine yields before it reads the wrapper, so the handle is already stored
            // when it is needed.
            coroutineWrapper.coroutine = StartCoroutine(DelayedActionCoroutine(delay, action, coroutineWrapper));
            m_delayedActions.Add(coroutineWrapper.coroutine, obj);
        }
    }

    /// <summary>
    /// Stops and untracks the pending actions whose tag is the same reference as obj. A stopped
    /// action never runs.
    /// </summary>
    public void StopDelayedActions(object obj){
        var coroutines = m_delayedActions.Where(pair => pair.Value == obj).Select(pair => pair.Key);
        // The query is lazy and re-evaluated on each ElementAt, so walking backwards removes the
        // last remaining entry each time without shifting the earlier indexes.
        for(var i = coroutines.Count() - 1; i >= 0; --i){
            var coroutine = coroutines.ElementAt(i);
            StopCoroutine(coroutine);
            m_delayedActions.Remove(coroutine);
        }
    }

    /// <summary>
    /// The entry is removed before the action runs, so the action can start new delayed actions
    /// that keep the board busy.
    /// </summary>
    private IEnumerator DelayedActionCoroutine(float delay, System.Action action, CoroutineWrapper coroutineWrapper){
        while(delay > 0.0f){
			yield return null;
            delay.CountDown();
        }
        
        m_delayedActions.Remove(coroutineWrapper.coroutine);
        action?.Invoke();
    }

    /// <summary>
    /// Sums each mode's priority for the orb. It adds ColorGoalPriority when the orb's task type is
    /// numbered 6 or lower and that task still needs repetitions.
    /// </summary>
    public int GetFishPriority(M3_Orb orb){
        var priority = 0;
        foreach(var m in m_modes){
            priority += m.GetFishPriority(orb);
        }

        if((int)orb.TaskType <= 6 && m_loader.Match3Level.GetTaskRepetitionCount(orb.TaskType) > 0){
            priority += M3_FishOrb.ColorGoalPriority;
        }
        return priority;
    }

    /// <summary>
    /// Pairs each field with its left and upper neighbour, so every adjacent pair is tested once.
    /// It skips pairs where both fields are empty or where an orb cannot move or is not
    /// interactable. With onlyCheck set, it returns as soon as the list holds one swap. In tutorial
    /// mode it returns only the tutorial pair, untested.
    /// </summary>
    public List<M3_Swap> GetValidSwaps(bool onlyCheck){
        var swaps = new List<M3_Swap>();

        if(m_tutorialMode){
            swaps.Add(new M3_Swap(m_tutorialFields[0], m_tutorialFields[1]));
            return swaps;
        }

        foreach(var field1 in m_fields){
            if(field1.Orb != null && (!field1.Orb.CanMove || !field1.Orb.Interactable))
                continue;

            for(var d = 0; d < 2; ++d){
                var field2 = field1.GetFieldInDir(d == 0 ? M3_Utils.Direction.Left : M3_Utils.Direction.Up);
                if(field2 == null)
                    continue;
                
                if(field1.Orb == null && field2.Orb == null)
                    continue;

                if(field2.Orb != null && (!field2.Orb.CanMove || !field2.Orb.Interactable))
                    continue;

                if(SwapValid(field1, field2)){
                    swaps.Add(new M3_Swap(field1, field2));
                }

                if(onlyCheck && swaps.Count > 0)
                    return swaps;
            }
        }

        return swaps;
    }

    /// <summary>
    /// Fields that cannot keep orbs never swap. Otherwise the orbs are swapped, checked for a match
    /// and swapped back, leaving the board unchanged. The area check drops empty entries from the
    /// orbs list.
    /// </summary>
    private bool SwapValid(M3_Field field1, M3_Field field2){
        if(!field1.CanKeepOrb || !field2.CanKeepOrb)
            return false;

        var orbs = new List<M3_Orb>{field1.Orb, field2.Orb};

        if(m_specialMode != null && m_specialMode.InstantMatchValid(orbs))
            return true;
            
        field1.SwapOrbs(field2);
        var valid = CheckMatchesInArea(orbs);
        field1.SwapOrbs(field2);

        return valid;
    }
    
    /// <summary>
    /// Throws when no mode of type T exists, as Enumerable.First does.
    /// </summary>
    public T GetMode<T>() where T : M3_Mode{
        return m_modes.First(m => m is T) as T;
    }

    /// <summary>
    /// Starts a reshuffle only when no swap exists and the no-valid-moves ending has not begun.
    /// </summary>
    private void ReshuffleIfNeeded()
    {
        if(GetValidSwaps(true).Count == 0 && GameState != GameStateType.NoValidMoves){
            StartCoroutine(Reshuffle());
        }
    }

    public IEnumerator ForceReshuffleCoroutine(bool withSfx, M3_LevelData desireSetup = null)
    {
        // Principles of the Reshuffle method
        //
        // It will process several times setting different position for orbs. 
        // First, it detaches all orbs from fields that are eligible for reshuffling (and remember which fields can be used)
        // It takes orbs from ShuffleList (it is all reshuffling-enabled orbs) one by one and check if after it is set to place and other orbs
        // set as without match, there is no additional match because of this setting.
        // After this check is done for all orbs from the ShuffleList, there is doublecheck that all orbs are distributed in the board.
        // After this, there can be generated new color for orbs to further minimize possibility of new match
        // After this, GetValidSwaps is called to generate new swap possibility. 
        // If successful, reshuffle is done
        // If unsuccessful, reshuffle is repeated again

        if (desireSetup == null)
        {
            yield return StartCoroutine(Reshuffle(withSfx));
        }
        else
        {
            yield return StartCoroutine(FakeReshuffle(desireSetup, withSfx));
        }
    }

    /// <summary>
    /// Lazy, so the orbs returned depend on the board at the time it is enumerated.
    /// </summary>
    public IEnumerable<M3_Orb> GetShuffleOrbs()
    {
        return m_fields.Where(f => f.Orb != null && f.Orb.CanMove && f.Orb.OrdinaryOrb && f.Orb.Interactable).Select(f => f.Orb);
    }

    /// <summary>
    /// Blocks input, optionally plays the effect, then makes up to 100 attempts. Each attempt
    /// detaches every shuffle orb and marks its field, shuffles the orbs with the seeded generator,
    /// and gives each marked field the first unplaced orb that creates no match there. Leftover
    /// orbs go into free marked fields with a fresh match-free color. An attempt succeeds when any
    /// valid swap exists. The orbs then fly to their fields; if all 100 attempts failed, the game
    /// ends with no valid moves and input stays blocked.
    /// </summary>
    private IEnumerator Reshuffle(bool withSfx = true){
        m_input.SetInputActive(false);

        if(withSfx){
            yield return m_boardSfx.ReshuffleSfx();
        }

        var validFields = new System.Collections.BitArray(m_fields.Count, false);
        var orbs = GetShuffleOrbs().ToList();
        var isShuffleValid = false;

        for(var i = 0; i < 100; ++i){
            foreach(var o in orbs){
                validFields[o.Field.Index] = true;
                o.Field.ReleaseOrb(0.0f);
            }

            RandomController.rand.Shuffle(orbs);
            foreach(var f in m_fields.Where(f => validFields[f.Index])){
                foreach(var o in orbs.Where(o => o.Field == null)){
                    f.Orb = o;
                    if(!CheckMatchesInArea(new List<M3_Orb>{f.Orb})){
                        break;
                    }
                    f.ReleaseOrb(0.0f);
                }
            }

            foreach(var o in orbs.Where(o => o.Field == null)){
                // A free marked field exists for every leftover orb, because each orb vacated
                // exactly one marked field.
                var f = m_fields.First(x => x.Orb == null && validFields[x.Index]);
                f.Orb = o;
                SetOrbColorNoMatch(o);
                f.Orb.ChangeColor(f.Orb.Color);
            }      

            isShuffleValid = GetValidSwaps(true).Count > 0;

            if(isShuffleValid)
                break;
        }

        orbs = orbs.RandomShuffle().ToList();

        foreach(var o in orbs){
            o.FlyTo(o.Field.WorldPosition, duration: 0.5f, ease: Ease.OutBack);
        }

        yield return new WaitForSeconds(0.5f);
        // Input is re-enabled only on success; otherwise NoValidMoves ends the game.
        if (!isShuffleValid) {
            NoValidMoves();
            yield break;
        }
        m_input.SetInputActive(true);
    }

    /// <summary>
    /// Rearranges the orbs to follow desireSetup. Each field defined with a plain color and no
    /// special type takes the first free orb of that color, and a missing orb is logged with the
    /// field left empty.
    /// </summary>
    private IEnumerator FakeReshuffle(M3_LevelData desireSetup, bool withSfx = true) {

        if (desireSetup == null)
        {
            yield break;
        }

        m_input.SetInputActive(false);

        if (withSfx)
        {
            yield return m_boardSfx.ReshuffleSfx();
        }

        var orbs = GetShuffleOrbs().ToList();

        foreach (var o in orbs)
        {
            o.Field.ReleaseOrb(0.0f);   // cause they will be attached back in a moment
        }

        // Go through level desire and check if there is a defined color. If color is defined, reattach orb there. If not, let it rest unattached 
        for (var i = 0; i < desireSetup.m_fieldsDefinition.Count; ++i)
        {
            var fD = desireSetup.m_fieldsDefinition[i];
            if (fD.OrbColor != M3_Orb.UndefinedColor && fD.OrbColor != M3_Orb.NoneColor && fD.SpecialOrbType == M3_SpecialOrbType.None)
            {
                var currentField = GetField(i);
                var orb = orbs.FirstOrDefault(o => o.Field == null && o.Color == fD.OrbColor);
                if (orb == null)
                {
                    Debug.LogError("Shuffle: Orb not found");
                }
                else
                {
                    currentField.Orb = orb;
                }
            }
        }

        orbs = orbs.RandomShuffle().ToList();

        foreach (var o in orbs)
        {
            o.FlyTo(o.Field.WorldPosition, duration: 0.5f, ease: Ease.OutBack);
        }

        yield return new WaitForSeconds(0.5f);
        m_input.SetInputActive(true);
    }

    /// <summary>
    /// Tries the swap, collects every match with a full scan, and swaps back. The returned list is
    /// m_matches itself, so the next scan replaces it and the next Update clears it; callers should
    /// copy it to keep it.
    /// </summary>
    public List<M3_Match> GetMatchList(M3_Swap swap){
        swap.Field1.SwapOrbs(swap.Field2);
        FindMatches(false, Vector2Int.zero, BoardSize);
        swap.Field1.SwapOrbs(swap.Field2);
        return m_matches;
    }

    public bool OrbIsGoal(M3_Orb orb){
        return m_loader.Match3Level.GetTaskRepetitionCount(orb.TaskType) > 0;
    }

    public int GetTaskRepetitionCount(MetaMatch3TaskType taskType){
        return m_loader.Match3Level.GetTaskRepetitionCount(taskType);
    }

    public MetaMatch3Task GetTask(MetaMatch3TaskType taskType){
        return m_loader.Match3Level.Tasks.Select(m => m.MetaObject as MetaMatch3Task).FirstOrDefault(t => t != null && t.TaskType == taskType);
    }

    public bool HasTask(MetaMatch3TaskType taskType){
        return m_loader.Match3Level.Tasks.Select(m => m.MetaObject as MetaMatch3Task).Where(t => t != null).Any(t => t.m_taskType == taskType);
    }

    public void SetTaskRepetitionCount(MetaMatch3TaskType taskType, int value){
        m_loader.Match3Level.SetTaskRepetitionCount(taskType, value);
    }
    
    public int GetAllTasksRepetitionCount(){
        return m_loader.Match3Level.GetAllTasksRepetitionCount();
    }
    
    /// <summary>
    /// Records the moves used (MovesCount 30 with MovesLeft 4 stores 26), announces a loss without
    /// a final cascade and hands over to MetaEndGame.
    /// </summary>
    private void LoseGame()
    {
        GameState = GameStateType.Lose;
        if (m_metaM3LevelContext != null)
        {
            m_metaM3LevelContext.movesUsed = m_loader.Match3Level.MovesCount - m_loader.Match3Level.MovesLeft;
        }
        EventSystem.InvokeOnGameFinished(false, false);
        MetaEndGame(false);
    }

    /// <summary>
    /// Same as LoseGame but with the NoValidMoves state, which MetaEndGame answers with its own
    /// window.
    /// </summary>
    private void NoValidMoves()
    {
        GameState = GameStateType.NoValidMoves;
        if (m_metaM3LevelContext != null)
        {
            m_metaM3LevelContext.movesUsed = m_loader.Match3Level.MovesCount - m_loader.Match3Level.MovesLeft;
        }
        EventSystem.InvokeOnGameFinished(false, false);
        MetaEndGame(false);
    }

    /// <summary>
    /// Blocks input and announces the win. When the level has a final cascade, input is opened
    /// again so that any input can skip it, and the handler is dropped after the cascade coroutine.
    /// MetaEndGame runs here only if the cascade or its skip has not already called it.
    /// </summary>
    private IEnumerator WinGame()
    {
        Debug.Log("M3_Board: Win game");
        GameState = GameStateType.Win;
        if (m_metaM3LevelContext != null)
        {
            m_metaM3LevelContext.movesUsed = m_loader.Match3Level.MovesCount - m_loader.Match3Level.MovesLeft;
        }

        bool finalCascade = m_loader.GetFinalCascadeIsActive();

        m_input.SetInputActive(false);
        EventSystem.InvokeOnGameFinished(true, finalCascade);

        if (finalCascade)
        {
            m_input.SetInputActive(true);
            M3_EventSystem.OnAnyInput += SkipFinalCascade;
            m_finalCascadeCoroutine = StartCoroutine(FinalCascadeCoroutine());
            yield return m_finalCascadeCoroutine;
            M3_EventSystem.OnAnyInput -= SkipFinalCascade;
        }
        m_input.SetInputActive(true);

        if (!m_metaGameEnd)
        {
            MetaEndGame(false);
        }
    }

    /// <summary>
    /// Ends the cascade at once and pays out in bulk. Specials on the board, remaining moves and a
    /// random bonus are added to the path's bonus coins, on top of what the cascade already set.
    /// Example: 3 specials, 7 moves left and a bonus of 2 add 12, and the piggy bank collects 9.
    /// Inputs after the game has ended are ignored.
    /// </summary>
    private void SkipFinalCascade()
    {
        if (m_metaGameEnd) return;
        StopCoroutine(m_finalCascadeCoroutine);
        // The orbs' crush and the moves' countdown are stopped with it, as the skip pays for both.
        if (m_finalCrushCoroutine != null) StopCoroutine(m_finalCrushCoroutine);
        m_extraCoinsTween?.Kill();

        int specialsCount = m_fields.Count(x => x.Orb is M3_SpecialOrb);
        int movesLeft = m_loader.Match3Level.MovesLeft;
        int bonusEarned = Rand.UniformRangeInt(0, 5);
        m_loader.Match3Level.MovesLeft = 0;
        m_loader.Match3Level.Path.BonusCoinsReward += specialsCount + movesLeft + bonusEarned;
        // Collect extra+bonus coins into piggy bank
        if (Singleton<PiggyBankController>.Initialized)
        {
            Singleton<PiggyBankController>.Instance.Collect(movesLeft+bonusEarned);
        }
        EventSystem.InvokeOnFinalCascadeSkip();
        m_input.SetInputActive(true);
        MetaEndGame(false);
        if (SceneSingleton<M3_InterfaceController>.Initialized) SceneSingleton<M3_InterfaceController>.Instance.HideAndDisableBoard().Forget();
    }

    /// <summary>
    /// Turns leftover moves into special orbs, one every 0.1 s, while free plain orbs last; moves
    /// beyond that become extra coins. Example: 12 moves and 8 free orbs give 8 conversions and 4
    /// extra coins. The crush coroutine runs alongside and detonates the specials, and the game
    /// ends once both the crush and the coin tween finish.
    /// </summary>
    private IEnumerator FinalCascadeCoroutine()
    {
        int normalOrbsCount = FindFreeNormalOrbs().Count();
        int movesLeft = m_loader.Match3Level.MovesLeft;
        var orbsToChange = Mathf.Min(m_loader.Match3Level.MovesLeft, normalOrbsCount);
        int extraCoins = Mathf.Max(0,movesLeft-orbsToChange);
        // Set as the path's bonus coins before any effect plays.
        m_loader.Match3Level.Path.BonusCoinsReward = extraCoins;

        yield return m_boardSfx.WinGameSfx();

        m_finalCrushCoroutine = StartCoroutine(FinalCrushDestroyOrbsCoroutine());

        // Passed to listeners of OnConvertMoveToSpecialOrb. It converts a random free orb and
        // returns its position, or positiveInfinity when none is left.
        System.Func<float, Vector2> createSpecialOrbFunc = (delay) =>
        {
            var orbRef = CreateRandomSpecialOrbOnBoard(delay);
            // Force special orb animation since we are processing coins in bulk
            if (M3_EventSystem.Initialized) { M3_EventSystem.Instance.InvokeOnCollectPowerGold(orbRef.Value, delay); }

            if (orbRef.Key == null) 
            {
                return Vector2.positiveInfinity;
            }
            return orbRef.Key.Position;
        };

        var wait = new WaitForSeconds(0.1f);

        // Apply extra coins as single tween so flying coins don't overlap
        m_extraCoinsTween = null;
        if (extraCoins>0)
        {
            float prevVal = 0f;
            // Runs over the same span as the conversion loop (orbsToChange * 0.1 s) and lowers
            // MovesLeft in whole steps. Example: a value of 2.7 with prevVal 0 gives a diff of
            // 2.7, so 2 moves are taken and prevVal becomes 2.
            m_extraCoinsTween = DOVirtual.Float(0, extraCoins, orbsToChange*0.1f, value =>
            {
                float diff = value-prevVal;
                if (diff>=1f)
                {
                    int diffFloor = Mathf.FloorToInt(diff);
                    prevVal += diffFloor;
                    m_loader.Match3Level.MovesLeft -= diffFloor;
                }
            });
        }

        // Post-decrement, so the loop runs exactly orbsToChange times.
        while (orbsToChange-->0)
        {
            yield return wait;
            M3_EventSystem.Instance.InvokeOnConvertMoveToSpecialOrb(createSpecialOrbFunc);
        }

        yield return m_finalCrushCoroutine;

        if (m_extraCoinsTween != null) yield return m_extraCoinsTween.WaitForCompletion();

        M3_EventSystem.Instance.InvokeOnFinalCrushEnd();
        m_input.SetInputActive(true);
        MetaEndGame(false);
    }

	/// <summary>
	/// Forces the chosen state and ends through the cheat path of MetaEndGame.
	/// </summary>
	private void CheatEndGame(bool win)
	{
        GameState = win ? GameStateType.Win : GameStateType.Lose; 
		MetaEndGame(true);
	}

	/// <summary>
	/// Marks the game as ended first, so HasGameEnded holds even without a level context. With a
	/// context, the state picks the outcome. A win records the win and opens the summary, and a
	/// normal loss goes to HandleLossWindows. A cheat loss opens the restart window and records the
	/// loss. No valid moves records the loss and opens its window, whose callback opens the restart
	/// window.
	/// </summary>
	private void MetaEndGame(bool cheat){
        m_metaGameEnd = true;
        if(m_metaM3LevelContext == null)
            return;
        else if(GameState == GameStateType.Win){
            m_metaM3LevelContext.metaLevel.Win(m_metaM3LevelContext);
			Debug.Log("M3_Board: Show MetaWindow_Match3Summary");
			WindowManager.Instance.OpenWindow<MetaWindow_Match3Summary>(m_metaM3LevelContext, showOver: true);
        }
        else if(GameState == GameStateType.Lose)
        {
            if (!cheat)
            {
                HandleLossWindows();
            }
            else
            {
                WindowManager.Instance.OpenWindow<MetaWindow_LevelRestart>(m_metaM3LevelContext, showOver: true);
                m_metaM3LevelContext.metaLevel.Lose(m_metaM3LevelContext);
            }
		}
        else if(GameState == GameStateType.NoValidMoves)
        {
            m_metaM3LevelContext.metaLevel.Lose(m_metaM3LevelContext);
            WindowManager.Instance.OpenWindow<MetaWindow_LevelNoValidMoves>(m_metaM3LevelContext, (w, o) => {WindowManager.Instance.OpenWindow<MetaWindow_LevelRestart>(m_metaM3LevelContext, showOver: true);}, showOver: true);
        }
    }

    /// <summary>
    /// Opens the out-of-moves window and decides in its callback what comes next.
    /// </summary>
    private void HandleLossWindows()
    {
        var showSuggestionWindow = true;
        WindowManager.Instance.OpenWindow<MetaWindow_LevelOutOfMoves>(m_metaM3LevelContext, (_, r) =>
        {
            // This result clears the ended flag so play can continue, and Update returns to Play
            // once moves are added.
            if (r != null && r.Equals(MetaWindow_LevelOutOfMoves.Result.GIVE_UP_MONEY))
            {
                m_metaGameEnd = false;
                return;
            }

            // No suggestion for a missing, locked or unavailable power-up, for a MetaTool, or on
            // challenge paths.
            if (Level.SuggestedPowerUp == null || Level.SuggestedPowerUp.Locked || !Level.SuggestedPowerUp.Available
				 || Level.SuggestedPowerUp as MetaModel.MetaTool != null || Level.Path.PathType == MetaLevelPathType.Challenge)
            {
                showSuggestionWindow = false;
            }

			if (showSuggestionWindow)
			{
                // A suggestion also needs enough consecutive losses or a lives count at or below
                // the configured limit.
                showSuggestionWindow = showSuggestionWindow && (m_metaM3LevelContext.metaLevel.Path.ConsecutiveLoses >= MetaPreferences.Instance.SuggestionLossCount || 
                                         (AM.Singleton<MetaControllers>.Instance.Lives.GetObject()?.Count <= MetaPreferences.Instance.SuggestionLivesCount));
            }

            // SuggestedBooster is set when a suggestion is shown and cleared, without showing one,
            // on the next qualifying loss, so suggestions alternate between qualifying losses.
            if (showSuggestionWindow && Level.Path.SuggestedBooster)
            {
                Level.Path.SuggestedBooster = false;
                showSuggestionWindow = false;
            }

            //go to Meta if player hasn't enough lives
            if (Level.Path.PathType == MetaLevelPathType.Challenge && AM.Singleton<MetaDailyChallengeManager>.Instance.Object.NoMoreLives)
            {
				// On this path no restart window is opened.
				AM.Singleton<SceneLoader>.Instance.SwitchToMeta(SceneLoader.Priority.Default, m_metaM3LevelContext);
                return;
            }

			if (!showSuggestionWindow)
			{
                WindowManager.Instance.OpenWindow<MetaWindow_LevelRestart>(m_metaM3LevelContext, showOver: true);
            }
			else
			{
                Level.Path.SuggestedBooster = true;
                WindowManager.Instance.OpenWindow<MetaWindow_SuggestBooster>(m_metaM3LevelContext, (_2, _3) => { WindowManager.Instance.OpenWindow<MetaWindow_LevelRestart>(m_metaM3LevelContext, showOver: true); }, showOver: true);
			}
        });
    }

    /// <summary>
    /// After 0.6 s, this repeatedly waits for the board to settle and hits up to two randomly
    /// ordered special orbs, then waits 1.5 s. Busy orbs count toward the two but are not hit. It
    /// ends when no special orb is left.
    /// </summary>
    private IEnumerator FinalCrushDestroyOrbsCoroutine(){
        yield return new WaitForSeconds(0.6f);

        while(true){
            if(m_busy)
                yield return new WaitForSeconds(0.1f);
            else{
                var specialOrbs = m_fields.Where(field => field.Orb != null && field.Orb is M3_SpecialOrb)
                                          .OrderBy(field => RandomController.rand.uniform)
                                          .Select(field => field.Orb);
                
                var i = 0;
                foreach(var o in specialOrbs){
                    if(!o.Busy)
                        o.FreezeAndHit(0.0f);
                    
                    if(++i == 2)
                        break;
                }

                if(i == 0)
                    break;
                    
                yield return new WaitForSeconds(1.5f);
            }
        }
    }

    /// <summary>
    /// Returns a default pair with both entries null when no free plain orb exists.
    /// </summary>
    private KeyValuePair<M3_Orb, M3_SpecialOrb> CreateRandomSpecialOrbOnBoard(float delay)
    {
        var orbs = FindFreeNormalOrbs();
        if(orbs.Any()){
            var orb = orbs.First();

            var special = m_specialMode.CreateRandomSpecialOrb(orb.Color);
            orb.FreezeAndConvertToOrb(delay, special);
            return new KeyValuePair<M3_Orb, M3_SpecialOrb>(orb, special);
        }
        return default(KeyValuePair<M3_Orb, M3_SpecialOrb>);
    }

    /// <summary>
    /// Converts a random free orb into the requested special orb after flyTime + spawnTime. After
    /// spawnTime, a view flies from spawnPosition to that field and is destroyed on arrival.
    /// Without a free orb it only waits one frame.
    /// </summary>
    public IEnumerator CreateSpecialOrbOnBoard(M3_SpecialOrbType specialOrbType,  Vector2 spawnPosition, float flyTime, float spawnTime){
        var orbs = FindFreeNormalOrbs();
        if(orbs.Any()){
            var orb = orbs.First();

            var special = m_specialMode.CreateOrb(orb.Color, specialOrbType);
            orb.FreezeAndConvertToOrb(flyTime + spawnTime, special);

            yield return new WaitForSeconds(spawnTime);

            var specialPrefab = M3_OrbPool.Instance.CreateOrbView(spawnPosition, special.Prefab);
            specialPrefab.FlyTo(orb.Field.WorldPosition, duration: flyTime, onEndAction: () => specialPrefab.DestroyView());

            if (M3_EventSystem.Initialized) { M3_EventSystem.Instance.InvokeOnCollectPowerGold(special, flyTime + spawnTime); }
        }
        else{
            yield return null;
        }
    }
    
    /// <summary>
    /// Lazy, with a random order from AM.Rand, so each enumeration reshuffles, including Any
    /// followed by First. Callers rely only on the filter.
    /// </summary>
    private IEnumerable<M3_Orb> FindFreeNormalOrbs(){
        return m_fields.Where(field => field.Orb != null && !field.Orb.Busy && field.Overlay == null && field.Orb.Overlay == null && field.Orb.OrdinaryOrb)
                .OrderBy(field => AM.Rand.uniform)
                .Select(field => field.Orb);
    }

    /// <summary>
    /// The tutorial pair: index 0 is the field at the given position and index 1 is its neighbour.
    /// </summary>
    private M3_Field[] m_tutorialFields = new M3_Field[2];
    /// <summary>
    /// Tutorial mode stays off unless both the field at pos and its neighbour in dir exist. On
    /// success, hints stop and only that pair may be swapped.
    /// </summary>
    public void SetTutorialMode(Vector2Int pos, M3_Utils.Direction dir){
        m_tutorialMode = false;
        m_tutorialFields[0] = GetField(pos);
        if(m_tutorialFields[0] == null){
            Debug.LogError($"Wrong tutorial field position {pos}");
            return;
        }

        m_tutorialFields[1] = m_tutorialFields[0].GetFieldInDir(dir);
        if(m_tutorialFields[1] == null){
            Debug.LogError($"Wrong tutorial direction {dir}");
            return;
        }

        M3_Hint.Instance.StopHint = true;
        m_tutorialMode = true;
    }

    /// <summary>
    /// After 2.5 s, a board that has already run its end-of-move check (timer at -1) is pushed back
    /// to 0.1. The win, loss and reshuffle checks then run again once the board settles.
    /// </summary>
    public void OnTaskFullfilled(MetaMatch3Task task)
    {
        Observable.Timer(System.TimeSpan.FromMilliseconds(2500), Scheduler.MainThread).Subscribe((_)=>
        {
            if (m_busyTimer < 0f)
            {
                m_busyTimer = 0.1f;
            }
        });
    }
}
