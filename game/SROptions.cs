/*
 * Supplies the option set for the SRDebugger in-game debug panel, whose public methods show as
 * actions and whose properties show as values, grouped by Category and shaped by the nested Sort,
 * DisplayName, NumberRange and Increment attributes. One shared instance is reached through
 * Current, and the time and locale actions raise PropertyChanged so the panel re-reads the values
 * it shows. Most actions reach into game singletons such as Backend, LocaleSystem, MetaManager,
 * MetaControllers, MetaTimeManager, BundleManager and WindowManager. Many first check an
 * Initialized flag, then either change game state or write a report to the Unity log and open the
 * console tab. A few actions keep state between presses: the Facebook task slots, the disk-fill
 * cancellation source, the Paths cache, and the rotating indices for offers, notification
 * checkpoints and power-ups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using AM;
using AM.Android;
using AM.BuildSystem;
using AM.BundleSystem;
using AM.Extensions;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.SceneSystem;
using AM.WindowSystem;
using DigitalRubyShared;
using UniRx;
using UniRx.Async;
using Unity.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class SROptions
{
    /// <summary>
    /// Created eagerly and never replaced, so every read of Current and every panel binding share
    /// the same instance fields, such as offerIndex, m_paths and the disk-fill cancellation source.
    /// </summary>
    private static readonly SROptions _current = new SROptions();

    public static SROptions Current
    {
        get { return _current; }
    }

    /// <summary>
    /// Subscribers receive this instance and the name of the changed property. It is raised through
    /// OnPropertyChanged and also directly from the Locale setter.
    /// </summary>
    public event SROptionsPropertyChanged PropertyChanged;

    /// <summary>
    /// Does nothing when no handler is attached, so actions may call it before the panel has
    /// subscribed.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, propertyName);
    }

    /// <summary>
    /// Holds a value only while an initialisation run is in flight. Both public Facebook
    /// initialisers test HasValue to refuse a second start, and the async method clears the field
    /// in its finally block so the action works again after success, timeout or error. It is static
    /// and shared by the Development and Release variants.
    /// </summary>
    private static UniTask? s_initFacebookTask;

    /// <summary>
    /// Works like s_initFacebookTask for the login run. It is set by LoginWithFacebook and cleared
    /// in the finally block of LoginWithFacebookAsync.
    /// </summary>
    private static UniTask? s_loginWithFacebookTask;

    #region Backend
    
    [Category("Backend")]
    public void PrintDebugInfo()
    {
        // Every Backend action returns silently when Backend is not yet initialised, because it
        // goes through Backend.Instance.
        if (!Backend.Initialized)
            return;

        Backend.Instance.PrintDebugInfo();
        // Opens the console tab with focus so the lines just printed by PrintDebugInfo are visible
        // at once.
        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }

    [Category("Backend")]
    public void RequestSync()
    {
        if (!Backend.Initialized)
            return;

        // CloudSave may be null, and the null-conditional then skips the sync. "Cheat" is passed
        // as the string that identifies who asked for the sync.
        Backend.Instance.CloudSave?.TryToSync("Cheat");
    }

    [Category("Backend")]
    public void ClearSave()
    {
        if (!Backend.Initialized)
            return;

        Backend.Instance.RequestOnlineSaveClear();
    }

    [Category("Backend")]
    public void InitializeFacebookDevelopment()
    {
        // A press while a run is still pending is ignored. Because the Release variant checks the
        // same field, the two cannot run at the same time.
        if (s_initFacebookTask.HasValue)
            return;

        s_initFacebookTask = InitializeFacebookAsync("YOUR_FACEBOOK_DEVELOPMENT_APP_ID");
    }

    [Category("Backend")]
    public void InitializeFacebookRelease()
    {
        if (s_initFacebookTask.HasValue)
            return;

        s_initFacebookTask = InitializeFacebookAsync("YOUR_FACEBOOK_RELEASE_APP_ID");
    }

    /// <summary>
    /// Opens the console, logs the app id and waits 3 seconds on a UniRx timer. It then sets wait,
    /// yields one Update and waits up to 5 seconds for an update frame where wait is false. A
    /// TimeoutException is logged as an error, any other exception is logged in full, and the task
    /// slot is always cleared at the end.
    /// </summary>
    private async UniTask InitializeFacebookAsync(string appId)
    {
        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);

        bool wait = false;

        Debug.Log("Will attempt to initialize Facebook in 3 seconds with app id: " + appId);

        try
        {
            // The 3-second delay comes before anything else happens, so the announcement can be
            // seen in the console first.
            await Observable
                .Timer(TimeSpan.FromSeconds(3))
                .GetAwaiter();

            wait = true;
            Debug.Log("Attempting Facebook initialization with app id: " + appId);

            await UniTask.Yield(PlayerLoopTiming.Update);

            // Take(1) completes on the first frame that passes the filter. Timeout turns 5 seconds
            // without such a frame into a TimeoutException, which the catch below tells apart from
            // other failures.
            await Observable
                .EveryUpdate()
                .Where(a => !wait)
                .Take(1)
                .Timeout(TimeSpan.FromSeconds(5))
                .GetAwaiter();
        }
        catch (Exception ex)
        {
            if (ex is TimeoutException)
                Debug.LogError("FB initialization timed out!");
            else
                Debug.LogException(ex);
        }
        finally
        {
            // Clearing in finally rather than after the awaits means an exception also frees the
            // slot, so the button is never stuck.
            s_initFacebookTask = null;
        }
    }

    [Category("Backend")]
    public void LoginWithFacebook()
    {
        if (s_loginWithFacebookTask.HasValue ||
            s_loginWithFacebookTask.HasValue)
            return;

        // The task is kept only so the HasValue guard can see a run in progress. Nothing awaits it
        // here.
        s_loginWithFacebookTask = LoginWithFacebookAsync();
    }

    /// <summary>
    /// Same shape as InitializeFacebookAsync, but wait is set after the Update yield rather than
    /// before it, and the frame wait has a 30-second timeout.
    /// </summary>
    private async UniTask LoginWithFacebookAsync()
    {
        bool wait = false;

        try
        {
            Debug.Log("Will attempt to login with Facebook in 3 seconds");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);

            await Observable
                .Timer(TimeSpan.FromSeconds(3))
                .GetAwaiter();

            Debug.Log("Attempting to login with Facebook");

            await UniTask.Yield(PlayerLoopTiming.Update);

            wait = true;

            // Waits for an update frame where wait is false, with TimeoutException after 30
            // seconds reported as "FB login timed out!".
            await Observable
                .EveryUpdate()
                .Where(a => !wait)
                .Take(1)
                .Timeout(TimeSpan.FromSeconds(30))
                .GetAwaiter();
        }
        catch (Exception ex)
        {
            if (ex is TimeoutException)
                Debug.LogError("FB login timed out!");
            else
                Debug.LogException(ex);
        }
        finally
        {
            s_loginWithFacebookTask = null;
        }
    }

    [Category("Backend")]
    public void RestartAppSoft()
    {
        // Soft and hard restarts differ only in the RestartMode passed to App.Restart. Both give
        // the same reason string.
        App.Restart("Cheat restart", RestartMode.Soft);
    }

    [Category("Backend")]
    public void RestartAppHard()
    {
        App.Restart("Cheat restart", RestartMode.Hard);
    }

    #endregion


    #region Language

    /// <summary>
    /// The getter goes through Instantiated and EarlyInstance, so it can report a code before
    /// LocaleSystem finishes initialising. The setter needs Initialized and the full Instance.
    /// "UNDEFINED" is returned when there is no system or no current locale.
    /// </summary>
    [Category("Cheats - language")]
    public string Locale
    {
        get
        {
            if (LocaleSystem.Instantiated)
            {
                LocaleData current = LocaleSystem.EarlyInstance.currentLocale;
                if (current != null)
                    return current.localeCode;
            }

            return "UNDEFINED";
        }
        // The value must equal a localeCode exactly, using ordinal string equality. A missing
        // locale list, an unknown code or the already-current locale make this a silent no-op, so
        // the panel is hidden and notified only when the locale really switches.
        set
        {
            if (!LocaleSystem.Initialized)
                return;

            LocaleSystem ls = LocaleSystem.Instance;
            var locales = ls.locales;
            if (locales == null)
                return;

            var targetLocale = locales.Find(l => l.localeCode == value);
            if (targetLocale == null)
                return;

            if (targetLocale == ls.currentLocale)
                return;

            // instantly: true is passed so the switch is requested as immediate rather than left
            // to SwitchLocale's default.
            ls.SwitchLocale(targetLocale, instantly: true);

            SRDebug.Instance.HideDebugPanel();
            // The event delegate is invoked directly here rather than through OnPropertyChanged.
            PropertyChanged(this, nameof(Locale));
        }
    }

    [Category("Cheats - language")]
    public void LanguageInfo()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("LocaleInfo:");

        // The current-locale line is written only when LocaleSystem is initialised. The platform
        // line after it is written every time.
        if (LocaleSystem.Initialized)
        {
            LocaleData currentLocale = LocaleSystem.Instance.currentLocale;

            sb.AppendLine(
                $"LocaleSystem.currentLocale: Name={currentLocale.name} " +
                $"LocaleCode={currentLocale.localeCode} " +
                $"Language={currentLocale.languageCode} " +
                $"Script={currentLocale.scriptCode} " +
                $"Region={currentLocale.regionCode}"
            );
        }

        sb.AppendLine($"Platform: " +
                      $"Platform={Application.platform} " +
                      $"Language={Platform.SystemLocaleLanguage} " +
                      $"Script={Platform.SystemLocaleScript} " +
                      $"Region={Platform.SystemLocaleRegion}"
        );

        Debug.Log(sb.ToString());
    }

    [Category("Cheats - language")]
    [DisplayName("<")]
    public void PrevLanguage()
    {
        ChangeLocaleByIndexOffset(-1);
    }

    [Category("Cheats - language")]
    [DisplayName(">")]
    public void NextLanguage()
    {
        ChangeLocaleByIndexOffset(1);
    }

    /// <summary>
    /// The offset moves the current locale's index with wrap-around. For example, with 3 locales,
    /// index 2 plus 1 gives 3, which wraps to 0, and index 0 minus 1 gives -1, which wraps to 2. If
    /// the current locale is not in the list, FindIndex gives -1, so Next lands on 0 and Prev on
    /// the last entry.
    /// </summary>
    void ChangeLocaleByIndexOffset(int indexOffset)
    {
        if (!LocaleSystem.Initialized)
            return;

        var locales = LocaleSystem.Instance.locales;

        var localeIndex = locales.FindIndex(
            x => x == LocaleSystem.Instance.currentLocale);
        localeIndex += indexOffset;
        if (localeIndex >= locales.Count)
            localeIndex = 0;
        if (localeIndex < 0)
            localeIndex = locales.Count - 1;

        // The change goes through the Locale setter, so it gets the same checks, the panel hide
        // and the change notification.
        Locale = locales[localeIndex].localeCode;
    }

    [Category("Cheats - language")]
    [DisplayName("loc")]
    public string LocaleCodePreview
    {
        // Reads through Current, which is the same shared instance, so this always mirrors Locale.
        get { return Current.Locale; }
    }

    /// <summary>
    /// Runs LocaleHelper.PickLocale against the device's reported language, script and region under
    /// different LocaleMatch flags. It collects one block per run, each with the inputs and the
    /// matched locale name or "not found", and logs them all as a single entry.
    /// </summary>
    [Category("Cheats - language")]
    public void LanguageMatchTests()
    {
        StringBuilder sb = new StringBuilder();
        var locales = LocaleSystem.Instance.locales;
        string language = Platform.SystemLocaleLanguage;
        string script = Platform.SystemLocaleScript;
        string region = Platform.SystemLocaleRegion;

        var matchFlags = LocaleMatch.Region;
        sb.AppendLine("#1 - platform locale provider" +
                      $", language: {language}" +
                      $", script: {script}" +
                      $", region: {region}" +
                      $", match: {matchFlags.ToString()}");
        // Candidates are compared on languageCode, and the platform values are passed in as the
        // wanted language, script and region.
        var matchedLocale = LocaleHelper.PickLocale(locales, l => l.languageCode, language, script, region, matchFlags);
        sb.AppendLine("Result: " + (matchedLocale != null ? matchedLocale.name : "not found"));
        sb.AppendLine();

        matchFlags = LocaleMatch.Region;
        sb.AppendLine("#2 - platform locale provider" +
                      $", language: {language}" +
                      $", script: {script}" +
                      $", region: {region}" +
                      $", match: {matchFlags.ToString()}");
        matchedLocale = LocaleHelper.PickLocale(locales, l => l.languageCode, language, script, region, matchFlags);
        sb.AppendLine("Result: " + (matchedLocale != null ? matchedLocale.name : "not found"));
        sb.AppendLine();

        matchFlags = LocaleMatch.Script;
        sb.AppendLine("#3 - platform locale provider" +
                      $", language: {language}" +
                      $", script: {script}" +
                      $", region: {region}" +
                      $", match: {matchFlags.ToString()}");
        matchedLocale = LocaleHelper.PickLocale(locales, l => l.languageCode, language, script, region, matchFlags);
        sb.AppendLine("Result: " + (matchedLocale != null ? matchedLocale.name : "not found"));
        sb.AppendLine();

        matchFlags = LocaleMatch.Language;
        sb.AppendLine("#4 - platform locale provider" +
                      $", language: {language}" +
                      $", script: {script}" +
                      $", region: {region}" +
                      $", match: {matchFlags.ToString()}");
        matchedLocale = LocaleHelper.PickLocale(locales, l => l.languageCode, language, script, region, matchFlags);
        sb.AppendLine();
        sb.AppendLine("Result: " + (matchedLocale != null ? matchedLocale.name : "not found"));

        matchFlags = LocaleMatch.None;
        sb.AppendLine("#5 - platform locale provider" +
                      $", language: {language}" +
                      $", script: {script}" +
                      $", region: {region}" +
                      $", match: {matchFlags.ToString()}");
        matchedLocale = LocaleHelper.PickLocale(locales, l => l.languageCode, language, script, region, matchFlags);
        sb.AppendLine("Result: " + (matchedLocale != null ? matchedLocale.name : "not found"));
        sb.AppendLine();

        Debug.Log(sb.ToString());
    }

    #endregion

    #region Explore

    /// <summary>
    /// The level number ExploreLevel looks for, limited to 1 to 400 in steps of 1 and sorted after
    /// the Path option.
    /// </summary>
    [Category("Cheats - M3 Explore")]
    [NumberRange(1, 400), Increment(1), DisplayName("Level number"), Sort(1)]
    public int m_levelNumber { get; set; } = 1;

    /// <summary>
    /// Stays null until Paths is first read, and is then built once and reused. The setter replaces
    /// it with whatever the panel writes back.
    /// </summary>
    private List<string> m_paths = null;

    [Category("Cheats - M3 Explore")]
    [DisplayName("Path"), Sort(0)]
    public string[] Paths
    {
        // Element 0 is the selected path, which is what ExploreLevel matches against, and the rest
        // are the choices. Main paths are inserted at index 1, so they come before other paths,
        // with the last main path found first. The rest are appended, and slot 0 is then set to
        // the first choice. Example: Side A found, then Main B gives ["result","Side A"], then
        // ["result","Main B","Side A"], then ["Main B","Main B","Side A"]. With no paths the list
        // stays ["result"].
        get
        {
            if (m_paths != null)
                return m_paths.ToArray();

            List<string> paths = m_paths = new List<string>{ "result" };
            foreach (var path in MetaManager.Instance.FindObjects<MetaLevelPath>())
            {
                if (path.PathType == MetaLevelPathType.Main)
                    paths.Insert(1, path.DisplayName);
                else
                    paths.Add(path.DisplayName);
            }

            if (paths.Count > 1)
                paths[0] = paths[1];
            return paths.ToArray();
        }
        set
        {
            // Stores the written array as the cache, so its first element becomes the path
            // ExploreLevel looks for.
            m_paths = value.ToList();
        }
    }

    [Category("Cheats - M3 Explore"), Sort(2)]
    public void ExploreLevel()
    {
        // Picks the first level whose path display name equals the selected Paths[0] and whose
        // Number equals m_levelNumber. When nothing matches, nothing is explored, but the panel is
        // still hidden.
        var level = MetaManager.Instance.FindObjects<MetaMatch3Level>()
            .FirstOrDefault(l => l.Path.DisplayName == Paths[0] && l.Number == m_levelNumber);
        if (level != null)
            level.Explore();

        SRDebug.Instance.HideDebugPanel();
    }

    #endregion

    #region Controllers

    /// <summary>
    /// Read on each use, so controllers created again after a restart are the ones the cheats change.
    /// </summary>
    private MetaControllers m_mc => MetaControllers.EarlyInstance;

    #endregion


    [Category("Cheats - resources")]
    [DisplayName("Add 1.000 coins")]
    public void AddCoins1000()
    {
        // Each resource action calls CheatAdd or CheatTake on one controller with a fixed amount.
        // The controller is fetched through m_mc at call time.
        m_mc.Coins.CheatAdd(1000);
    }

    [Category("Cheats - resources")]
    [DisplayName("Add 100.000 coins")]
    public void AddCoins100000()
    {
        m_mc.Coins.CheatAdd(100000);
    }

    [Category("Cheats - resources")]
    [DisplayName("Take 1.000 coins")]
    public void TakeCoins1000()
    {
        m_mc.Coins.CheatTake(1000);
    }

    [Category("Cheats - resources")]
    [DisplayName("Add 1 flame")]
    public void AddFlames1()
    {
        m_mc.Flames.CheatAdd(1);
    }

    [Category("Cheats - resources")]
    [DisplayName("Add 10 flames")]
    public void AddFlames10()
    {
        m_mc.Flames.CheatAdd(10);
    }

    [Category("Cheats - resources")]
    [DisplayName("Take 1 flame")]
    public void TakeFlames1()
    {
        m_mc.Flames.CheatTake(1);
    }

    [Category("Cheats - resources")]
    [DisplayName("Take 10 flames")]
    public void TakeFlames10()
    {
        m_mc.Flames.CheatTake(10);
    }

    [Category("Cheats - resources")]
    [DisplayName("Add 1 dCh point")]
    public void AddDChPoints1()
    {
        m_mc.DChPoints.CheatAdd(1);
    }

    [Category("Cheats - resources")]
    [DisplayName("Add 10 dCh points")]
    public void AddDChPoints10()
    {
        m_mc.DChPoints.CheatAdd(10);
    }

    [Category("Cheats - resources")]
    [DisplayName("Take 1 dCh point")]
    public void TakeDChPoints1()
    {
        m_mc.DChPoints.CheatTake(1);
    }

    [Category("Cheats - resources")]
    [DisplayName("Take 10 dCh points")]
    public void TakeDChPoints10()
    {
        m_mc.DChPoints.CheatTake(10);
    }

    [Category("Cheats - resources")]
    [DisplayName("Take 1 dCh life")]
    public void TakeDChLife1()
    {
        m_mc.DChLives.CheatTake(1);
    }

    [Category("Cheats - resources")]
    [DisplayName("Add 1 life")]
    public void AddLives1()
    {
        m_mc.Lives.CheatAdd(1);
    }

    [Category("Cheats - resources")]
    [DisplayName("Take 1 life")]
    public void TakeLives1()
    {
        m_mc.Lives.CheatTake(1);
    }

    [Category("Cheats - resources")]
    [DisplayName("Restore life")]
    public void RestoreLifes()
    {
        // Adds an amount equal to the lives object's Limit value. Whether the count is then capped
        // is decided inside CheatAdd.
        m_mc.Lives.CheatAdd(m_mc.Lives.GetObject().Limit.Value);
    }

    [Category("Cheats - resources")]
    [DisplayName("Add ticket")]
    public void AddTicket()
    {
        m_mc.Tickets.CheatAdd(1);
    }

    [Category("Cheats - resources")]
    [DisplayName("Take ticket")]
    public void TakeTicket()
    {
        m_mc.Tickets.CheatTake(1);
    }

    [Category("Cheats - PiggyBank")]
    [DisplayName("Add 100PG")]
    public void AddLPowerGold100()
    {
        // The PiggyBank actions go through MetaControllers.Instance instead of the EarlyInstance
        // used by m_mc.
        MetaControllers.Instance.PowerGold.CheatAdd(100);
    }

    [Category("Cheats - PiggyBank")]
    [DisplayName("Take 100PG")]
    public void TakeLPowerGold100()
    {
        MetaControllers.Instance.PowerGold.CheatTake(100);
    }

    [Category("Cheats - PiggyBank")]
    [DisplayName("Reset")]
    public void ResetPiggyBank()
    {
        // Resets only the piggy bank timer, through ForceReset. The PowerGold amount is left as it
        // is.
        PiggyBankController.Instance.Timer.ForceReset();
    }

    [Category("Cheats - resources")]
    [DisplayName("Reset resources")]
    public void ResetResources()
    {
        // Each controller is null-checked on its own, so a missing one is skipped. DChPoints,
        // DChLives and PowerGold are not reset by this action.
        m_mc.Coins?.CheatResetCount();
        m_mc.Flames?.CheatResetCount();
        m_mc.Lives?.CheatResetCount();
        m_mc.Tickets?.CheatResetCount();
    }

    #region Tutorial

    [Category("Cheats - tutorial")]
    [DisplayName("Reset level tries")]
    public void ResetCurrentLevelTries()
    {
        // Sets the try counter of the main path's current level back to zero.
        MetaLevelPath.MainPath.CurrLevel.Tries = 0;
    }

    [Category("Cheats - tutorial")]
    [DisplayName("Reset powerUps")]
    public void ResetPowerUpsUsed()
    {
        // Clears both the used flag and the count of every power-up controller that
        // MetaControllers returns for this type.
        var powerUps = m_mc.Get<PowerUpsController>();
        foreach (var powerUp in powerUps)
        {
            powerUp.CheatSetNotUsed();
            powerUp.CheatResetCount();
        }
    }
    #endregion

    #region Meta

    [Category("Cheats - meta")]
    [DisplayName("Unlock Lottery")]
    public void UnlockLottery()
    {
        // Unlocks only the first lottery configuration found. If FindObjects returns null, the
        // null-conditional makes lottery null and nothing is unlocked.
        var lottery = MetaManager.EarlyInstance.FindObjects<MetaLotteryConfiguration>()?[0];
        if (lottery != null)
            lottery.Locked = false;

        SRDebug.Instance.HideDebugPanel();
    }

    [Category("Cheats - meta")]
    [DisplayName("Unlock Painter Dragon")]
    public void UnlockPainterDragon()
    {
        // Matches the NPC by its object name, which must be exactly "Dragon_Painter". Failing to
        // find it is logged as an error.
        var draggon = MetaManager.EarlyInstance.FindObjects<MetaModel.MetaNPC>()
            .FirstOrDefault(t => t.name == "Dragon_Painter");
        if (draggon != null)
            draggon.Locked = false;
        else
            Debug.LogError("Did not find dragon: Dragon_Painter");

        SRDebug.Instance.HideDebugPanel();
    }

    [Category("Cheats - meta")]
    [DisplayName("Select next dragon")]
    public void SelectNextDragon()
    {
        // Does nothing when no DragonSelector exists, so the action is harmless outside scenes
        // that have one.
        if (DragonSelector.HasInstance)
            DragonSelector.Instance.CheatSelectNextDragon();
    }

    [Category("Cheats - meta")]
    [DisplayName("Unlock all dragon skins")]
    public void UnlockDragonSkins()
    {
        // Checks MetaManager.Initialized, then reads dragons through Meta.Instance. Dragons whose
        // Skins list is null are skipped.
        if (!MetaManager.Initialized)
            return;

        var draggons = Meta.Instance.FindObjects<MetaModel.MetaNPCDragon>();
        foreach (var draggon in draggons)
        {
            var skins = draggon.Skins;
            if (skins == null)
                continue;

            foreach (var skin in skins)
            {
                skin.Locked = false;
            }
        }
    }
    #endregion

    #region Special Offers

    /// <summary>
    /// A rotating counter shared by OpenRandomNonGroupOffer and OpenRandomRepeatableOffer, so
    /// pressing one also advances the other. It starts at 1, so the first press with 3 offers shows
    /// index 1, then 2, 0, 1.
    /// </summary>
    public int offerIndex = 1;
    
    [Category("Cheats - special offers")]
    public void OffersInfo()
    {
        // Checks the offer collection first and initialisation second, and each failure logs a
        // warning and shows the console. The report is a header entry and then one log entry per
        // offer.
        if (MetaSpecialOfferManager.All == null)
        {
            Debug.LogWarning($"No special offers collection!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        if (!MetaSpecialOfferManager.Initialized)
        {
            Debug.LogWarning($"MetaSpecialOfferManager not initialized!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        // Sorted by object name, then end date, then start date, then display name. A missing date
        // counts as Int64.MaxValue ticks, so undated offers sort after dated ones.
        var offers = MetaSpecialOfferManager.All
                                            .OrderBy(o => o.name)
                                            .ThenBy(o => o.EndDate?.Ticks ?? Int64.MaxValue)
                                            .ThenBy(o => o.StartDate?.Ticks ?? Int64.MaxValue)
                                            .ThenBy(o => o.DisplayName)
                                            .ToList();

        StringBuilder sb = new StringBuilder();
        // Shows the enabled count against the total, for example "(3/10 enabled)".
        sb.AppendLine($"Special offer info ({offers.Count(o=>o.Enable)}/{MetaSpecialOfferManager.All.Count} enabled):");
        sb.AppendLine($"Time now (local): {MetaTimeManager.EarlyInstance.localNow}");
        var date = MetaSpecialOfferManager.EarlyInstance.LastOfferActivationTime;
        if (date != null)
            sb.AppendLine($"Last offer activation time: {date.Value}");
        Debug.Log(sb.ToString());
        // The builder is cleared and reused so each offer becomes its own log entry rather than
        // one very long one.
        sb.Clear();

        foreach (var offer in offers)
        {
            sb.AppendLine(offer.name);
            sb.AppendLine("Display name: \t\t" + offer.DisplayName);
            sb.AppendLine("Type: \t\t\t" + offer.Type.ToString());

            if (offer.Group != null)
                sb.AppendLine($"Group: \t\t{offer.Group}");

            if (offer.Status != null)
                sb.AppendLine("Status: \t\t\t" + offer.Status.Value.ToString());

            if (offer.StartDate != null)
                sb.AppendLine("Start date: \t\t" + offer.StartDate.Value.ToString());

            // Duration is printed only for stand-alone offers of type SpecialOffer. Offers in a
            // group do not get this line.
            if (offer.Type == MetaModel.MetaOffer.OfferType.SpecialOffer &&
                 offer.Group == null)
                sb.AppendLine($"Duration: \t\t\t{offer.Duration:G}");

            if (offer.EndDate != null)
                sb.AppendLine("End date: \t\t\t" + offer.EndDate.Value.ToString());

            if (offer.FinishTime != null)
                sb.AppendLine("Finish time: \t\t\t" + offer.FinishTime.Value.ToString());

            if (offer.LastDisplayTime != null)
                sb.AppendLine($"Last display: \t\t{offer.LastDisplayTime}");

            // For grouped offers, the offer's own conditions are joined with the group's, and
            // Distinct drops any condition that appears in both.
            var conditions = offer.Conditions;
            if (offer.Group != null)
                conditions = conditions.Concat(offer.Group.Conditions).Distinct().ToArray();

            if (conditions != null &&
                conditions.Length > 0)
            {
                // Initialised conditions come first, and among them true comes before false. This
                // is because descending order on a bool puts true first. Uninitialised ones come
                // last.
                var condOrdered = conditions
                    .OrderByDescending(c => c.IsTrue != null)
                    .ThenByDescending(c => c.IsTrue != null && c.IsTrue.Value)
                    ;
               
                sb.AppendLine("Conditions: \t\t" + string.Join(", ", condOrdered.Select(ToConditionString)));
            }

            Debug.Log(sb.ToString());
            sb.Clear();
        }

        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }

    /// <summary>
    /// Logs the repeatable-group state: current active offer and next activation time, then for
    /// each group by name its conditions and offers with their status.
    /// </summary>
    [Category("Cheats - special offers")]
    public void RepeatableInfo()
    {
        if (MetaModel.MetaRepeatableOfferGroup.All == null)
        {
            Debug.LogWarning($"No repeatable special offers group collection!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        if (!MetaSpecialOfferManager.Initialized)
        {
            Debug.LogWarning($"MetaSpecialOfferManager not initialized!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        var groups = MetaModel.MetaRepeatableOfferGroup.All
                                       .OrderBy(o => o.name)
                                       .ToList();

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Special offer groups info:");
        sb.AppendLine($"Time now (local): {MetaTimeManager.EarlyInstance.localNow}");
        var date = MetaSpecialOfferManager.EarlyInstance.LastOfferActivationTime;
        if (date != null)
            sb.AppendLine($"Last offer activation time: {date.Value}");

        // These two values are static on MetaRepeatableOfferGroup, so they are printed once in the
        // header rather than per group.
        sb.AppendLine($"CurrentRepeatableActiveOffer={MetaModel.MetaRepeatableOfferGroup.CurrentActiveOffer}");
        sb.AppendLine($"NextRepeatableOfferActivationTime={MetaModel.MetaRepeatableOfferGroup.NextGroupOfferActivationTime}");
        Debug.Log(sb.ToString());
        sb.Clear();

        foreach (var group in groups)
        {
            sb.AppendLine(group.name);

            sb.AppendLine("Conditions: ");
            foreach (var condition in group.Conditions)
            {
                sb.AppendLine("- " + ToConditionString(condition));
            }

            sb.AppendLine();
            sb.AppendLine("Offers: ");
            foreach (var offer in group.Offers)
            {
                sb.AppendLine($"- {offer.name} (DisplayName={offer.DisplayName}) (Status={offer.Status.Value})");
            }

            sb.AppendLine();
            Debug.Log(sb.ToString());
            sb.Clear();
        }

        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }

    /// <summary>
    /// Picks a random offer from the monetization group whose conditions all hold, and opens it in
    /// the special-offer window.
    /// </summary>
    [Category("Cheats - special offers")]
    public void ShowOfferFromMonetizationGroup()
    {
        if (MetaModel.MetaRepeatableOfferGroup.All == null)
        {
            Debug.LogWarning($"No special offers group collection!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        if (!MetaSpecialOfferManager.Initialized)
        {
            Debug.LogWarning($"MetaSpecialOfferManager not initialized!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        // A group is eligible when every condition's IsTrue.Value is true. All returns true for an
        // empty list, so a group with no conditions counts as eligible.
        var eligibleGroups = MetaModel.MetaRepeatableOfferGroup
                                       .All
                                       .Where(g => g.Conditions.All(c=>c.IsTrue.Value))
                                       .ToList();

        // When more than one group is eligible, this is logged as an error, but the first eligible
        // group is still used below.
        if (eligibleGroups.Count > 1)
            Debug.LogError("More than 1 eligible special offer group! This should not happen! Groups: " + string.Join(", ", eligibleGroups));

        if (eligibleGroups.Count == 0)
        {
            Debug.Log("No eligible monetization group found.");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        // Takes the first eligible group, drops null offers, shuffles the rest and keeps the
        // first. The result is null only when the group has no non-null offers, and then the
        // method returns without opening anything.
        var offer = eligibleGroups
            .FirstOrDefault()
            .Offers
            .Where(o=>o != null)
            .RandomShuffle()
            .FirstOrDefault();

        if (offer == null)
            return;

        SRDebug.Instance.HideDebugPanel();
        var windowManager = WindowManager.Instance;
        // The offer is passed as the window's argument, and the log after it names the HUD and
        // window prefabs it uses.
        windowManager.OpenWindow<MetaWindow_SpecialOffer>(offer);
        Debug.Log($"Opening offer {offer.name} ({offer.DisplayName}) (HUDPrefab={offer.HUDPrefab.name}) (WindowPrefab{offer.WindowPrefab.name})");
    }

    [Category("Cheats - special offers")]
    public void OpenRandomNonGroupOffer()
    {
        if (MetaSpecialOfferManager.All == null)
        {
            Debug.LogError($"No special offers collection!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        // Enabled offers that are not in a group, in collection order with no sorting, so the
        // rotation follows that order.
        var offers = MetaSpecialOfferManager
            .All
            .Where(o => o.Enable && o.Group == null)
            .ToArray();

        if(offers.Length == 0)
        {
            Debug.LogWarning("No enabled offers to show.!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        // Wraps the shared counter into range before incrementing it. For example, offerIndex 4
        // with 3 offers opens index 1 and leaves the field at 5.
        int offerIndex = this.offerIndex % offers.Length;
        ++this.offerIndex;
        MetaModel.MetaSpecialOffer offer = offers[offerIndex];

        if (offer == null)
            return;

        SRDebug.Instance.HideDebugPanel();
        var windowManager = WindowManager.Instance;
        windowManager.OpenWindow<MetaWindow_SpecialOffer>(offer);
        Debug.Log($"Opening offer {offer.name} ({offer.DisplayName}) (HUDPrefab={offer.HUDPrefab.name}) (WindowPrefab{offer.WindowPrefab.name})");
    }

    [Category("Cheats - special offers")]
    public void OpenRandomRepeatableOffer()
    {
        if (MetaSpecialOfferManager.All == null)
        {
            Debug.LogError($"No special offers collection!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        // Enabled grouped offers sorted by group name and then offer name, so each press steps
        // through them in a stable order.
        var offers = MetaSpecialOfferManager.All
            .Where(o => o.Enable && o.Group != null)
            .OrderBy(o => o.Group.name)
            .ThenBy(o => o.name)
            .ToArray();

        if (offers.Length == 0)
        {
            Debug.LogWarning("No enabled offers to show.!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        int offerIndex = this.offerIndex % offers.Length;
        ++this.offerIndex;
        MetaModel.MetaSpecialOffer offer = offers[offerIndex];

        if (offer == null)
            return;

        SRDebug.Instance.HideDebugPanel();
        var windowManager = WindowManager.Instance;
        windowManager.OpenWindow<MetaWindow_SpecialOffer>(offer);
        Debug.Log($"Opening offer {offer.name} ({offer.DisplayName}) (HUDPrefab={offer.HUDPrefab.name}) (WindowPrefab{offer.WindowPrefab.name})");
    }

    [Category("Cheats - special offers")]
    public void SelectNextRepeatableOfferPrefabs()
    {
        if (MetaSpecialOfferManager.All == null)
        {
            Debug.LogError($"No special offers collection!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        // Includes disabled grouped offers as well, unlike OpenRandomRepeatableOffer.
        var offers = MetaSpecialOfferManager
            .All
            .Where(o => o.Group != null)
            .OrderBy(o=>o.Group.name)
            .ThenBy(o=>o.name)
            .ToArray();

        if (offers.Length == 0)
        {
            Debug.LogWarning("No group offers found!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        foreach (var offer in offers)
        {
            // Each grouped offer is asked to select its current prefabs with false. The manager is
            // refreshed afterwards so it works from the new selection.
            offer.SelectCurrentPrefabs(false);
        }

        if (MetaSpecialOfferManager.Initialized)
            MetaSpecialOfferManager.Instance.Refresh();
    }

    [Category("Cheats - special offers")]
    public void RefreshOfferManager()
    {
        if (MetaSpecialOfferManager.Initialized)
            MetaSpecialOfferManager.Instance.Refresh();
    }

    [Category("Cheats - special offers")]
    public void LastIAPPurchase()
    {
        if (!ProductsController.Initialized)
        {
            Debug.LogWarning($"ProductsController not initialized!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        StringBuilder sb = new StringBuilder();
        // Both values come from ProductsController, and both are logged in one entry.
        var lastIap = ProductsController.Instance.LastPurchasedIapProduct;
        var lastIapDate = ProductsController.Instance.LastPurchasedIapProductDate;

        sb.AppendLine($"Last IAP purchased: {lastIap}");
        sb.AppendLine($"Last IAP purchased: {lastIapDate}");
        Debug.Log(sb.ToString());

        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }

    /// <summary>
    /// Formats a condition as "[name,True]", "[name,False]" or "[name,uninitialized]", depending on
    /// whether IsTrue has a value. A null condition becomes an empty string, so a join simply shows
    /// an empty slot. It is used as a Select delegate in OffersInfo.
    /// </summary>
    private string ToConditionString(MetaModel.MetaCondition con)
    {
        if (con == null)
            return string.Empty;
        return $"[{con.name}," + (con.IsTrue != null ? $"{con.IsTrue.Value}" : $"uninitialized") + "]";
    }

    #endregion


    #region Time

    [Category("Cheats - time")]
    [DisplayName("CurrentTime"), Sort(-1)]
    public string CurrentTime
    {
        get
        {
            // Read fresh on every get, but the panel shows a new value only after PropertyChanged
            // for "CurrentTime" is raised.
            return MetaTimeManager.Instance.utcNow.ToString();
        }
    }

    [Category("Cheats - time")]
    [DisplayName("Update Time Label"), Sort(0)]
    public void UpdateTimeLabel()
    {
        // Raises the change notification only, so the shown time catches up with the real clock
        // without changing any offset.
        this.OnPropertyChanged("CurrentTime");
    }

    [Category("Cheats - time")]
    [DisplayName("Add 1 Minute"), Sort(2)]
    public void Add1Minute()
    {
        // The offset adds up across presses. For example, Add 1 Hour and then Add 15 Minutes leave
        // cheatOffset at 01:15:00. This TimeSpan constructor takes hours, minutes and seconds.
        MetaTimeManager.Instance.cheatOffset += new TimeSpan(0, 1, 0);
        this.OnPropertyChanged("CurrentTime");
    }

    [Category("Cheats - time")]
    [DisplayName("Add 5 Minutes"), Sort(2)]
    public void Add5Minutes()
    {
        MetaTimeManager.Instance.cheatOffset += new TimeSpan(0, 5, 0);
        this.OnPropertyChanged("CurrentTime");
    }

    [Category("Cheats - time")]
    [DisplayName("Add 15 Minutes"), Sort(2)]
    public void Add15Minutes()
    {
        MetaTimeManager.Instance.cheatOffset += new TimeSpan(0, 15, 0);
        this.OnPropertyChanged("CurrentTime");
    }

    [Category("Cheats - time")]
    [DisplayName("Add 1 Hour"), Sort(2)]
    public void Add1Hour()
    {
        MetaTimeManager.Instance.cheatOffset += new TimeSpan(1, 0, 0);
        this.OnPropertyChanged("CurrentTime");
    }

    [Category("Cheats - time")]
    [DisplayName("Add 6 Hours"), Sort(2)]
    public void Add6hours()
    {
        MetaTimeManager.Instance.cheatOffset += new TimeSpan(6, 0, 0);
        this.OnPropertyChanged("CurrentTime");
    }

    [Category("Cheats - time")]
    [DisplayName("Add 1 Day"), Sort(2)]
    public void Add1Day()
    {
        // The four-argument constructor takes days first, so this adds exactly one day.
        MetaTimeManager.Instance.cheatOffset += new TimeSpan(1, 0, 0, 0);
        this.OnPropertyChanged("CurrentTime");
    }

    [Category("Cheats - time")]
    [DisplayName("Reset time to current"), Sort(1)]
    public void ResetTime()
    {
        // A default TimeSpan is zero, so this clears every earlier time cheat at once.
        MetaTimeManager.Instance.cheatOffset = new TimeSpan();
        this.OnPropertyChanged("CurrentTime");
    }
    #endregion

    #region Utility

    /// <summary>
    /// Unpins all pinned panel options and flips the active state of every OpenCheatScreenButton
    /// under the active scene's root objects. Because it toggles activeSelf, a button that was
    /// active becomes inactive and the other way round.
    /// </summary>
    [Category("Cheats - utility")]
    public void HideVisibleCheats()
    {
        SRDebug.Instance.ClearPinnedOptions();

        var scene = SceneManager.GetActiveScene();
        foreach (var openButton in scene
                  .GetRootGameObjects()
                  .DescendantsAndSelf()
                  .OfComponent<OpenCheatScreenButton>())
        {
            openButton.gameObject.SetActive(!openButton.gameObject.activeSelf);
        }
    }

    [Category("Cheats - utility")]
    public void ShowVideoAdvert()
    {
        // The video is requested only when the check reports one as available, so the action does
        // nothing otherwise.
        if (AppicHub.IsRewardVideoAvailable())
            AppicHub.ShowRewardVideo();
    }

    [Category("Cheats - utility")]
    public void ValidateAdverts()
    {
    }

    [Category("Cheats - utility")]
    public void ShowAdjustDebugInfo()
    {
    }

    [Category("Cheats - utility")]
    public void ShowDeviceInfo()
    {
        // An empty log line first separates this report from earlier console output.
        Debug.Log(string.Empty);

        var dict = new Dictionary<string, object>
        {
            { "DeviceName", SystemInfo.deviceName },
            { "DeviceModel", SystemInfo.deviceModel },
            { "DeviceProcessor", SystemInfo.processorType },
            { "DeviceMemory", StringHelpers.GetBytesReadable((long) SystemInfo.systemMemorySize * 1024 * 1024) },
            { "MaxTextureSize", SystemInfo.maxTextureSize },
            { "GraphicsDeviceName", SystemInfo.graphicsDeviceName },
        };

        dict.Add("GraphicsDeviceType", SystemInfo.graphicsDeviceType.ToString());
        dict.Add("GraphicsDeviceVersion", SystemInfo.graphicsDeviceVersion);
        dict.Add("GraphicsDeviceMemory",
            StringHelpers.GetBytesReadable((long) SystemInfo.graphicsMemorySize * 1024 * 1024));
        dict.Add("GraphicsMultiThreaded", SystemInfo.graphicsMultiThreaded);
        dict.Add("GraphicsShaderLevel", SystemInfo.graphicsShaderLevel);

        // These entries record whether the device supports each listed texture format, checked one
        // format at a time.
        dict.Add("SupportsTextureFormatETC1RGB4C",
            SystemInfo.SupportsTextureFormat(TextureFormat.ETC_RGB4Crunched));
        dict.Add("SupportsTextureFormatETC2RGBA8C",
            SystemInfo.SupportsTextureFormat(TextureFormat.ETC2_RGBA8Crunched));
        dict.Add("SupportsTextureFormatDXT5Crunched", SystemInfo.SupportsTextureFormat(TextureFormat.DXT5Crunched));
        dict.Add("SupportsTextureFormatETC1RGB43DS", SystemInfo.SupportsTextureFormat(TextureFormat.ETC_RGB4_3DS));
        dict.Add("SupportsTextureFormatPVRTCRGBA4", SystemInfo.SupportsTextureFormat(TextureFormat.PVRTC_RGBA4));

        dict.Add("SupportsTextureFormatASTCRGBA8x8", SystemInfo.SupportsTextureFormat(TextureFormat.ASTC_RGBA_8x8));

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("DeviceInfo");

        foreach (var pair in dict)
        {
            sb.AppendLine($"{pair.Key}: {pair.Value}");
        }

        Debug.Log(sb.ToString());
        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }

    [Category("Cheats - utility")]
    public void ShowCachingInfo()
    {
        // Logs the default cache's settings and space figures. A second block for the write cache
        // is added only when it is a different cache from the default.
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Caching debug info: ");
        sb.AppendLine($"Caching.ready={Caching.ready}");

        var cache = Caching.defaultCache;
        sb.AppendLine("Caching.defaultCache.path=" + cache.path);
        sb.AppendLine($"Caching.defaultCache.index={cache.index}");
        sb.AppendLine($"Caching.defaultCache.valid={cache.valid}");
        sb.AppendLine($"Caching.defaultCache.ready={cache.ready}");
        sb.AppendLine($"Caching.defaultCache.readOnly={cache.readOnly}");
        // expirationDelay is in seconds and is shown in the short g format. For example, 150 is
        // printed as 0:02:30.
        sb.AppendLine($"Caching.defaultCache.expirationDelay={TimeSpan.FromSeconds(cache.expirationDelay):g}");
        sb.AppendLine(
            "Caching.defaultCache.maximumAvailableStorageSpace=" +
            StringHelpers.GetBytesReadable(cache.maximumAvailableStorageSpace));
        sb.AppendLine("Caching.defaultCache.spaceOccupied=" + StringHelpers.GetBytesReadable(cache.spaceOccupied));
        sb.AppendLine("Caching.defaultCache.spaceFree=" + StringHelpers.GetBytesReadable(cache.spaceFree));
        sb.AppendLine("Platform.DiskFreeSpace=" + StringHelpers.GetBytesReadable(Platform.DiskFreeSpace));

        if (Caching.currentCacheForWriting != cache)
        {
            sb.AppendLine();
            cache = Caching.currentCacheForWriting;
            sb.AppendLine("Caching.currentCacheForWriting.path=" + cache.path);
            sb.AppendLine($"Caching.currentCacheForWriting.index={cache.index}");
            sb.AppendLine($"Caching.currentCacheForWriting.valid={cache.valid}");
            sb.AppendLine($"Caching.currentCacheForWriting.ready={cache.ready}");
            sb.AppendLine($"Caching.currentCacheForWriting.readOnly={cache.readOnly}");
            sb.AppendLine($"Caching.currentCacheForWriting.expirationDelay={TimeSpan.FromSeconds(cache.expirationDelay):g}");
            sb.AppendLine(
                "Caching.currentCacheForWriting.maximumAvailableStorageSpace=" +
                StringHelpers.GetBytesReadable(cache.maximumAvailableStorageSpace));
            sb.AppendLine("Caching.currentCacheForWriting.spaceOccupied=" +
                          StringHelpers.GetBytesReadable(cache.spaceOccupied));
            sb.AppendLine("Caching.currentCacheForWriting.spaceFree=" +
                          StringHelpers.GetBytesReadable(cache.spaceFree));
            sb.AppendLine("Platform.DiskFreeSpace=" + StringHelpers.GetBytesReadable(Platform.DiskFreeSpace));
        }

        Debug.Log(sb.ToString());
        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }

    [Category("Cheats - utility")]
    public void ShowMemoryDebugInfo()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Memory debug info:");

        sb.AppendLine($"SystemInfo.systemMemorySize = {SystemInfo.systemMemorySize} MB");
        sb.AppendLine($"SystemInfo.graphicsMemorySize = {SystemInfo.graphicsMemorySize} MB");

        // Textures are tallied only in debug builds. FindObjectsOfTypeAll also returns hidden and
        // internal objects, so those whose hideFlags equal one of three exact combinations are
        // skipped. The test is equality, so any other mix of flags is still counted.
        if (Debug.isDebugBuild)
        {
            var hideFlagsToExclude = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
            var hideFlagsToExclude2 = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor |
                                      HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset;
            var allTexturesInGame = Resources.FindObjectsOfTypeAll(typeof(Texture));

            int textureCount = 0;
            long totalSize = 0;
            foreach (var textureObj in allTexturesInGame)
            {
                var texture = (Texture) textureObj;
                if (texture.hideFlags != HideFlags.HideAndDontSave &&
                    texture.hideFlags != hideFlagsToExclude &&
                    texture.hideFlags != hideFlagsToExclude2)
                {
                    ++textureCount;

                    // Each counted texture adds its runtime memory size in bytes to the total,
                    // which is then shown in readable units.
                    var size = UnityEngine.Profiling.Profiler.GetRuntimeMemorySizeLong(texture);
                    totalSize += size;
                }
            }

            sb.AppendLine($"Game.textureCount={textureCount}");
            sb.AppendLine("Game.textureTotalSize = " + StringHelpers.GetBytesReadable(totalSize));
        }

        Debug.Log(sb.ToString());
        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }


    [Category("Cheats - utility")]
    public void BundleInfo()
    {
        if (!BundleManager.Initialized)
            return;
        
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Bundles info: ");

        // Bundles are ordered by RequestLevel with the highest first, then by Availability, then
        // by name. Both lists below keep that order.
        var bundles = BundleManager.Instance.Bundles
            .OrderByDescending(b => b.RequestLevel)
            .ThenBy(b => b.Availability)
            .ThenBy(b => b.BundleName)
            .ToArray();
        
        var builtInBundles = bundles
            .Where(b => b.IsBuiltIn)
            .ToArray();
        
        // Remote bundles are everything that is not built in, so the two lists together cover all
        // bundles.
        var remoteBundles = bundles.Except(builtInBundles)
            .ToArray();
        
        BundleConfig buildConfig = BundleConfig.Instance;
        if (buildConfig != null)
        {
            sb.AppendLine($"Bundle Build Number: {buildConfig.BundleBuildNumber}");
            sb.AppendLine($"Bucket URL: {buildConfig.BucketUrl}");
            sb.AppendLine($"Development Bucket: {buildConfig.BundleDevelopmentBucket}");
            sb.AppendLine($"Require Internet Connection: {buildConfig.RequireInternetConnection}");
        }

        Debug.Log(sb.ToString());
        sb.Clear();

        sb.AppendLine("Remote bundles: ");        
        foreach (var bundle in remoteBundles)
        {
            sb.AppendLine($"{bundle.BundleName}\t\t[{bundle.RequestLevel}]\t\t[{bundle.Availability}]");
        }
        
        Debug.Log(sb.ToString());
        sb.Clear();
        
        sb.AppendLine("Built-in bundles: ");  
        foreach (var bundle in builtInBundles)
        {
            sb.AppendLine($"{bundle.BundleName}\t\t[{bundle.RequestLevel}]\t\t[{bundle.Availability}]");
        }

        Debug.Log(sb.ToString());
        sb.Clear();
        
        // Sizes are summed as raw numbers without GetBytesReadable. The last line counts only the
        // part of remote bundles that is already available.
        sb.AppendLine($"Total bundles size: {bundles.Sum(b=>b.Size)}");
        sb.AppendLine($"Remote bundles total size: {remoteBundles.Sum(b=>b.Size)}");
        sb.AppendLine($"Downloaded remote bundles size: {remoteBundles.Sum(b=>b.AvailableSize)}");
        
        Debug.Log(sb.ToString());
        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }

    [Category("Cheats - utility")]
    public void ShowOutOfSpaceDialog()
    {
        if (!SpaceKeeper.Initialized)
            return;

        Debug.Log("Displaying out of space dialog.");
        // The dialog task is started and not awaited, so the action returns at once.
        SpaceKeeper.Instance.DisplayOutOfSpaceNativeDialog().Forget();
    }

    [Category("Cheats - utility")]
    public void InstallValidationInfo()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine($"Platform.installedFromStore={Platform.installedFromStore}");
        sb.AppendLine($"Platform.securedEnvironment={Platform.securedEnvironment}");
        sb.AppendLine($"Platform.developmentMode={Platform.developmentMode}");
        sb.AppendLine($"Platform.validUser={Platform.validUser}");

        Debug.Log(sb.ToString());
        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }

    [Category("Cheats - utility")]
    public void PrintSavePath()
    {
        Debug.Log($"{MetaLocalSaveWriter.SaveFileCurrentPath}");
        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
    }

    /// <summary>
    /// Non-null while a disk-fill run is active. FiilUpDisk uses it as a toggle: the first press
    /// starts a run and the next press cancels it and clears the field.
    /// </summary>
    CancellationTokenSource m_fillUpDiskCancellation;

    [Category("Cheats - utility")]
    public void FiilUpDisk()
    {
        if (m_fillUpDiskCancellation != null)
        {
            m_fillUpDiskCancellation.Cancel();
            m_fillUpDiskCancellation = null;
            return;
        }

        m_fillUpDiskCancellation = new CancellationTokenSource();
        FillUpDiskTask(m_fillUpDiskCancellation).Forget();
    }

    [Category("Cheats - utility")]
    public void DeleteFillUpDiskFile()
    {
        // This must be the same path that FillUpDiskTask writes, or the file it left behind is not
        // found.
        string tempPath = Application.persistentDataPath + "/unncessary_large_file.temp";
        if (File.Exists(tempPath))
        {
            Debug.Log("Deleting file: " + tempPath);
            File.Delete(tempPath);
        }
    }

    /// <summary>
    /// Deletes any earlier file, logs the path, shows the console and waits 5 seconds. It then
    /// appends a large chunk once per frame until cancellation is requested or an IOException such
    /// as a full disk stops it. After cancellation the file stays until the next run or
    /// DeleteFillUpDiskFile.
    /// </summary>
    async UniTask FillUpDiskTask(CancellationTokenSource token)
    {
        if (token == null)
            return;

        string tempPath = Application.persistentDataPath + "/unncessary_large_file.temp";
        if (File.Exists(tempPath))
        {
            File.Delete(tempPath);
            // Yields one frame after the delete, before the new file is created.
            await UniTask.Yield(PlayerLoopTiming.Update);
        }

        Debug.Log("Starting to fill up disk. Press again to cancel. Path: " + tempPath);
        SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
        await UniTask.Delay(TimeSpan.FromSeconds(5), false, PlayerLoopTiming.Update);

        StreamWriter writer = new StreamWriter(tempPath);
        try
        {
            var data = Encoding.UTF8.GetString(new byte[20 * 1024 * 1024]); // ~20MB chunks written
            int i = 0;

            while (!token.IsCancellationRequested)
            {
                writer.Write(data);
                // Flushing after each chunk writes it through at once, so running out of space
                // raises the IOException inside this loop and is logged by the catch.
                writer.Flush();
                // Counts chunks, each taken as 20 MB, so the third write logs "Written: 60MB".
                Debug.Log($"Written: {++i * 20}MB");

                // One chunk per frame keeps the game responsive and lets a second press's
                // cancellation be seen between writes.
                await UniTask.Yield(PlayerLoopTiming.Update);
            }

            Debug.Log("Cancelled filling up disk. Be sure to remove this file: " + tempPath);
        }
        catch (IOException ex)
        {
            // HResult is printed in hexadecimal next to the exception type and message.
            Debug.LogError($"{ex.GetType().Name}: {ex.Message}{Environment.NewLine}HResult: {ex.HResult:X}");
        }
        finally
        {
            writer?.Dispose();
        }
    }

    [Category("Cheats - utility")]
    public void ForceCrash()
    {
        // Runs through a coroutine so the crash happens on a later frame rather than inside the
        // panel's button handler.
        MainThreadDispatcher.StartCoroutine(CrashCoroutine());
    }

    [Category("Cheats - utility")]
    public void PrintAppIdentifier()
    {
        Debug.Log($"{Application.identifier}");
        Debug.Log($"{Application.version}");
    }

    IEnumerator CrashCoroutine()
    {
        Debug.Log("Crashing..");
        // Waiting one frame gives the "Crashing.." log line a chance to be handled before the
        // crash.
        yield return null;

        // Ends the process through Unity's ForceCrash with the AccessViolation category.
        UnityEngine.Diagnostics.Utils.ForceCrash(UnityEngine.Diagnostics.ForcedCrashCategory.AccessViolation);
    }
    #endregion

    #region Save

    [Category("Cheats - save")]
    public void ForceSave()
    {
        if (!MetaManager.Initialized)
            return;

        Meta.Instance.ForceSave();
        Debug.Log("Force saved the game!");
    }

    [Category("Cheats - utility")]
    public void ListLoadingElements()
    {
        // FindObjectsOfType returns only components on active objects. A component that is both
        // loading and unloading is logged once for each.
        var elements = GameObject.FindObjectsOfType<UnityEngine.Component>();

        for (int i = 0; i < elements.Length; i++)
        {
            UnityEngine.Component comp = elements[i];

            if (elements[i] is ISceneLoadingElement loadingElem &&
                loadingElem.IsLoading())
            {
                // Logs the component's transform path and assembly-qualified type name, so the
                // same type in different places can be told apart.
                Debug.Log($"Loading element: {comp.transform.GetPath()} ({comp.GetType().AssemblyQualifiedName})");
            }

            if (elements[i] is ISceneUnloadingElement unloadingElem &&
                unloadingElem.IsUnloading())
            {
                Debug.Log($"Unloading element: {comp.transform.GetPath()} ({comp.GetType().AssemblyQualifiedName})");
            }
        }
    }

    [Category("Cheats - save")]
    public void ResetSave()
    {
        // Deletes the whole save directory recursively. Any exception, for example from a missing
        // directory, is ignored, so clearing PlayerPrefs and FingersScript still runs.
        try
        {
            System.IO.Directory.Delete(MetaLocalSaveWriter.SaveDir, true);
        }
        catch (Exception e)
        {
        }

        PlayerPrefs.DeleteAll();
        FingersScript.Clear();
    }

    #endregion

    #region Popup windows tests

    /// <summary>
    /// Static and starting at -1, so the pre-increment below makes the first press use checkpoint
    /// 0.
    /// </summary>
    static int m_notificationCheckpointIndex = -1;

    [Category("Cheats - windows")]
    public void OpenNotificationWindow()
    {
        NotificationWindowContext context = null;
        if (MetaManager.Initialized)
        {
            var checkpoints = Meta.Instance.FindObjects<NotificationPermissionCheckpoint>();
            if (checkpoints != null &&
                checkpoints.Length > 0)
            {
                // Each press steps to the next checkpoint with wrap-around. With 3 checkpoints the
                // presses use 0, 1, 2, 0 and so on.
                var checkpoint = checkpoints[++m_notificationCheckpointIndex % checkpoints.Length];
                context = new NotificationWindowContext(checkpoint.Header, checkpoint.Content);
            }
        }

        // The window is opened even when context is null, which happens when meta is not
        // initialised or there are no checkpoints.
        WindowManager.Instance.OpenWindow<MetaWindow_Notifications>(context);
        SRDebug.Instance.HideDebugPanel();
    }

    [Category("Cheats - windows")]
    public void OpenRateUsWindow()
    {
        WindowManager.Instance.OpenWindow<MetaWindow_EnjoyGame>();
        SRDebug.Instance.HideDebugPanel();
    }

    /// <summary>
    /// Starts at -1 so the first press suggests the first power-up in the ordered list.
    /// </summary>
    static int m_powerUpIndex = -1;
    [Category("Cheats - windows")]
    public void OpenPowerUpSuggestWindow()
    {
        var powerUps = MetaControllers.Instance
            .Get<PowerUpsController>()
            .Select(ctrl => ctrl.GetObject())
            .ToList();

        if (!powerUps.Any())
        {
            Debug.LogError("No power ups!");
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, inputFocus: true);
            return;
        }

        // Ordering by a bool puts false first, so non-tool power-ups come before MetaTool ones.
        // Each set is then sorted by display name.
        var orderedPowerUps = powerUps
            .OrderBy(p => p is MetaModel.MetaTool)
            .ThenBy(p => p.DisplayName)
            .ToList();

        // Rotates through the ordered list one press at a time. With 4 power-ups, the fifth press
        // returns to the first.
        var toolSuggest = orderedPowerUps[++m_powerUpIndex % orderedPowerUps.Count];
        WindowManager.Instance.OpenWindow<MetaWindow_SuggestBooster>(toolSuggest);
        SRDebug.Instance.HideDebugPanel();
    }

    #endregion

    /// <summary>
    /// Holds the minimum and maximum of a numeric option, given in that order to the constructor.
    /// m_levelNumber uses it with 1 and 400.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : Attribute
    {
        public readonly double Max;
        public readonly double Min;

        public NumberRangeAttribute(double min, double max)
        {
            this.Min = min;
            this.Max = max;
        }
    }

    /// <summary>
    /// Holds the step for a numeric option. m_levelNumber uses a step of 1.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : Attribute
    {
        public readonly double Increment;

        public IncrementAttribute(double increment)
        {
            this.Increment = increment;
        }
    }

    /// <summary>
    /// Holds an ordering value for a property or method. This class uses values from -1 to 2 to
    /// place the time and explore options.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class SortAttribute : Attribute
    {
        public readonly int SortPriority;

        public SortAttribute(int priority)
        {
            this.SortPriority = priority;
        }
    }

    /// <summary>
    /// Inside SROptions, [DisplayName] resolves to this nested type rather than
    /// System.ComponentModel.DisplayNameAttribute, because C# finds a nested type before names
    /// brought in by using directives. Name holds the label text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public readonly string Name;

        public DisplayNameAttribute(string name)
        {
            this.Name = name;
        }
    }
}
