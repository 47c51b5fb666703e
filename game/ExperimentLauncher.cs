/*
 * Runs batches of automated level play experiments in a command-line player build and writes a
 * text log plus CSV result files. PlayerStart drives the flow in this order: SetupLogger routes
 * Unity's log stream into a file, ValidateParamsAndInput checks the launch flags and turns the
 * -experimentconfig file into one ExperimentConfig per seed, LimitExperiments applies -skip and
 * -max, and RunExperiments hands each config to the attached ExperimentRunner. Results are grouped
 * by consecutive level: at each level change the win ratio is written and the result file closed
 * before a new one opens. With auto tweaks enabled, a level whose win ratio falls outside the
 * tolerance gets its move count shifted and is queued for another pass. The move overrides in
 * m_autoTweakedMoves and the win flags in m_experimentResults are shared across all passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;


/// <summary>
/// Start also runs in the editor because of ExecuteInEditMode, so it branches on
/// Application.isPlaying and only the play-mode path runs experiments.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(ExperimentRunner))]
public class ExperimentLauncher : MonoBehaviour
{
    /// <summary>
    /// One level played `repeat` times with a single seed; ValidateInputData builds one of these
    /// per seed listed or generated for a config line.
    /// </summary>
    [Serializable]
    private struct ExperimentConfig : IComparable<ExperimentConfig>
    {
        public M3_LevelData level;
        public int          repeat;
        public int          seed;

        [PropertyRange(0, 100)]
        public int expectedWinRatio;

        /// <summary>
        /// Reports equality only: 0 when level and seed match and 1 otherwise, so it never yields a
        /// negative result and does not define an ordering.
        /// </summary>
        public int CompareTo(ExperimentConfig other)
        {
            if (level == other.level && seed == other.seed) return 0;
            return 1;
        }

        public override string ToString()
        {
            return $"[{level},{repeat},{seed}]";
        }

        /// <summary>
        /// Configs with a null level, a repeat of zero or less, or a seed of zero or less are
        /// dropped in ValidateInputData and skipped in RunExperiments.
        /// </summary>
        public bool IsValid => level != null && repeat > 0 && seed > 0;
    }

    /// <summary>
    /// Timestamp format prefixed to every line LogReceived writes to the log file.
    /// </summary>
    private const string                 DATE_TIME_FORMAT       = "dd/MM/yyyy HH:mm:ss.fffff";
    [SerializeField] private List<ExperimentConfig> m_experimentsToRun    = new List<ExperimentConfig>();
    /// <summary>
    /// The config file's first line must equal this after trimming, ignoring case, or
    /// ValidateInputData rejects the file.
    /// </summary>
    [Space(20)] [SerializeField] private string                  m_experimentConfigHeader   = "Level;Repeat;SeedCount;Seeds";
    /// <summary>
    /// Written at the top of each result file; ToResultString emits its columns in this same order.
    /// </summary>
    [SerializeField]        private string                  m_experimentResultHeader   = "Run;Level;Seed;Won;MovesLeft;Task1Left;Task2Left;Task3Left;Time";
    [SerializeField]        private int                     m_randomSeedsCount;
    [SerializeField]        private int                     m_repeatPerSeed;
    [SerializeField]        private bool                    m_openLogOnFinish = true;
    /// <summary>
    /// Pool of level assets that DecodeExperiment searches by name, ignoring case.
    /// </summary>
    [HideInInspector] [SerializeField]        private M3_LevelData[]          m_levels;

    /// <summary>
    /// Opened once by SetupLogger with AutoFlush off, flushed after every run and closed in
    /// OnApplicationQuit.
    /// </summary>
    private StreamWriter           logFileWriter;
    /// <summary>
    /// Holds one writer per level group: SetupResultLogs replaces it and TryTweakLevel closes it,
    /// so it is null between groups.
    /// </summary>
    private StreamWriter           resultFileWriter;
    private ExperimentRunner       m_experimentRunner;
    /// <summary>
    /// Win flags for the runs of the current level only; LogWinRatio reads and then clears them.
    /// </summary>
    private List<bool>             m_experimentResults = new List<bool>();
    /// <summary>
    /// Set by TryTweakLevel and reset by PlayerStart before each pass; the retry loop keeps going
    /// only while it is true.
    /// </summary>
    private bool                   m_isAutoTweakNeeded;
    /// <summary>
    /// A -max argument overrides this; a value that fails to parse resets it to Int32.MaxValue.
    /// </summary>
    [SerializeField] private int                     m_maxRuns          = Int32.MaxValue;
    /// <summary>
    /// Number of runs dropped from the front of the list; LowerLimit also adds it to the runner's
    /// RunId.
    /// </summary>
    [SerializeField] private int                     m_skipCount;
    [BoxGroup("Auto tweaks")] [SerializeField] private bool m_isAutoTweakEnable;
    [BoxGroup("Auto tweaks")] [ShowIf(nameof(m_isAutoTweakEnable), true)] [SerializeField] private bool m_randomizeSeeds     = true;
    /// <summary>
    /// Step added to or subtracted from a level's move count each time its win ratio misses the
    /// band.
    /// </summary>
    [BoxGroup("Auto tweaks")] [ShowIf(nameof(m_isAutoTweakEnable), true)] [SerializeField] private int m_changeMovesBy       = 2;
    /// <summary>
    /// Half-width of the accepted band in percentage points: expected 60 with tolerance 10 accepts
    /// ratios from 50 to 70.
    /// </summary>
    [BoxGroup("Auto tweaks")] [ShowIf(nameof(m_isAutoTweakEnable), true)] [PropertyRange(0, 100)] [SerializeField] private int m_winRatioTolerance = 10;
    /// <summary>
    /// Extra passes after the first, so a value of 3 allows at most four passes in total.
    /// </summary>
    [BoxGroup("Auto tweaks")] [ShowIf(nameof(m_isAutoTweakEnable), true)] [SerializeField] private int m_maxNumberOfTrials = 3;
    /// <summary>
    /// Level name to the move count used instead of the asset's m_movesCount; it persists across
    /// passes, so tweaks accumulate.
    /// </summary>
    private readonly Dictionary<string, int> m_autoTweakedMoves = new Dictionary<string, int>();

    // Use this for initialization
    private void Start()
    {
        // Fetched before either branch; RequireComponent makes sure the runner exists on this
        // object.
        m_experimentRunner = GetComponent<ExperimentRunner>();
        if (Application.isPlaying) PlayerStart();
        else EditorStart();
    }

    private void EditorStart()
    {
        EditorSetupLevels();
    }

    private void EditorSetupLevels()
    {
    }

    /// <summary>
    /// Batch run: logger, arguments and config file, skip/max limits, the experiments, then up to
    /// m_maxNumberOfTrials re-runs of the levels whose moves were auto-tweaked, and quit.
    /// </summary>
    private async void PlayerStart()
    {
        // The logger comes first so that validation errors below already reach the log file.
        await SetupLogger();
        if (!await ValidateParamsAndInput())
        {
            Quit();
            return;
        }

        LimitExperiments();
        // Cleared before the first pass so that only TryTweakLevel calls made during that pass can
        // request a retry.
        m_isAutoTweakNeeded = false;
        var tweakedExperimentsToRun = await RunExperiments(m_experimentsToRun);

        for (int trial = 0; m_isAutoTweakNeeded && tweakedExperimentsToRun != null && trial < m_maxNumberOfTrials; trial++)
        {
            // New seeds keep a retry from replaying the same games that produced the out-of-band
            // ratio.
            if (m_randomizeSeeds) RandomizeSeeds(ref tweakedExperimentsToRun);
            m_isAutoTweakNeeded = false;
            tweakedExperimentsToRun = await RunExperiments(tweakedExperimentsToRun);
        }

        DisplayResultsAndQuit();
    }

    private async UniTask<List<ExperimentConfig>> RunExperiments(List<ExperimentConfig> experimentsToRun)
    {
        // Example: repeats 3, 1 and 2 give expectedRunCount 6 and expectedRepeatCount 2 + 0 + 1 =
        // 3; run ids continue from the runner's current RunId.
        int expectedRunCount = experimentsToRun.Sum(e => e.repeat);
        int expectedRepeatCount = experimentsToRun.Where(e => e.repeat > 1).Sum(e => e.repeat - 1);
        int firstRunId = m_experimentRunner.RunId + 1;
        int lastRunId = firstRunId + expectedRunCount - 1;

        Log($"Starting {experimentsToRun.Count} experiments, with {expectedRunCount} runs, including {expectedRepeatCount} repeats.");
        Log($"Runs from {firstRunId} to {lastRunId}");
        Log($"Run args: {string.Join("  ", Environment.GetCommandLineArgs())}");
        Log($"Max runs: {m_maxRuns} Skip: {m_skipCount}");
        Log($"Generated seeds: {string.Join(", ", experimentsToRun.Select(e => e.seed).Distinct().ToArray())}");

        Log($"Experiments: ");
        foreach (var experimentConfig in experimentsToRun)
            Log(experimentConfig.ToString());

        if (expectedRunCount > m_maxRuns)
            Log($"Max run limit set to {m_maxRuns}, requested {expectedRunCount} runs. Will not complete all experiments.");

        // Config count plus extra repeats; for the example above this is 3 + 3 = 6, the same as
        // expectedRunCount when every repeat is at least 1.
        int totalExpectedRuns = experimentsToRun.Count + expectedRepeatCount;
        if (totalExpectedRuns > 100)
            Log($"Over 100 experiments {totalExpectedRuns} - this can take some time.", LogType.Warning);

        if (m_experimentRunner == null)
            throw new ArgumentNullException(nameof(m_experimentRunner));

        List<ExperimentConfig> tweakedExperimentsToRun = null;
        int runId = 0;
        Stopwatch runTime = new Stopwatch();
        // The first level's result file is opened before the loop, so the level-change check below
        // only handles later groups.
        M3_LevelData currentLevel = experimentsToRun.First().level;
        SetupResultLogs(currentLevel.name);

        foreach (var experiment in experimentsToRun)
        {
            // runId is local, so m_maxRuns caps each pass separately rather than all passes
            // together.
            if (runId >= m_maxRuns) break;

            int repeats = experiment.repeat;
            // Configs reduced to zero repeats by the limits are passed over without any log line.
            if (repeats == 0) continue;

            Log($"Starting experiment: {experiment}");
            // At a level boundary the previous group is summarised, possibly tweaked, and its file
            // closed; a level that reappears later in the list gets a new group and file.
            if (currentLevel != experiment.level)
            {
                double winRatio = LogWinRatio(currentLevel);
                // The expected ratio comes from the last config of that level anywhere in the
                // list.
                TryTweakLevel(experimentsToRun, currentLevel, experimentsToRun.Last(e => e.level == currentLevel), winRatio, ref tweakedExperimentsToRun);
                currentLevel = experiment.level;
                SetupResultLogs(currentLevel.name);
            }

            while (repeats-- > 0 && runId < m_maxRuns)
            {
                // An invalid config abandons all of its repeats without consuming a run id.
                if (!experiment.IsValid)
                {
                    Log($"Experiment {experiment} is not valid, skipping.", LogType.Warning);
                    break;
                }

                runId++;
                runTime.Restart();
                // Plays a copy, so overriding m_movesCount never changes the level asset; the copy
                // is destroyed once its result is logged.
                var level = Object.Instantiate(experiment.level);
                if (m_autoTweakedMoves.ContainsKey(experiment.level.name))
                    level.m_movesCount = m_autoTweakedMoves[experiment.level.name];

                await m_experimentRunner.RunExperiment(experiment.seed, level);
                var lastResults = m_experimentRunner.LastResults;

                TimeSpan elapsed = runTime.Elapsed;
                m_experimentResults.Add(lastResults.win);
                LogResults(ToResultString(lastResults, experiment.level, elapsed));
                Log($"Finished experiment {runId}, run time: {elapsed:g}");
                Object.Destroy(level);
                // The flushes finish before the next write (an unfinished FlushAsync makes it throw);
                // the next-frame wait below lets the runner start the next level cleanly.
                logFileWriter?.Flush();
                resultFileWriter?.Flush();

                // Waits one frame before starting the next run.
                await Observable.NextFrame();
            }
        }

        // Closes the final group after the loop ends; the list's last config supplies its expected
        // ratio.
        double lastWinRatio = LogWinRatio(currentLevel);
        TryTweakLevel(experimentsToRun, currentLevel, experimentsToRun.Last(), lastWinRatio, ref tweakedExperimentsToRun);

        Log($"Concluded running {runId} experiments.");
        // Null when no level needed tweaking, which ends PlayerStart's retry loop.
        return tweakedExperimentsToRun;
    }

    /// <summary>
    /// Example with expected 60 and tolerance 10: a ratio of 80 passes the lower check but fails
    /// the upper, so moves drop by m_changeMovesBy; a ratio of 40 fails the lower check, so moves
    /// rise. The first tweak seeds the dictionary with the asset's own move count.
    /// </summary>
    private void TryTweakLevel(List<ExperimentConfig> experimentsToRun, M3_LevelData currentLevel, ExperimentConfig experiment,
                               double            winRatio, ref List<ExperimentConfig> tweakedExperimentsToRun)
    {
        if (m_isAutoTweakEnable)
        {
            bool withinRatioMin = winRatio >= experiment.expectedWinRatio - m_winRatioTolerance;
            bool withinRatioMax = winRatio <= experiment.expectedWinRatio + m_winRatioTolerance;
            if (!withinRatioMin || !withinRatioMax)
            {
                if (!m_autoTweakedMoves.ContainsKey(currentLevel.name))
                    m_autoTweakedMoves.Add(currentLevel.name, currentLevel.m_movesCount);

                if (withinRatioMin)
                    m_autoTweakedMoves[currentLevel.name] -= m_changeMovesBy;
                else
                    m_autoTweakedMoves[currentLevel.name] += m_changeMovesBy;

                m_isAutoTweakNeeded = true;

                if (tweakedExperimentsToRun == null)
                    tweakedExperimentsToRun = new List<ExperimentConfig>();
                // Every config of the level is queued again with its current seed; RandomizeSeeds
                // may replace the seeds before the next pass.
                tweakedExperimentsToRun.AddRange(experimentsToRun.Where(e => e.level == currentLevel));
            }
        }

        // Runs whether or not tweaking is enabled, because every group ends here.
        DisposeResultFileWriter();
    }

    private void DisposeResultFileWriter()
    {
        if (resultFileWriter != null)
        {
            resultFileWriter.Flush();
            resultFileWriter.Close();
            resultFileWriter.Dispose();
            // Setting the field to null turns later result writes into no-ops until
            // SetupResultLogs opens a new writer.
            resultFileWriter = null;
        }
    }

    private void LimitExperiments()
    {
        int runsBeforeReduction = m_experimentsToRun.Sum(e => e.repeat);
        LowerLimit(ref m_experimentsToRun);
        UpperLimit(ref m_experimentsToRun);
        int runsAfterReduction = m_experimentsToRun.Sum(e => e.repeat);

        Log($"Runs before limits: {runsBeforeReduction}, after: {runsAfterReduction}", LogType.Log);
    }

    /// <summary>
    /// Example: repeats [3, 2, 4] with a skip of 4 use up the first config entirely (skip 1 left),
    /// cut the second to 1 and stop, leaving [1, 4] after zero-repeat configs are removed.
    /// </summary>
    private void LowerLimit(ref List<ExperimentConfig> experimentsToRun)
    {
        if (m_skipCount > 0)
        {
            int skipCount = m_skipCount;
            for (int i = 0; i < experimentsToRun.Count; i++)
            {
                var experiment  = experimentsToRun[i];
                if (skipCount >= experiment.repeat)
                {
                    skipCount     -= experiment.repeat;
                    experiment.repeat = 0;
                    experimentsToRun[i]      = experiment;
                }
                else
                {
                    experiment.repeat -= skipCount;
                    experimentsToRun[i]      = experiment;
                    break;
                }
            }

            experimentsToRun = experimentsToRun.Where(e => e.repeat > 0).ToList();
        }

        // Advances the runner's ids past the skipped runs so that the numbering matches an
        // unskipped run.
        m_experimentRunner.RunId += m_skipCount;
    }

    /// <summary>
    /// Example: repeats [3, 2, 4] with a max of 4 keep the first config (1 run left), cut the
    /// second to 1 and stop; Take(2) leaves [3, 1]. When everything fits, Take asks for one more
    /// than exists and keeps the whole list; when m_maxRuns is 0 or less, only the first config is
    /// kept.
    /// </summary>
    private void UpperLimit(ref List<ExperimentConfig> experimentsToRun)
    {
        int numberOfExperimentsToRun = 0;
        int experimentRepeats        = m_maxRuns;
        if (experimentRepeats > 0)
        {
            for (int i = 0; i < experimentsToRun.Count; i++)
            {
                var experiment  = experimentsToRun[i];

                if (experiment.repeat > experimentRepeats)
                {
                    experiment.repeat     = experimentRepeats;
                    experimentsToRun[i] = experiment;
                    break;
                }

                experimentRepeats -= experiment.repeat;
                numberOfExperimentsToRun++;
            }
        }

        experimentsToRun = experimentsToRun.Take(numberOfExperimentsToRun + 1).ToList();
    }

    private double LogWinRatio(M3_LevelData currentLevel)
    {
        resultFileWriter?.WriteLine();
        // Rounded to two decimals before scaling: 7 wins in 9 runs gives 0.78 and so about 78.
        double winRatio = Math.Round((double) m_experimentResults.Count(win => win) / m_experimentResults.Count, 2) * 100;
        var movesUsed = currentLevel.m_movesCount;
        if (m_autoTweakedMoves.ContainsKey(currentLevel.name))
            movesUsed = m_autoTweakedMoves[currentLevel.name];
        // The summary row follows a blank line and fills the Level, Won and MovesLeft-position
        // columns with the level name, ratio and the move count actually played.
        resultFileWriter?.WriteLine($";{currentLevel.name};;{winRatio}%;{movesUsed}");
        // Cleared so that the next group's ratio counts only its own runs.
        m_experimentResults.Clear();

        return winRatio;
    }

    /// <summary>
    /// The elapsed time uses the TimeSpan "g" format, matching the Time column of the header.
    /// </summary>
    private string ToResultString(AutoplayerExperimentData data, M3_LevelData level, TimeSpan runTime) 
        => string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8:g}", 
            data.runId, level.name, data.seed, data.win, data.movesLeft, data.task1Left, data.task2Left,  data.task3Left, runTime);

    private void LogResults(string resultLine) => resultFileWriter?.WriteLine(resultLine);

    private void DisplayResultsAndQuit()
    {
        Log("Experiments finished successfully");
        Quit();
    }

    private async UniTask<bool> ValidateParamsAndInput()
    {
        // The && chain stops at the first failure, so only one error is reported and the -skip and
        // -max parsing in ValidateInputData runs only when both flags are present.
        return ValidateBatchMode() && ValidateNoGraphics() && ValidateInputData();
    }

    private static bool ValidateBatchMode()
    {
        if (HasArg("-batchmode")) return true;
        LogError("This application can only be run in batchmode!");
        return false;
    }

    private static bool ValidateNoGraphics()
    {
        if (HasArg("-nographics")) return true;
        LogError("This application can only be run with argument -nographics!");
        return false;
    }

    private bool ValidateInputData()
    {
        var experimentParam = GetArg("-experimentconfig");
        if (string.IsNullOrEmpty(experimentParam))
        {
            LogError("Application ran without -experimentconfig parameter!");
            return false;
        }

        var skipParam = GetArg("-skip");
        if (!string.IsNullOrEmpty(skipParam))
            if (!int.TryParse(skipParam, out m_skipCount)) m_skipCount = 0;

        var maxParam = GetArg("-max");
        if (!string.IsNullOrEmpty(maxParam))
            if (!int.TryParse(maxParam, out m_maxRuns)) m_maxRuns = Int32.MaxValue;

        var randSeedArg = GetArg("-randSeed");
        if (!string.IsNullOrEmpty(randSeedArg))
        {
            // A -randSeed value that fails to parse is ignored without an error.
            if (int.TryParse(randSeedArg, out var randSeed))
            {
                // Assigned before any config lines are decoded, so every seed GenerateSeeds
                // produces afterwards follows this value.
                AM.Rand.seed = randSeed;
                Log($"RNG seed for game seed generation: {randSeed}");
            }
        }

        if (!File.Exists(experimentParam))
        {
            LogError($"Experiment config file {experimentParam} does not exist!");
            return false;
        }

        string[] experimentLines;
        try
        {
            experimentLines = File.ReadAllLines(experimentParam);
        }
        catch (Exception ex)
        {
            LogError($"Failed to read file content for file {experimentParam}. Exception: {ex.Message}");
            return false;
        }

        string header = experimentLines[0];
        // Both sides are trimmed and compared ignoring case, so spacing around the header or a
        // change of letter case still matches.
        header = header?.Trim();
        m_experimentConfigHeader = m_experimentConfigHeader?.Trim();
        if (!header.Equals(m_experimentConfigHeader, StringComparison.OrdinalIgnoreCase))
        {
            LogError($"Config file header does not match. {Environment.NewLine}Expected:\t{m_experimentConfigHeader}{Environment.NewLine}Found:\t{header}");
            return false;
        }

        ExperimentConfig exp;
        int[] seeds;
        var decodedExperiments = new List<ExperimentConfig>();
        for (int i = 1; i < experimentLines.Length; i++)
        {
            var line = experimentLines[i];
            // Blank lines anywhere after the header are ignored.
            if (string.IsNullOrEmpty(line)) continue;

            if (!DecodeExperiment(line, out exp, out seeds))
            {
                LogError($"Failed to load experiments from config file. Line: {line}");
                return false;
            }

            // Each seed becomes its own config sharing the line's level and repeat; a line with a
            // seed count of 0 and no seed list gives null seeds and adds nothing.
            if (seeds != null) decodedExperiments.AddRange(seeds.Select(seed => new ExperimentConfig {level = exp.level, repeat = exp.repeat, seed = seed}));
        }

        // Explicit seeds of zero or below are filtered out here; an empty result makes validation
        // fail.
        m_experimentsToRun = decodedExperiments.Where(e => e.IsValid).ToList();
        return m_experimentsToRun.Count != 0;
    }

    /// <summary>
    /// Line format is Level;Repeat;SeedCount with an optional fourth Seeds column; for example
    /// "Level5;2;0;\"11|42\"" yields repeat 2 and seeds 11 and 42.
    /// </summary>
    private bool DecodeExperiment(string line, out ExperimentConfig result, out int[] seeds)
    {
        var properties = line.Split(';');
        result = new ExperimentConfig();
        seeds  = null;

        // Only three or four fields are accepted; any other count fails the line.
        if (properties.Length < 3 || properties.Length > 4)
        {
            LogError($"Invalid experiment params. Line: {line}");
            return false;
        }

        var levelName = properties[0];
        levelName    = levelName?.Trim();
        result.level = m_levels.FirstOrDefault(l => l.name.Equals(levelName, StringComparison.OrdinalIgnoreCase));
        if (result.level == null)
        {
            LogError($"Failed to find level {levelName} out of {m_levels.Length} known levels. Line: {line}");
            return false;
        }

        try
        {
            // A repeat below 1, such as 0, is raised to 1, while text that fails to parse fails
            // the line.
            result.repeat = Mathf.Max(1, int.Parse(properties[1]));
        }
        catch (Exception)
        {
            LogError($"Failed to read number of experiment repeats. Line: {line}");
            return false;
        }

        try
        {
            var seedsStrings = properties.Length >= 4 ? properties[3].Trim().Replace("\"", "").Split('|') : null;
            // A missing or blank Seeds column falls back to generating SeedCount seeds.
            if (seedsStrings == null || seedsStrings.Length == 0 || (seedsStrings.Length == 1 && seedsStrings[0] == ""))
            {
                int seedCount = Mathf.Max(0, int.Parse(properties[2]));
                seeds         = GenerateSeeds(seedCount);
            }
            else
            {
                seeds = seedsStrings.Select(int.Parse).ToArray();
            }
        }
        catch (Exception)
        {
            LogError($"Failed to get seeds for experiment. Line: {line}");
            // A failure here is rethrown rather than returned as false, so it leaves
            // ValidateInputData as an exception.
            throw;
        }

        return true;
    }

    private static void RandomizeSeeds(ref List<ExperimentConfig> tweakedExperimentsToRun)
    {
        for (int i = 0; i < tweakedExperimentsToRun.Count; i++)
        {
            var exp   = tweakedExperimentsToRun[i];
            // Drawn from UnityEngine.Random; the int overload excludes Int32.MaxValue.
            exp.seed    = Random.Range(0, Int32.MaxValue);
            tweakedExperimentsToRun[i] = exp;
        }
    }

    private int[] GenerateSeeds(int seedCount)
    {
        // Null tells ValidateInputData that the line produced no configs.
        if (seedCount <= 0) return null;
        Log($"Generating seeds, current seed: {AM.Rand.seed}");
        var seeds = new int[seedCount];
        for (int i = 0; i < seedCount; i++)
        {
            // Seeds are requested with a lower bound of 1, keeping them above the IsValid
            // threshold of 0.
            seeds[i] = AM.Rand.UniformRangeInt(1, Int32.MaxValue);
        }

        Log($"Generated seeds: {string.Join(", ", seeds)}");
        return seeds;
    }

    private async UniTask<bool> SetupLogger()
    {
        // Removing the handler before adding it keeps repeated calls from registering it twice.
        Application.logMessageReceived -= LogReceived;
        Application.logMessageReceived += LogReceived;

        var logFilePath = GetArg("-logFile");

        if (!string.IsNullOrEmpty(logFilePath))
        {
            // A -logFile path is taken relative to the folder above Application.dataPath.
            LogFilePath = Application.dataPath + "/../" + logFilePath;
            Log("Custom log file path: " + LogFilePath);

            var logFileDir = Path.GetDirectoryName(LogFilePath);
            if (!Directory.Exists(logFileDir)) Directory.CreateDirectory(logFileDir);
        }
        else
        {
            var logDirectory = Application.dataPath + "/../Experiments/";
            if (!Directory.Exists(logDirectory)) Directory.CreateDirectory(logDirectory);
            LogFilePath = $"{logDirectory}/Experiments_{DateTime.Now.TotalSeconds()}.txt";
        }

        // Waits one frame before opening the file; messages logged before the writer exists reach
        // Unity and the console but not this file, because LogReceived skips a null writer.
        await Observable.NextFrame();
        if (logFileWriter == null)
        {
            // Append mode makes a rerun with the same -logFile add to the end of the existing
            // file.
            var fileStream = File.Open(LogFilePath, FileMode.Append, FileAccess.Write);
            logFileWriter = new StreamWriter(fileStream) {AutoFlush = false};
        }

        return true;
    }

    /// <summary>
    /// With -resultFile every level group appends to the same file, each group under its own header
    /// row; without it each group gets a new file named after the level. Callers close the previous
    /// writer first, because this method replaces the field without closing it.
    /// </summary>
    private void SetupResultLogs(string fileSuffix)
    {
        var resultFilePath = GetArg("-resultFile");

        if (!string.IsNullOrEmpty(resultFilePath))
        {
            ResultFilePath = Application.dataPath + "/../" + resultFilePath;
            Log("Custom result file path: " + ResultFilePath);

            var resultFileDir = Path.GetDirectoryName(ResultFilePath);
            if (!Directory.Exists(resultFileDir)) Directory.CreateDirectory(resultFileDir);
        }
        else
        {
            var resultDir = Application.dataPath + "/../Experiments/";
            if (!Directory.Exists(resultDir)) Directory.CreateDirectory(resultDir);
            ResultFilePath = $"{resultDir}/Experiments_{fileSuffix}_{DateTime.Now.TotalSeconds()}.csv";
        }

        var fileStream = File.Open(ResultFilePath, FileMode.Append, FileAccess.Write);
        resultFileWriter = new StreamWriter(fileStream) {AutoFlush = false};
        resultFileWriter.WriteLine(m_experimentResultHeader);
    }

    private static string GetArg(string name)
    {
        var args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            // The value is the argument after the flag, matched ignoring case; a flag given as the
            // last argument yields null, and only the first occurrence counts.
            if (args[i].Equals(name, StringComparison.OrdinalIgnoreCase) && args.Length > (i + 1))
                return args[i + 1];
        }

        return null;
    }

    private static bool HasArg(string name)
    {
        var args = Environment.GetCommandLineArgs();
        // Matches whole arguments only, ignoring case.
        return args.Any(a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    private string LogFilePath { get; set; }
    private string ResultFilePath { get; set; }

    /// <summary>
    /// Receives every Unity log message, including those from other components, and writes it with
    /// a timestamp and type; the stack trace is dropped.
    /// </summary>
    private void LogReceived(string condition, string stacktrace, LogType type)
    {
        logFileWriter?.WriteLine($"[{DateTime.Now.ToString(DATE_TIME_FORMAT)}]\t[{type}]\t{condition}");
    }

    /// <summary>
    /// Prefixes the message and mirrors it to the Unity log and to standard output; Assert messages
    /// go only to standard output, and empty messages are dropped.
    /// </summary>
    private static void Log(string message, LogType type = LogType.Log)
    {
        if (string.IsNullOrEmpty(message)) return;

        message = "[ExperimentLauncher] " + message;
        switch (type)
        {
            case LogType.Error:
                Debug.LogError(message);
                Console.WriteLine("[ERROR]\t" + message);
                break;
            case LogType.Assert:
                Console.WriteLine("[ERROR]\t" + message);
                break;
            case LogType.Warning:
                Debug.LogWarning(message);
                Console.WriteLine("[WARNING]\t" + message);
                break;
            case LogType.Log:
                Debug.Log(message);
                Console.WriteLine("[LOG]\t" + message);
                break;
            case LogType.Exception:
                Debug.LogError(message);
                Console.WriteLine("[ERROR]\t" + message);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    private static void LogError(string message)
    {
        Log(message, LogType.Error);
    }

    private void OnApplicationQuit()
    {
        // The handler is removed before the writer is closed, so no later log message is written
        // into a closed writer.
        Application.logMessageReceived -= LogReceived;
        if (logFileWriter != null)
        {
            logFileWriter.Flush();
            logFileWriter.Close();
            logFileWriter.Dispose();
            logFileWriter = null;
        }
    }

    private static void Quit()
    {
        Application.Quit();
    }
}
