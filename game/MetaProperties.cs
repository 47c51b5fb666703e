/*
 * Holds the shared typed keys through which meta objects read and write their values, such as
 * MetaCamera storing its position under CameraPosition. Each key is a static readonly
 * MetaProperty<T> built from a name string, usually via nameof, so the name follows the field
 * name. A few keys use explicit literals instead, and QuestGroupState and QuestState both carry
 * the name "State" with different value types.
 */
using AM.LazySystem;
using AM.MetaSystem;
using UnityEngine;

public static class MetaProperties
{
	#region Predefined Properties

	// Special

	public static readonly MetaProperty<int> Dummy = new MetaProperty<int>(nameof(Dummy));

	/// <summary>
	/// Because nameof is used, renaming a field here also changes the name string its key is
	/// created with.
	/// </summary>
	public static readonly MetaProperty<int> Count = new MetaProperty<int>(nameof(Count));

	/// <summary>
	/// Value is a plain int, while Limit is int?, so a limit can be null as distinct from zero.
	/// </summary>
	public static readonly MetaProperty<int>           Value = new MetaProperty<int>(nameof(Value));
	public static readonly MetaProperty<int?>          Limit = new MetaProperty<int?>(nameof(Limit));
	/// <summary>
	/// Icon, RewardIcon and GlowIcon are typed as LazySprite from the lazy-loading system rather
	/// than as Unity sprites.
	/// </summary>
	public static readonly MetaProperty<LazySprite>    Icon  = new MetaProperty<LazySprite>(nameof(Icon));

	// Visuals

	public static readonly MetaProperty<LazySprite>     RewardIcon = new MetaProperty<LazySprite>(nameof(RewardIcon));
	public static readonly MetaProperty<LazySprite>     GlowIcon   = new MetaProperty<LazySprite>(nameof(GlowIcon));
	/// <summary>
	/// DisplayName, ObjectName and Description are separate string keys, each named after its
	/// field.
	/// </summary>
	public static readonly MetaProperty<string>         DisplayName = new MetaProperty<string>(nameof(DisplayName));
	public static readonly MetaProperty<string>         ObjectName  = new MetaProperty<string>(nameof(ObjectName));
	public static readonly MetaProperty<string>         Description = new MetaProperty<string>(nameof(Description));

	// Status

	public static readonly MetaProperty<bool>                             Locked              = new MetaProperty<bool>(nameof(Locked));
	/// <summary>
	/// Finished, Active, EverPurchased and BonusActivated are boolean flags keyed under their field
	/// names, like Locked above.
	/// </summary>
	public static readonly MetaProperty<bool>                             Finished            = new MetaProperty<bool>(nameof(Finished));
	public static readonly MetaProperty<bool>                             Active              = new MetaProperty<bool>(nameof(Active));
	public static readonly MetaProperty<bool>                             EverPurchased       = new MetaProperty<bool>(nameof(EverPurchased));
	public static readonly MetaProperty<bool>                             BonusActivated      = new MetaProperty<bool>(nameof(BonusActivated));
	/// <summary>
	/// Typed by the nested State of MetaCrystalBallAd, so values of other state types cannot be
	/// stored under this key.
	/// </summary>
	public static readonly MetaProperty<MetaCrystalBallAd.State>          CrystalBallState    = new MetaProperty<MetaCrystalBallAd.State>(nameof(CrystalBallState));
	public static readonly MetaProperty<int>                              TodayUsage          = new MetaProperty<int>(nameof(TodayUsage));
	public static readonly MetaProperty<string>                           ValueText           = new MetaProperty<string>(nameof(ValueText));
	/// <summary>
	/// NextRefillTime and UnlimitedEnergyEndTime are nullable, so a null time is a valid value.
	/// </summary>
	public static readonly MetaProperty<System.DateTime?>                 NextRefillTime      = new MetaProperty<System.DateTime?>(nameof(NextRefillTime));
	public static readonly MetaProperty<System.DateTime?>                 UnlimitedEnergyEndTime = new MetaProperty<System.DateTime?>(nameof(UnlimitedEnergyEndTime));
	public static readonly MetaProperty<string>                           PriceText           = new MetaProperty<string>(nameof(PriceText));
	/// <summary>
	/// Registered as "PriceCurrencyText", not as the field name, so anything looking it up by name
	/// must use that literal.
	/// </summary>
	public static readonly MetaProperty<string>                           CurrencyText        = new MetaProperty<string>("PriceCurrencyText");
	/// <summary>
	/// SelectedVariant and HighlightedVariant share the MetaDecorationVariant value type but are
	/// distinct keys by name.
	/// </summary>
	public static readonly MetaProperty<MetaModel.MetaDecorationVariant>  SelectedVariant     = new MetaProperty<MetaModel.MetaDecorationVariant>(nameof(SelectedVariant));
	public static readonly MetaProperty<MetaModel.MetaDecorationVariant>  HighlightedVariant  = new MetaProperty<MetaModel.MetaDecorationVariant>(nameof(HighlightedVariant));
	public static readonly MetaProperty<MetaModel.MetaDecoration.State>   DecorationState     = new MetaProperty<MetaModel.MetaDecoration.State>(nameof(DecorationState));

