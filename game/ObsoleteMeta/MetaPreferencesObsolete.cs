/*
 * Obsolete meta-layer preferences object. It holds designer-set tuning values and colours, plus
 * [MetaData] player state: name, win and loss streaks, monetization flag, launch time and last
 * finished quest. MetaStaticAwake finds the single instance through MetaManager and publishes it
 * as Instance. MetaStart then hooks level win and loss events, rolls the launch time forward and
 * registers a QuestState dependency for each quest. The matching removals are queued and run in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.LocaleSystem;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using Utils;

namespace ObsoleteMeta {
[Obsolete]
public class MetaPreferencesObsolete : MetaObject, NameObject
{
	[HeaderAttribute("Global settings")]
	[SerializeField] int m_suggestionLossCount = 3;
	[SerializeField] int m_suggestionLivesCount = 1;
    [SerializeField] LocaleString m_defaultPlayerName;
    [MetaData] string m_playerName;
    [MetaData] bool m_enjoyGameWindowAllow = true;
    [SerializeField] Color m_colorPresetPlayer;
    [SerializeField] Color m_colorPresetDragon;
    [SerializeField] Color m_colorPresetFunctionality;

    public static MetaPreferencesObsolete Instance { get; private set; }
    public static readonly TimeSpan MinimumTimeBetweenSessions = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Holds one removal action for each dependency registered in MetaStart; OnDestroy runs them
    /// all and clears the list.
    /// </summary>
    List<System.Action> m_cleanupCallbacks = new List<System.Action>();

    public int SuggestionLossCount { get { return m_suggestionLossCount; } }
    public int SuggestionLivesCount { get { return m_suggestionLivesCount; } }

    public string ObjectName
    {
        // Falls back to the localized default only when no name is stored. An empty string is
        // returned as is, though HasPlayerName treats it as no name.
        get { return m_playerName ?? (string)m_defaultPlayerName; }
        set { m_playerName = value; }
    }
    public bool HasPlayerName { get { return !string.IsNullOrEmpty(m_playerName); } }


    /// <summary>
    /// Unity returns eight hex digits (RRGGBBAA) without a leading '#'.
    /// </summary>
    public string ColorPresetPlayer { get { return ColorUtility.ToHtmlStringRGBA(m_colorPresetPlayer); } }
    public string ColorPresetDragon { get { return ColorUtility.ToHtmlStringRGBA(m_colorPresetDragon); } }
    public string ColorPresetFunctionality { get { return ColorUtility.ToHtmlStringRGBA(m_colorPresetFunctionality); } }

    public bool IsUserEngaged
    {
        get { return m_isUserEngaged; }
        set { m_isUserEngaged = value; }
    }

    [MetaData] bool m_isUserEngaged;
    [MetaData] MetaQuest m_lastFinishedQuest;
    [MetaData] int m_levelsLostInSeries;
    [MetaData] int m_levelsWonInSeries;
    [MetaData] bool m_everMonetized;
    /// <summary>
    /// Stays -1 until MetaStart first records a launch.
    /// </summary>
    [MetaData] long m_launchTime = -1;
    [MetaData] DateTime? m_lastLoginDate;

    public event Action QuestFinished;

    public MetaQuest LastFinishedQuest
    {
        get { return m_lastFinishedQuest; }
        set { m_lastFinishedQuest = value; }
    }

    public int LevelsLostInSeries
    {
        get { return m_levelsLostInSeries; }
        set { m_levelsLostInSeries = value; }
    }

    public int LevelsWonInSeries
    {
        get { return m_levelsWonInSeries; }
        set { m_levelsWonInSeries = value; }
    }

    public bool EverMonetized { get { return m_everMonetized; } }
    public bool MonetizedInThisSession { get; private set; }

    public long LaunchTime { get { return m_launchTime; } }
    public long LastLaunchTime { get; private set; }

    public DateTime? LastLoginDate
    {
        get { return m_lastLoginDate; }
        set { m_lastLoginDate = value; }
    }

    public bool EnjoyGameWindowAllow
    {
        get { return m_enjoyGameWindowAllow; }
        set { m_enjoyGameWindowAllow = value; }
    }

    protected static void MetaStaticAwake()
    {
        var allSaves = AM.Singleton<MetaManager>.EarlyInstance.FindObjects<MetaPreferencesObsolete>();

        // More than one instance throws; none leaves Instance null.
        if (allSaves.Length > 1)
            throw new ArgumentException(string.Format("Found {0} MetaPreferences objects!", allSaves.Length));

        Instance = allSaves.FirstOrDefault();
    }

    protected void MetaStart()
    {
        var manager = AM.Singleton<MetaManager>.EarlyInstance;

        MetaMatch3Level.LevelWon += OnLevelWon;
        MetaMatch3Level.LevelLost += OnLevelLost;

        // Saves the previous launch in LastLaunchTime before overwriting it with the current UTC
        // seconds.
        LastLaunchTime = m_launchTime;
        m_launchTime = AM.Singleton<MetaTimeManager>.Instance.utcNow.TotalSeconds();
        foreach (var quest in manager.FindObjects<MetaQuest>())
        {
            var capturedQuest = quest;

            // The same callback instance is used for both registration and removal, so the removal
            // lambda unregisters exactly this dependency.
            Action callback = () => { OnQuestChanged(capturedQuest); };
            MetaDispatcher.AddObjectPropertyDependency(quest, MetaProperties.QuestState, callback);
            m_cleanupCallbacks.Add(() => { MetaDispatcher.RemObjectPropertyDependency(capturedQuest, MetaProperties.QuestState, callback); });
        }
    }

    public void SaveIAPInfo()
    {
        // Only the first payment sets the persistent flag; the session flag is set on every call.
        if (!m_everMonetized)
            OnFirstPayment();
        MonetizedInThisSession = true;
    }

    void OnDestroy()
    {
        foreach (var action in m_cleanupCallbacks)
            action();
        m_cleanupCallbacks.Clear();
    }

    void OnLevelWon(MetaMatch3Level level)
    {
        // A win resets the loss streak. With 2 wins and 0 losses, a loss makes it 0 wins and 1
        // loss.
        LevelsLostInSeries = 0;
        LevelsWonInSeries++;
    }

    void OnLevelLost(MetaMatch3Level level)
    {
        LevelsWonInSeries = 0;
        LevelsLostInSeries++;
    }

    void OnQuestChanged(MetaQuest quest)
    {
        if (quest == null)
            return;

        if(quest.State == MetaQuest.QuestState.Finished)
        {
                // Stores the quest on Instance, then raises QuestFinished on this object.
                Instance.LastFinishedQuest = quest;
                QuestFinished?.Invoke();
        }
    }

    void OnFirstPayment() { m_everMonetized = true; }
}
}
