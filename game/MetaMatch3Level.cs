/*
 * Holds one match-3 level's configuration and saved progress, and runs its play cycle. Most
 * read-only properties pass straight through to the M3_LevelData asset, while Tries and Finished
 * are saved meta data set through PropertySetter. Explore charges the entry cost, counts a try,
 * resets moves and task counts, records itself as CurrentLevel and switches to gameplay, where a
 * sceneLoaded hook attaches the tutorial prefab. Win or Lose ends the run, updates the path's loss
 * streak, deselects power-ups and raises the matching static event. The type-keyed task methods
 * update tasks during play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.AudioSystem;
using AM.LazySystem;
using AM.MetaSystem;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MetaMatch3Level : MetaObject, ILazyListener
{
    /// <summary>
    /// Explore sets this to the level being played; Win and Lose do not clear it.
    /// </summary>
    public static MetaMatch3Level CurrentLevel;
    
    /// <summary>
    /// These events are static, so listeners hear every level instance. LevelBegin fires in Explore
    /// right after the try count rises; LevelWon and LevelLost fire at the end of Win and Lose.
    /// </summary>
    public static event Action<MetaMatch3Level> LevelWon;
    public static event Action<MetaMatch3Level> LevelLost;
    public static event Action<MetaMatch3Level> LevelBegin;
    

    public LazyPrefab Background => m_background;
    public MetaLevelPath Path => m_path;
    /// <summary>
    /// Challenge paths use the path type name as the skin; every other path uses the difficulty
    /// name.
    /// </summary>
    public string UiSkinName => m_path.PathType == MetaLevelPathType.Challenge ?
        MetaLevelPathType.Challenge.ToString() : Difficulty.ToString();
    public MetaPowerUp SuggestedPowerUp
    {
        get
        {
            // The data asset's bool test gives no suggestion when no level data is assigned.
            MetaPowerUp suggested = m_levelData? m_levelData.m_suggestedPowerUp : null;

            // A suggestion the player cannot use is replaced from the matching controller: tools
            // for a MetaTool, boosters otherwise.
            if (suggested != null && !suggested.Available)
            {
                if (suggested is MetaTool)
                {
                    suggested = ToolsController.GetSuggestedTool();
                }
                else
                {
                    suggested = BoostersController.GetSuggestedBooster();
                }
            }

            return suggested;
        }
    }
    public int Number => m_number;
    public M3_BalanceWeights ColorBalance => m_levelData.m_colorBalance;
    public M3_BalanceWeights MajorityBalance => m_levelData.m_majorityBalance;
    public M3_BalanceWeights GoalsBalance => m_levelData.m_goalsBalance;
    public List<M3_FieldDescriptor> FieldsDefinition => m_levelData.m_fieldsDefinition;
    public MetaMatch3LevelDifficulty Difficulty => m_levelData.m_difficulty;
    public Vector2Int BoardSize => m_levelData.m_boardSize;
    public int GameBackgroundIndex => m_levelData.m_gameBackgroundIndex;
    public bool ShowFinalCascade => m_levelData.m_showFinalCascade;
    public bool ShowGravityVisualisation => m_levelData.m_showGravityVisualisation;
    public bool IsBoosterTutorialLevel => m_levelData.m_isBoosterTutorialLevel;
    public bool AllowDragonSpecialOrbs => m_levelData.m_allowDragonSpecialOrbCreation;
    public int BirdsMaxCount => m_levelData.m_birdsMaxCount;
    public List<int> BirdsColumns => m_levelData.m_birdsColumns;
    public int MaxDescendingOrbs => m_levelData.m_maxDescendingOrbs;
    public List<int> SpecialSpotsTopLine => m_levelData.m_specialSpotsTopLine;
    public List<int> SpecialSpotsBottomLine => m_levelData.m_specialSpotsBottomLine;
    public List<Vector2Int> Melons => m_levelData.m_melons;
    public List<bool> AllowRotate => m_levelData.m_allowRotate;
    public int LicoriceMaxCount => m_levelData.m_licoriceMaxCount;
    public List<int> LicoriceColumns => m_levelData.m_licoriceColumns;
    public float LicoriceFallProbability => m_levelData.m_licoriceFallProbability;
    public int LicoriceStartStage => m_levelData.m_licoriceStartStage;
    public int CloudsDefaultStage => m_levelData.m_cloudsDefaultStage;
    public int FeathersMaxCount => m_levelData.m_feathersMaxCount;
    public List<int> FeathersColumns => m_levelData.m_feathersColumns;
    public int SpawnerSpawnCount => m_levelData.m_spawnerSpawnCount;
    public float TargetWinRatio => m_levelData.m_targetWinRatio;
    
    
    
    public List<MetaLink> Tasks
    {
        get
        {
            // Built anew on each read, with one link per filled task slot in slot order, each
            // carrying that slot's target as Count. For example, task1 and task3 set gives two
            // links.
            List<MetaLink> tasks = new List<MetaLink>();
            if (m_levelData.m_task1 != null)
            {
                tasks.Add(MetaLinkHelpers.CreateSingleMetaLink(m_levelData.m_task1, MetaProperties.Count, m_levelData.m_task1Count));
            }
            if (m_levelData.m_task2 != null)
            {
                tasks.Add(MetaLinkHelpers.CreateSingleMetaLink(m_levelData.m_task2, MetaProperties.Count, m_levelData.m_task2Count));
            }
            if (m_levelData.m_task3 != null)
            {
                tasks.Add(MetaLinkHelpers.CreateSingleMetaLink(m_levelData.m_task3, MetaProperties.Count, m_levelData.m_task3Count));
            }
            return tasks;
        }
    }

    public int Tries
    {
        get => m_tries;
        set => PropertySetter(ref m_tries, value, MetaProperties.LevelTries);
    }

    public bool Finished
    {
        get => m_finished;
        private set => PropertySetter(ref m_finished, value, MetaProperties.Finished);
    }
        
    public int MovesCount => m_levelData.m_movesCount;
    public bool IsEndlessLevel => m_levelData.m_isEndlessLevel;
    
    /// <summary>
    /// Set directly rather than through PropertySetter and not marked MetaData like Tries and
    /// Finished; PrepareRuntimeState resets it on each Explore.
    /// </summary>
    public int MovesLeft
    {
        get => m_movesLeft;
        set => m_movesLeft = value;
    }

    public bool AllTasksFulfilled
    {
        get
        {
            // Empty slots count as fulfilled, so a level with no tasks reports true.
            if(m_levelData.m_task1 != null && !m_levelData.m_task1.Fulfilled)
            {
                return false;
            }
            if(m_levelData.m_task2 != null && !m_levelData.m_task2.Fulfilled)
            {
                return false;
            }
            if(m_levelData.m_task3 != null && !m_levelData.m_task3.Fulfilled)
            {
                return false;
            }
            return true;
        }
    }

    [Required]
    public MetaLevelPath m_path;
    [ValidateCount(0, Operators.Greater, null, InfoMessageType.Error)]
    public int m_number;
    public LazyPrefab m_background;
    [Required]
    [InlineEditor(InlineEditorObjectFieldModes.Foldout)]
    public M3_LevelData m_levelData;
    
    /// <summary>
    /// Replaced with a new Guid on every Explore that gets past the cost check.
    /// </summary>
    private Guid m_levelGuid;
    [MetaData(null)]private int m_tries;
    [MetaData(null)]private bool m_finished;
    
    private int m_movesLeft;
    
    /// <summary>
    /// True from a successful Explore until the next Win or Lose; it is used only to log calls that
    /// arrive out of order.
    /// </summary>
    private bool m_exploring;

    /// <summary>
    /// Tutorial prefab handles: each is acquired on first need and released right after its prefab
    /// is instantiated.
    /// </summary>
    private LazyAsset<GameObject>.Handle m_TutorialHandle;
    private Transform m_TutorialParent;
    private LazyAsset<GameObject>.Handle m_LevelExploreTutorialHandle;
    private Transform m_LevelExploreTutorialParent;
    
    public MetaMatch3Level(M3_LevelData data)
    {
        m_levelData = data;
        // A level built this way takes the largest int as its number and sits on the main path.
        m_number = int.MaxValue;
        m_path = MetaLevelPath.MainPath;
    }

    protected void MetaAwake()
    {
        m_exploring = false;
    }

    public bool Explore(MetaProduct cost = null, bool free = false, bool initialFlow = false)
    {
        MetaResource exploreCostResource = null;
        ResourceController exploreCostResourceController = null;
        // Unity's bool test on CostResource means a cost with no resource charges nothing.
        if (cost != null && cost.CostResource)
        {
            exploreCostResource = cost.CostResource;
            exploreCostResourceController = exploreCostResource.GetController();
        }

        if (!free)
        {
            if (cost != null && exploreCostResourceController != null)
            {
                // If Take reports failure, Explore returns false before counting a try or touching
                // any other state.
                if (!exploreCostResourceController.Take(cost.ClaimCost))
                {
                    return false;
                }
            }
        }

        // A second Explore while already exploring is only logged; the run still goes ahead.
        if (m_exploring)
        {
            Debug.LogError("Try to explore level which player is already exploring");
        }
        m_exploring = true;

        // The new try count is saved straight away through RequestSave, before the scene switch.
        Tries += 1;
        LevelBegin?.Invoke(this);
        
        Singleton<MetaManager>.Instance.RequestSave();

        // Restores moves and task counters from the data, so a replay starts from the original
        // targets.
        PrepareRuntimeState();

        // The selected boosters are taken from the controller for this run, each recorded once
        // under its name.
        List<MetaBooster> selectedBoostersSnapshot = BoostersController.TakeSelectedBoosters();
        Dictionary<string, int> selectedBoosters = new Dictionary<string, int>();
        foreach (MetaBooster booster in selectedBoostersSnapshot)
        {
            selectedBoosters.Add(booster.name, 1);
        }

        string pathString = m_path.PathType.ToString();
        if (m_path.PredefinedDragon != null)
        {
            pathString += " " + m_path.PredefinedDragon.name;
        }

        Match3LevelContext context = new Match3LevelContext()
        {
            metaLevel = this,
            enteredFree = free,
            initialFlow = initialFlow,
            seed = SeedController.GetSeed(this)
        };

        // Set before the scene switch, so gameplay code loading next can already read the current
        // level.
        CurrentLevel = this;

        MetaRenewableResource livesResource = exploreCostResource as MetaRenewableResource;
        
        bool overLimitLives = (exploreCostResource != null &&
                               exploreCostResource.Type == MetaResourceType.Lives &&
                               livesResource && livesResource.UnlimitedEnergy);
        
        // A fresh Guid is made for each run.
        m_levelGuid = Guid.NewGuid();

        // Subscribed before the switch so the load cannot be missed; ConnectTutorial unsubscribes,
        // so the handler fires only for the first scene loaded afterwards.
        SceneManager.sceneLoaded += OnSceneLoaded;

        Singleton<SceneLoader>.Instance.SwitchToGameplay(SceneLoader.Priority.Default, context);

        // The bonus is cleared when a run starts, and Win pays CoinsReward plus BonusCoinsReward,
        // so any bonus comes from this run.
        m_path.BonusCoinsReward = 0;

        return true;
    }

    public void ConnectExploreWindowTutorial()
    {
        if (m_levelData.m_LevelExploreTutorialPrefab == null)
        {
            return;
        }
        
        // Acquire registers this object as listener, so if the asset is not Done yet, OnLazyLoaded
        // re-enters this method when it arrives.
        if (m_LevelExploreTutorialHandle == null)
        {
            m_levelData.m_LevelExploreTutorialPrefab.Acquire(ref m_LevelExploreTutorialHandle, this);
        }

        // One copy is instantiated, then the handle is released at once.
        if (m_LevelExploreTutorialHandle.Done)
        {
            GameObject.Instantiate(m_LevelExploreTutorialHandle.Asset, m_LevelExploreTutorialParent);
            m_LevelExploreTutorialHandle.Lazy.Release(ref m_LevelExploreTutorialHandle, this);
        }
    }
    
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ConnectTutorial();
    }

    private void ConnectTutorial()
    {
        // Unhooked first so the scene handler runs only once, even when the asset is still loading
        // and this method is later re-entered from OnLazyLoaded.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        
        if (m_levelData.m_TutorialPrefab == null)
        {
            return;
        }

        if (m_TutorialHandle == null)
        {
            m_levelData.m_TutorialPrefab.Acquire(ref m_TutorialHandle, this);
        }

        if (m_TutorialHandle.Done)
        {
            GameObject.Instantiate(m_TutorialHandle.Asset, m_TutorialParent);
            m_TutorialHandle.Lazy.Release(ref m_TutorialHandle, this);
        }
    }

    public void OnLazyLoaded(LazyObject.Handle handle)
    {
        // The handles are compared to tell which tutorial finished loading; a handle matching
        // neither is ignored.
        if (handle == m_TutorialHandle)
        {
            ConnectTutorial();
        }
        
        else if (handle == m_LevelExploreTutorialHandle)
        {
            ConnectExploreWindowTutorial();
        }
    }

    public void PrepareRuntimeState()
    {
        // MovesLeft restarts at the data's move count and UseMove counts it down, e.g. 20 becomes
        // 19 after the first move.
        m_movesLeft = MovesCount;

        PrepareRuntimeTask(m_levelData.m_task1, m_levelData.m_task1Count);
        PrepareRuntimeTask(m_levelData.m_task2, m_levelData.m_task2Count);
        PrepareRuntimeTask(m_levelData.m_task3, m_levelData.m_task3Count);
    }
        
    private void PrepareRuntimeTask(MetaMatch3Task task, int taskCount)
    {
        if(task == null)
        {
            return;
        }
        // Undoes any target raised by IncTaskRepetitionCount in an earlier run and sets progress
        // back to zero.
        task.AssignedCount = taskCount;
        task.FulfilledCount = 0;
    }

    public void Win(Match3LevelContext context, bool ignoreExploring = false)
    {
        //Temporary fix: At the end of application, lots of these are null
        if (!Singleton<MetaControllers>.Initialized)
        {
            return;
        }
        MetaControllers metaControllers = Singleton<MetaControllers>.Instance;
        
        // ignoreExploring lets callers finish a level without the warning when it was not entered
        // through Explore.
        if (!m_exploring && !ignoreExploring)
        {
            Debug.LogWarning("Try to win level which is already finished");
        }
        m_exploring = false;

        // award the player
        if (Path != null)
        {
            // A win ends the path's loss streak and clears its booster-suggestion flag.
            Path.ConsecutiveLoses = 0;
            Path.SuggestedBooster = false;
        }
            
        MetaProduct exploreProduct = context.metaLevel.Path.ExploreCost;
        // A paid entry is refunded on a win unless it was paid in tickets, e.g. a level entered
        // for one life gives the life back. The cost is read from the context's level path.
        if (!context.enteredFree && exploreProduct != null && exploreProduct.CostResource != null &&
            exploreProduct.CostResource.Type != MetaResourceType.Tickets)
        {
            exploreProduct.CostResource.GetController().Add(exploreProduct.ClaimCost);
        }

        // Finished only ever becomes true, and only here, since its setter is private.
        Finished = true;
        Singleton<MetaManager>.Instance.RequestSave();
            
        foreach (PowerUpsController powerUpsController in metaControllers.Get<PowerUpsController>())
        {
            powerUpsController.Deselect();
        }
        
        metaControllers.Flames.Add(Path.m_flamesReward);
        // Coins paid are the path reward plus this run's bonus, e.g. 50 + 10 gives 60.
        metaControllers.Coins.Add(Path.CoinsReward +Path.BonusCoinsReward);

        this.SendAnalyticsEventLevelFinished(true, context.movesUsed, context.seed);

        Meta.Instance.RequestSave();

        LevelWon?.Invoke(this);
            
    }

    public void Lose(Match3LevelContext context)
    {
        if (!m_exploring)
        {
            Debug.LogError("Try to lose level which is already finished");
        }
        // Unlike in Win, the exploring flag and loss streak change before the MetaControllers
        // check, so they update even when that check returns early.
        m_exploring = false;
        
        if (Path != null)
        {
            Path.ConsecutiveLoses++;
        }

        //Temporary fix: At the end of application, lots of these are null
        if (!Singleton<MetaControllers>.Initialized)
        {
            return;
        }
        MetaControllers metaControllers = Singleton<MetaControllers>.Instance;
        
        foreach (PowerUpsController powerUpsController in metaControllers.Get<PowerUpsController>())
        {
            powerUpsController.Deselect();
        }
        
        // A loss refunds nothing: the cost taken in Explore stays spent.
        this.SendAnalyticsEventLevelFinished(false, context.movesUsed, context.seed);

        LevelLost?.Invoke(this);
    }

    private void SendAnalyticsEventLevelFinished(bool won, int movesUsed, int seed) 
    {
        string pathString = m_path.PathType.ToString();
        if (m_path.PredefinedDragon != null)
        {
            pathString += " " + m_path.PredefinedDragon.name;
        }
    }

    /// <summary>
    /// Averages FulfilledPercentage separately over color tasks and the other tasks. A group with
    /// no tasks reports 1.0; color tasks at 0.5 and 1.0 give 0.75.
    /// </summary>
    float TaskFinishedPercentage(bool color)
    {
        List<float> rateColor = new List<float>();
        List<float> rateSpecial = new List<float>();
            
        List<MetaMatch3Task> tasks = new List<MetaMatch3Task>();
        tasks.Add(m_levelData.m_task1);
        tasks.Add(m_levelData.m_task2);
        tasks.Add(m_levelData.m_task3);

        foreach (MetaMatch3Task task in tasks)
        {
            if (task != null)
            {
                if ((int) task.TaskType <= 6) //color tasks
                {
                    rateColor.Add(task.FulfilledPercentage);    
                }
                else
                {
                    rateSpecial.Add(task.FulfilledPercentage); 
                }
            }
        }

        if (color)
        {
            return rateColor.Count > 0 ? (rateColor.Sum() / rateColor.Count) : 1.0f;    
        }
        return rateSpecial.Count > 0 ? (rateSpecial.Sum() / rateSpecial.Count) : 1.0f; 
    }
    
    /// <summary>
    /// Special stuff connected with level tasks 
    /// </summary>
    private MetaMatch3Task GetTaskByType(MetaMatch3TaskType taskType)
    {
        // Takes the first slot whose type matches, so a later slot with the same type is never
        // reached.
        MetaMatch3Task task = new MetaMatch3Task[]
        {
            m_levelData.m_task1,
            m_levelData.m_task2,
            m_levelData.m_task3
        }
        .Where(t => t != null && t.m_taskType == taskType)
        .FirstOrDefault();
        return task;
    }

    public bool PerformTask(MetaMatch3TaskType taskType)
    {
        MetaMatch3Task task = GetTaskByType(taskType);
        if (task == null)
        {
            return false;
        }

        // M3_Board is told only when the increment succeeds and the task is then fulfilled, and
        // only while a board instance exists.
        bool result = task.IncFulfilledCount();
        if (result && task.Fulfilled && M3_Board.Instance != null)
        {
            M3_Board.Instance.OnTaskFullfilled(task);
        }

        return result;
    }

    public bool IncTaskRepetitionCount(MetaMatch3TaskType taskType)
    {
        MetaMatch3Task task = GetTaskByType(taskType);
        if (task == null)
        {
            return false;
        }

        // Raises the task's target by one; unknown types return false and change nothing.
        task.IncAssignedCount();

        return true;
    }

    public int GetTaskRepetitionCount(MetaMatch3TaskType taskType)
    {
        MetaMatch3Task task = GetTaskByType(taskType);
        if (task)
        {
            // Remaining equals assigned minus fulfilled, e.g. 10 assigned and 4 done gives 6; with
            // no matching task the method returns 0.
            return task.AssignedCount-task.FulfilledCount;
        }
        
        return 0;
    }
    
    public void SetTaskRepetitionCount(MetaMatch3TaskType taskType, int value)
    {
        MetaMatch3Task task = GetTaskByType(taskType);
        if (task != null)
        {
            // Replaces the target outright and leaves FulfilledCount as it is.
            task.AssignedCount = value;
        }
    }
    
    public int GetTaskInitialCount(MetaMatch3TaskType taskType)
    {
        MetaMatch3Task task = GetTaskByType(taskType);
        if (task)
        {
            return task.AssignedCount;
        }
        
        return 0;
    }

    public int GetAllTasksRepetitionCount()
    {
        // Remaining work summed over all slots, with empty slots adding 0; e.g. 6 and 2 remaining
        // gives 8.
        return new MetaMatch3Task[]
        {
            m_levelData.m_task1,
            m_levelData.m_task2,
            m_levelData.m_task3
        }
        .Select(t => t != null ? t.AssignedCount- t.FulfilledCount : 0).Sum();
    }

    public void UseMove()
    {
        // No lower bound is applied, so repeated calls can take MovesLeft below zero.
        MovesLeft -= 1;
    }
}