	// Quests

	public static readonly MetaProperty<ProductionModeType>   ProductionMode       = new MetaProperty<ProductionModeType>(nameof(ProductionMode));
	/// <summary>
	/// Named "State" rather than its field name; QuestState below uses the same name with a
	/// different type parameter.
	/// </summary>
	public static readonly MetaProperty<MetaModel.MetaQuestGroup.QuestGroupState> QuestGroupState = new MetaProperty<MetaModel.MetaQuestGroup.QuestGroupState>("State");
	public static readonly MetaProperty<float>                                    QuestProgress   = new MetaProperty<float>(nameof(QuestProgress));
	/// <summary>
	/// Same "State" name as QuestGroupState, distinguished only by its MetaQuest.QuestState type.
	/// </summary>
	public static readonly MetaProperty<MetaModel.MetaQuest.QuestState>           QuestState      = new MetaProperty<MetaModel.MetaQuest.QuestState>("State");

	// Level

	public static readonly MetaProperty<int>                 LevelTries   = new MetaProperty<int>("Tries");

	public static readonly MetaProperty<MetaModel.MetaNPCSkin>          SelectedSkin            = new MetaProperty<MetaModel.MetaNPCSkin>(nameof(SelectedSkin));
	public static readonly MetaProperty<MetaModel.CollectionState>      MyCollectionState       = new MetaProperty<MetaModel.CollectionState>(nameof(MyCollectionState));
	/// <summary>
	/// NextRenewTime is nullable, unlike NextDailyRenewTime below, which is a plain DateTime and
	/// cannot hold null.
	/// </summary>
	public static readonly MetaProperty<System.DateTime?> NextRenewTime  = new MetaProperty<System.DateTime?>(nameof(NextRenewTime));
	public static readonly MetaProperty<int>                 DailyAttempts  = new MetaProperty<int>(nameof(DailyAttempts));
	public static readonly MetaProperty<System.DateTime>     NextDailyRenewTime = new MetaProperty<System.DateTime>(nameof(NextDailyRenewTime));
	public static readonly MetaProperty<bool>                EverSelected       = new MetaProperty<bool>(nameof(EverSelected));
	public static readonly MetaProperty<bool>                Selected           = new MetaProperty<bool>(nameof(Selected));
	public static readonly MetaProperty<bool>                EverUsed           = new MetaProperty<bool>(nameof(EverUsed));
	public static readonly MetaProperty<bool>                Available          = new MetaProperty<bool>(nameof(Available));
	public static readonly MetaProperty<bool>                IsFree             = new MetaProperty<bool>(nameof(IsFree));
	/// <summary>
	/// MetaCamera writes its position here as a three-element array of x, y and z.
	/// </summary>
	public static readonly MetaProperty<float[]>             CameraPosition     = new MetaProperty<float[]>(nameof(CameraPosition));
	/// <summary>
	/// ConsecutiveLoses, LevelsLostInSeries and LevelsWonInSeries are int counters under their own
	/// field names.
	/// </summary>
	public static readonly MetaProperty<int>                 ConsecutiveLoses   = new MetaProperty<int>(nameof(ConsecutiveLoses));
	public static readonly MetaProperty<bool>                SuggestedBooster   = new MetaProperty<bool>(nameof(SuggestedBooster));
	public static readonly MetaProperty<System.DateTime?>    EndDate            = new MetaProperty<System.DateTime?>(nameof(EndDate));
	public static readonly MetaProperty<int>                 LevelsLostInSeries = new MetaProperty<int>(nameof(LevelsLostInSeries));
	public static readonly MetaProperty<int>                 LevelsWonInSeries  = new MetaProperty<int>(nameof(LevelsWonInSeries));
	/// <summary>
	/// Typed by the nested Status of MetaTLE.
	/// </summary>
	public static readonly MetaProperty<MetaTLE.Status>      CurrentStatus      = new MetaProperty<MetaTLE.Status>(nameof(CurrentStatus));
	public static readonly MetaProperty<bool>                IsTutorialFinished = new MetaProperty<bool>(nameof(IsTutorialFinished));

	/// <summary>
	/// DailyChallengeState and ChestState use their field names, unlike the quest keys that share
	/// "State".
	/// </summary>
	public static readonly MetaProperty<MetaModel.MetaDailyChallenge.State>       DailyChallengeState = new MetaProperty<MetaModel.MetaDailyChallenge.State>(nameof(DailyChallengeState));

	public static readonly MetaProperty<MetaModel.MetaRandomContentChest.State>   ChestState = new MetaProperty<MetaModel.MetaRandomContentChest.State>(nameof(ChestState));

	/// <summary>
	/// IAPPurchaseCount is an int count; ConditionsSatisfied is a boolean flag.
	/// </summary>
	public static readonly MetaProperty<int>                                      IAPPurchaseCount      = new MetaProperty<int>(nameof(IAPPurchaseCount));
	public static readonly MetaProperty<bool>                                     ConditionsSatisfied   = new MetaProperty<bool>(nameof(ConditionsSatisfied));

	#endregion
}
