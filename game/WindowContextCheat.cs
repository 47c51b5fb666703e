using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.MetaSystem;
using LandaBex;

/// <summary>
/// The windows that the cheat window can open on its own, each with a context made from the
/// current meta state (null where the window needs none).
/// </summary>
public static class WindowContextCheat
{
    private static readonly Dictionary<Type, Func<object>> s_contexts = new Dictionary<Type, Func<object>>
    {
        { typeof(MetaWindow_ContentFinishedInformation), null },
        { typeof(MetaWindow_CrystalBall), null },
        { typeof(MetaWindow_DailyChallengeFinished), null },
        { typeof(MetaWindow_DailyChallengeInfo), null },
        { typeof(MetaWindow_DailyChallengeReminder), null },
        { typeof(MetaWindow_DailyReward), null },
        { typeof(MetaWindow_DChLives), null },
        { typeof(MetaWindow_DragonbankInfo), null },
        { typeof(MetaWindow_DragonsCollection), null },
        { typeof(MetaWindow_EnjoyGame), null },
        { typeof(MetaWindow_Language), null },
        { typeof(MetaWindow_MainLoop), null },
        { typeof(MetaWindow_NoMoreLives), null },
        { typeof(MetaWindow_NotEnoughFlames), null },
        { typeof(MetaWindow_PiggyBank), null },
        { typeof(MetaWindow_Privacy), null },
        { typeof(MetaWindow_Quest), null },
        { typeof(MetaWindow_QuitGame), null },
        { typeof(MetaWindow_Settings), null },
        { typeof(MetaWindow_Shop), null },
        { typeof(MetaWindow_TLECake), null },
        { typeof(MetaWindow_LevelExplore), () => MetaLevelPath.MainPath != null ? MetaLevelPath.MainPath.CurrLevel : null },
        { typeof(MetaWindow_Lottery), () => LotteryContext() },
    };

    public static IEnumerable<Type> ImplementedWindows
    {
        get { return s_contexts.Keys; }
    }

    /// <summary>
    /// The context to open the window with; null for a window that needs none or is not listed.
    /// </summary>
    public static object GetContext(Type windowType)
    {
        Func<object> context;
        if (!s_contexts.TryGetValue(windowType, out context) || context == null)
        {
            return null;
        }
        return context();
    }

    private static object LotteryContext()
    {
        if (!Singleton<MetaManager>.Initialized)
        {
            return null;
        }

        var configuration = Singleton<MetaManager>.Instance.FindObjects<MetaLotteryConfiguration>().FirstOrDefault();
        return configuration != null ? new LotteryWindowContext(configuration) : null;
    }
}
