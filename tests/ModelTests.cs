/*
 * Runs the game's meta model, through its own Meta component, on the shipped data: ModelDataTests
 * on the whole "Assets/Resources/Meta" path and ModelRulesTests on the base set only. ModelTest
 * registers a Start scene builder that reads the path stored in s_metaPath. StartModel waits for
 * Meta, creates the four controllers by touching their EarlyInstance and waits until all of them
 * are initialized. Find, TimeTravel and Buy then drive the model. The asserted numbers, such as
 * 500 starting coins, 5 lives, a 30-minute refill and a 300-coin hammer refill, are the data's
 * values, so the rule tests build on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AM.MetaSystem;
using MetaModel;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The meta model on the game's base data set (game/Resources/Meta/Base): the start scene holds the game's Meta with
	/// its resources bucket on "Assets/Resources/Meta" and the local save reader and writer; the model's controllers
	/// (MetaControllers, ProductsController, MetaQuestsController, PiggyBankController) are the singletons the game
	/// makes on first use.
	/// </summary>
	public abstract class ModelTest : EngineTest
	{
		/// <summary>Where the bucket reads the meta objects: the game's path holds every data set; the rules' tests read the base set alone.</summary>
		static string s_metaPath;

		/// <summary>
		/// Rule tests keep the base set by default, and ModelDataTests passes the parent folder
		/// instead.
		/// </summary>
		protected ModelTest(string metaPath = "Assets/Resources/Meta/Base")
		{
			// Static because BuildStartScene is a parameterless static callback. The constructor
			// must store the path before EngineLoop.Reset builds the scene, and each new test
			// object overwrites it.
			s_metaPath = metaPath;
			// Billing is reset both here and in Dispose, so store products and PaymentsSucceed
			// from one test do not carry into the next.
			Billing.Reset();
			SceneManager.SetBuildScenes("Start");
			SceneManager.SetSceneBuilder("Start", BuildStartScene);
			EngineLoop.Reset();
		}

		public override void Dispose()
		{
			// TimeTravel adds to the cheat offset, so the offset is zeroed here. This happens only
			// when the time manager is initialized, so Dispose never relies on an instance that
			// was not set up.
			if (MetaTimeManager.Initialized) MetaTimeManager.Instance.cheatOffset = TimeSpan.Zero;
			SceneManager.SetSceneBuilder("Start", null);
			Billing.Reset();
			base.Dispose();
			Resources.Clear();
		}


		static void BuildStartScene()
		{
			var meta = new GameObject("Meta");
			meta.SetActive(false);
			JsonUtility.FromJsonOverwrite("{\"m_resourcesPath\": \"" + s_metaPath + "\"}", meta.AddComponent<MetaResourcesBucket>());
			meta.AddComponent<MetaLocalSaveReader>();
			meta.AddComponent<MetaLocalSaveWriter>();
			meta.AddComponent<Meta>();
			meta.SetActive(true);
		}

		/// <summary>The meta data loaded and the model's controllers initialized on it.</summary>
		protected static void StartModel()
		{
			Assert.True(RunUntil(() => Meta.Initialized));
			// Each discard reads EarlyInstance only to create that controller.
			_ = MetaControllers.EarlyInstance;
			_ = ProductsController.EarlyInstance;
			_ = MetaQuestsController.EarlyInstance;
			_ = PiggyBankController.EarlyInstance;
			Assert.True(RunUntil(() => MetaControllers.Initialized && ProductsController.Initialized && MetaQuestsController.Initialized && PiggyBankController.Initialized));
		}

		protected static T Find<T>(string metaID) where T : MetaObject
		{
			return Meta.Instance.FindObjects<T>().Single(o => o.MetaID == metaID);
		}

		protected static MetaControllers Controllers => MetaControllers.Instance;

		/// <summary>Moves the game's clock on (MetaTimeManager's cheat offset) and runs a frame.</summary>
		protected static void TimeTravel(TimeSpan by)
		{
			// Adds to any earlier offset, so repeated calls accumulate. The frame that follows
			// lets time-driven listeners see the new clock.
			MetaTimeManager.Instance.cheatOffset += by;
			EngineLoop.RunFrames(1);
		}

		/// <summary>Buys a product as the shop does and returns the states the purchase went through.</summary>
		protected static List<PurchaseMessage.PurchaseState> Buy(MetaProduct product)
		{
			var states = new List<PurchaseMessage.PurchaseState>();
			// The subscription covers only this product and is disposed as soon as Purchase
			// returns. States emitted later, for example by a store completing a payment, are
			// therefore not collected; the special offer test relies on this when Buy returns only
			// Performed.
			using (ProductsController.Instance.OnPurchaseAsObservable().Where(m => m.Product == product).Subscribe(m => states.Add(m.State)))
				ProductsController.Instance.Purchase(product);
			return states;
		}
	}

	public class ModelDataTests : ModelTest
	{
		public ModelDataTests() : base("Assets/Resources/Meta") { }

		[Fact]
		public void BaseData_Loads_WithTheObjectsTheGameLooksFor()
		{
			StartModel();

			// The whole data set starts the player at 500 coins, no flames and 5 lives, which is
			// also the cap.
			Assert.Equal(500, Controllers.Coins.Count());
			Assert.Equal(0, Controllers.Flames.Count());
			Assert.Equal(5, Controllers.Lives.Count());
			Assert.True(Controllers.Lives.MaxCapacityReached());
			Assert.Equal(new[] { MetaResourceType.DoubleFlies, MetaResourceType.BombAndLine, MetaResourceType.Cameleon },
				Controllers.Get<BoostersController>().Select(c => c.Type).OrderBy(t => t));
			Assert.Equal(new[] { MetaResourceType.Parrot, MetaResourceType.Shuffle }, Controllers.Get<ToolsController>().Select(c => c.Type).OrderBy(t => t));

			var hammer = Find<MetaTool>("PU_Parrot");
			// The hammer's refill bundle contains the hammer itself and is paid in coins.
			Assert.Same(hammer, hammer.RefillBundle.Content.Single().ValueObject);
			Assert.Equal(Controllers.Coins.GetObject(), hammer.RefillBundle.CostResource);

			var path = MetaLevelPath.MainPath;
			// The main path holds three levels and starts on the first. BombAndLine unlocks at
			// level 3, so it starts locked.
			Assert.Equal(new[] { "L_00001", "L_00002", "L_00003" }, path.Levels.Select(l => l.MetaID));
			Assert.Equal(1, path.CurrLevelNumber);
			Assert.Equal(3, Find<MetaBooster>("PU_BombAndLine").UnlockOnLevel);
			Assert.True(Find<MetaBooster>("PU_BombAndLine").Locked);
			Assert.NotNull(MetaPreferences.Instance);
			Assert.Equal(1.5f, MetaPreferences.Instance.GetGoldMultiplier(MetaMatch3LevelDifficulty.Hard));

			var group = Find<MetaQuestGroup>("GardenQuests");
			// The garden group starts with its first quest pending and the second not started, and
			// every quest in the group is registered with the quests controller.
			Assert.Equal(new[] { MetaQuest.QuestState.Pending, MetaQuest.QuestState.NotStarted }, group.QuestsList.Select(q => q.State));
			Assert.Equal(MetaQuestGroup.QuestGroupState.QuestsActive, group.State);
			Assert.Subset(new HashSet<MetaQuest>(MetaQuestsController.Instance.Quests), new HashSet<MetaQuest>(group.QuestsList));

			var piggy = PiggyBankController.Instance.Object;
			Assert.Equal(300, piggy.MaxCapacity);
			// The piggy bank holds up to 300, and a Fish orb is worth 5.
			Assert.Equal(5, piggy.PayTableDictionary[M3_SpecialOrbType.Fish]);
			Assert.Equal("piggy_bank_stage1", piggy.Stages.Single().ProductID);
			Assert.Equal(MetaOffer.OfferType.SpecialOffer, Find<MetaSpecialOffer>("StarterPack").Type);
		}
	}

	public class ModelRulesTests : ModelTest
	{
		[Fact]
		public void Lives_TakenToNone_RefuseMore_AndRefillOnePerPeriodUpToTheCap()
		{
			StartModel();
			var lives = Controllers.Lives;
			var model = lives.GetObject();

			// Takes all 5 lives. The first refill is then about 1800 seconds away, so the period
			// is 30 minutes.
			Assert.True(lives.Take(5));
			Assert.Equal(0, lives.Count());
			var firstRefill = model.NextRefillTime.Value;
			Assert.InRange((firstRefill - MetaTimeManager.Instance.utcNow).TotalSeconds, 1790, 1800);
			// Taking at zero fails and leaves the count unchanged.
			Assert.False(lives.Take(1));
			Assert.Equal(0, lives.Count());

			// 31 minutes covers one period. The next refill lands exactly 30 minutes after the
			// first one, not 30 minutes after now, so refills keep their schedule. Sixty more
			// frames add nothing.
			TimeTravel(TimeSpan.FromMinutes(31));
			Assert.True(RunUntil(() => lives.Count() == 1, 90));
			Assert.Equal(firstRefill.AddMinutes(30), model.NextRefillTime);
			EngineLoop.RunFrames(60);
			Assert.Equal(1, lives.Count());

			// Five hours covers the four missing lives (4 × 30 min). The count stops at the cap of
			// 5 and no refill is scheduled.
			TimeTravel(TimeSpan.FromHours(5));
			Assert.True(RunUntil(() => lives.Count() == 5, 90));
			Assert.Null(model.NextRefillTime);
			Assert.True(lives.MaxCapacityReached());
			// Add(0) reports false. Add(2) at the cap reports true but the count stays at 5.
			Assert.False(lives.Add(0));
			Assert.True(lives.Add(2));
			Assert.Equal(5, lives.Count());
		}

		[Fact]
		public void Lives_KeepRefillingWhileTheGameIsClosed()
		{
			StartModel();
			// Takes 3 of 5 lives, leaving 2. The save and soft restart check that refill time is
			// kept while the game is closed.
			Assert.True(Controllers.Lives.Take(3));
			Meta.Instance.RequestSave();
			AM.App.Restart("test", AM.RestartMode.Soft);
			Assert.True(RunUntil(() => AM.App.RestartMode == AM.RestartMode.None && Meta.Initialized));

			// 65 minutes is two 30-minute periods plus 5 minutes: 2 + 2 gives 4 lives, and the
			// next refill is 30 − 5 = 25 minutes away.
			MetaTimeManager.Instance.cheatOffset = TimeSpan.FromMinutes(65);
			StartModel();
			Assert.True(RunUntil(() => Controllers.Lives.Count() == 4, 90));
			Assert.InRange((Controllers.Lives.GetObject().NextRefillTime.Value - MetaTimeManager.Instance.utcNow).TotalMinutes, 24.9, 25);
		}

		[Fact]
		public void UnlimitedLives_BoughtWithCoins_CostNothingToTake_UntilTheirHourIsOver()
		{
			StartModel();
			var lives = Controllers.Lives;
			// 500 + 1000 = 1500 coins. The unlimited-lives product leaves 0, so it costs all 1500.
			Controllers.Coins.Add(1000);

			var states = Buy(Find<MetaProduct>("UnlimitedLives1h"));
			Assert.Equal(new[] { PurchaseMessage.PurchaseState.Performed, PurchaseMessage.PurchaseState.Succeeded }, states);
			Assert.Equal(0, Controllers.Coins.Count());
			Assert.True(lives.GetObject().UnlimitedEnergy);
			// While unlimited, Take succeeds without lowering the count from 5 and schedules no
			// refill.
			Assert.True(lives.Take(1));
			Assert.Equal(5, lives.Count());
			Assert.Null(lives.GetObject().NextRefillTime);

			// 61 minutes ends the one-hour window. The next Take then lowers lives to 4.
			TimeTravel(TimeSpan.FromMinutes(61));
			Assert.True(RunUntil(() => !lives.GetObject().UnlimitedEnergy, 90));
			Assert.True(lives.Take(1));
			Assert.Equal(4, lives.Count());
		}

		[Fact]
		public void Product_BoughtWithCoins_PaysItsCostAndGrantsItsContent_NotEnoughCoinsIsRefusedAndOpensTheShop()
		{
			StartModel();
			// Creates the window manager before buying, so the shop window opened on failure can
			// be found.
			_ = AM.WindowSystem.WindowManager.Instance;
			var refill = Find<MetaProduct>("HammerRefill");
			var hammer = Find<MetaTool>("PU_Parrot");

			// 500 − 300 = 200 coins, and the hammer count becomes 4.
			Assert.Equal(new[] { PurchaseMessage.PurchaseState.Performed, PurchaseMessage.PurchaseState.Succeeded }, Buy(refill));
			Assert.Equal(200, Controllers.Coins.Count());
			Assert.Equal(4, hammer.Count);
			Assert.True(refill.EverPurchased);

			// With 200 coins against a cost of 300, the purchase fails and nothing changes. The
			// shop opens for coins, with RequiredCount equal to the 300 cost.
			Assert.Equal(new[] { PurchaseMessage.PurchaseState.Performed, PurchaseMessage.PurchaseState.Failed }, Buy(refill));
			Assert.Equal(200, Controllers.Coins.Count());
			Assert.Equal(4, hammer.Count);
			var shop = AM.WindowSystem.WindowManager.Instance.GetOpenWindow<MetaWindow_Shop>();
			Assert.NotNull(shop);
			var context = Assert.IsType<ShopWindowContext>(shop.context);
			Assert.Same(Controllers.Coins.GetObject(), context.Resource);
			Assert.Equal(300, context.RequiredCount);
		}

		[Fact]
		public void LevelWins_PayTheirRewards_AndWinningTheLevelBeforeABoostersLevelUnlocksIt()
		{
			StartModel();
			var path = MetaLevelPath.MainPath;
			var bombAndLine = Find<MetaBooster>("PU_BombAndLine");

			// Winning level 1 moves to level 2 and pays 1 flame and 10 coins (500 to 510).
			// BombAndLine stays locked.
			Win(path.Levels[0]);
			Assert.Equal(2, path.CurrLevelNumber);
			Assert.True(bombAndLine.Locked);
			Assert.Equal(1, Controllers.Flames.Count());
			Assert.Equal(510, Controllers.Coins.Count());

			// Winning level 2 makes level 3 current, the booster's UnlockOnLevel, so it unlocks.
			// Two wins in a row give LevelsWonInSeries 2.
			Win(path.Levels[1]);
			Assert.Equal(3, path.CurrLevelNumber);
			Assert.False(bombAndLine.Locked);
			Assert.Equal(2, Controllers.Flames.Count());
			Assert.Equal(2, MetaPreferences.Instance.LevelsWonInSeries);
		}

		[Fact]
		public void Quest_PayAndStartNeedsItsFlames_ThenBuildsItsDecorationAndIsDone_AndFinishingItActivatesTheNext()
		{
			StartModel();
			_ = AM.WindowSystem.WindowManager.Instance;
			var group = Find<MetaQuestGroup>("GardenQuests");
			var fountainQuest = Find<MetaQuest>("Quest_CleanFountain");
			var benchQuest = Find<MetaQuest>("Quest_PlaceBench");
			// With no flames, no quest can start. PayAndStart keeps the quest Pending and opens
			// the not-enough-flames window.
			Assert.False(MetaQuestsController.Instance.CanPlayerStartAnyQuest());

			fountainQuest.PayAndStart();
			Assert.Equal(MetaQuest.QuestState.Pending, fountainQuest.State);
			Assert.NotNull(AM.WindowSystem.WindowManager.Instance.GetOpenWindow<MetaWindow_NotEnoughFlames>());

			// One flame is enough; starting spends it, leaving 0. The Fountain is built at once,
			// so the quest is Done, and the bench quest stays NotStarted until the fountain quest
			// is finished.
			Controllers.Flames.Add(1);
			Assert.True(MetaQuestsController.Instance.CanPlayerStartAnyQuest());
			fountainQuest.PayAndStart();
			Assert.Equal(0, Controllers.Flames.Count());
			Assert.Equal(MetaDecoration.State.Built, Find<MetaDecoration>("Fountain").DecorationState);
			Assert.Equal(MetaQuest.QuestState.Done, fountainQuest.State);
			Assert.Same(fountainQuest, MetaPreferences.Instance.LastFinishedQuest);
			Assert.Equal(MetaQuest.QuestState.NotStarted, benchQuest.State);

			fountainQuest.Finish();
			Assert.Equal(MetaQuest.QuestState.Pending, benchQuest.State);
			Assert.Equal(MetaQuestGroup.QuestGroupState.QuestsActive, group.State);
			// One of the group's two quests is finished, so Progress is 0.5.
			Assert.Equal(0.5f, group.Progress);
		}

		[Fact]
		public void Quest_WithItsDecorationOnTheMap_WorksUntilTheDecorationIsBuilt_AndTheLastQuestFinishesTheGroupForItsPrize()
		{
			StartModel();
			var group = Find<MetaQuestGroup>("GardenQuests");
			var fountainQuest = Find<MetaQuest>("Quest_CleanFountain");
			var benchQuest = Find<MetaQuest>("Quest_PlaceBench");
			var bench = Find<MetaDecoration>("Bench");
			// Three flames cover both quest starts.
			Controllers.Flames.Add(3);
			fountainQuest.PayAndStart();
			fountainQuest.Finish();

			// Marks one active view on the bench, so building does not complete at once. The quest
			// stays Working across frames until FinishBuilding.
			bench.ActiveViewsCount = 1;
			benchQuest.PayAndStart();
			Assert.Equal(MetaQuest.QuestState.Working, benchQuest.State);
			Assert.Equal(MetaDecoration.State.Building, bench.DecorationState);
			EngineLoop.RunFrames(2);
			Assert.Equal(MetaQuest.QuestState.Working, benchQuest.State);

			bench.FinishBuilding();
			Assert.Equal(MetaQuest.QuestState.Done, benchQuest.State);
			benchQuest.Finish();
			Assert.Equal(MetaQuestGroup.QuestGroupState.AllQuestsFinished, group.State);
			Assert.Equal(1f, group.Progress);

			// Finishing the group pays its prize: coins go from 500 to 600, and the group is no
			// longer active.
			group.Finish();
			Assert.Equal(MetaQuestGroup.QuestGroupState.Finished, group.State);
			Assert.Equal(600, Controllers.Coins.Count());
			Assert.False(group.IsActive);
		}

		[Fact]
		public void PiggyBank_FillsWithThePowerGoldOfTheOrbsCollectedInAWonLevel_UpToItsCapacity_AndItsStageUnlocksWhenFull()
		{
			StartModel();
			var piggy = PiggyBankController.Instance;
			var stage = piggy.Object.Stages.Single();
			Assert.Null(piggy.GetCurrentUnlockedStage());
			Assert.Same(stage, piggy.GetStageToUnlock());

			// Bomb 15 plus Fish 5, then Fish with DoubleFlies selected 10, make 30. Applying adds
			// them to PowerGold, which stays below the cap of 300.
			piggy.ResetCollectedPowerGold();
			piggy.Collect(M3_SpecialOrbType.Bomb);
			piggy.Collect(M3_SpecialOrbType.Fish);
			Find<MetaBooster>("PU_DoubleFlies").Selected = true;
			piggy.Collect(M3_SpecialOrbType.Fish);
			Assert.Equal(15 + 5 + 10, piggy.Object.CollectedPowerGold.Value);
			piggy.ApplyCollectedPowerGold();
			Assert.Equal(30, Controllers.PowerGold.Count());
			Assert.False(piggy.Object.IsFull);

			piggy.ResetCollectedPowerGold();
			piggy.Collect(100);
			// Resetting without applying moves the 100 to LostPowerGold and leaves PowerGold at
			// 30.
			piggy.ResetCollectedPowerGold();
			Assert.Equal(100, piggy.Object.LostPowerGold);
			Assert.Equal(30, Controllers.PowerGold.Count());

			// 30 + 290 = 320 is capped at 300 with an overflow of 20. The bank is full, and its
			// single stage becomes the unlocked one with none left to unlock.
			piggy.Collect(290);
			piggy.ApplyCollectedPowerGold();
			Assert.Equal(300, Controllers.PowerGold.Count());
			Assert.Equal(20, piggy.Object.Overflow);
			Assert.Equal(30, piggy.Object.LastClaimedPowerGold);
			Assert.True(piggy.Object.IsFull);
			Assert.Same(stage, piggy.GetCurrentUnlockedStage());
			Assert.Null(piggy.GetStageToUnlock());
			Assert.True(piggy.IsStageUnlocked(stage));
		}

		[Fact]
		public void SpecialOffer_IsShownInTheHudForItsDuration_AndBoughtInTheStoreItGrantsItsContentAndEnds()
		{
			// The store product and both offer prefabs are registered before the model starts.
			Billing.AddProduct("starter_pack", 1.99m, "EUR");
			Resources.AddPrefab("Offers/StarterPackHUD").AddComponent<MetaSpecialOfferHUDPrefab>();
			Resources.AddPrefab("Offers/StarterPackWindow");
			StartModel();
			new GameObject("MetaSpecialOfferManager").AddComponent<MetaSpecialOfferManager>();
			_ = IAPStoreListener.EarlyInstance;
			var offer = Find<MetaSpecialOffer>("StarterPack");
			var product = offer.IAPProducts.Single();
			Assert.True(RunUntil(() => MetaSpecialOfferManager.Initialized && product.Active));
			Assert.Equal(MetaOffer.OfferStatus.ReadyForActivation, offer.Status.Value);

			var slot = new GameObject("SpecialOfferSlot");
			slot.SetActive(false);
			var view = slot.AddComponent<MetaSpecialOfferHUDView>();
			var container = new GameObject("Container");
			container.transform.SetParent(slot.transform, false);
			// m_prefabContainer is private, so it is set by reflection while the slot is inactive,
			// before activation starts the view.
			typeof(MetaSpecialOfferHUDView).GetField("m_prefabContainer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(view, container);
			slot.SetActive(true);
			// Once the HUD view shows the offer, the offer is Active, with about 24 hours
			// remaining.
			Assert.True(RunUntil(() => view.GetObject() == offer, 10));
			Assert.Equal(MetaOffer.OfferStatus.Active, offer.Status.Value);
			Assert.InRange(offer.RemainingTime.Value, TimeSpan.FromHours(23.9), TimeSpan.FromHours(24));

			// With PaymentsSucceed not set, Buy records only Performed. The offer stays Active and
			// coins stay at 500.
			Assert.Equal(new[] { PurchaseMessage.PurchaseState.Performed }, Buy(product));
			EngineLoop.RunFrames(3);
			Assert.Equal(MetaOffer.OfferStatus.Active, offer.Status.Value);
			Assert.Equal(500, Controllers.Coins.Count());

			// Once payments succeed, the purchase completes over the following frames. The offer
			// is marked Purchased, grants 1000 coins and unlimited lives, and the HUD view lets go
			// of it.
			Billing.PaymentsSucceed = true;
			ProductsController.Instance.Purchase(product);
			Assert.True(RunUntil(() => offer.Status.Value == MetaOffer.OfferStatus.Purchased, 10));
			Assert.True(offer.Purchased);
			Assert.Equal(1500, Controllers.Coins.Count());
			Assert.True(Controllers.Lives.GetObject().UnlimitedEnergy);
			Assert.True(RunUntil(() => view.GetObject() == null, 10));
		}

		/// <summary>Wins a level as the board's end does, for a level entered without its cost.</summary>
		static void Win(MetaMatch3Level level)
		{
			// enteredFree marks the level as entered without paying its cost.
			level.Win(new Match3LevelContext { metaLevel = level, enteredFree = true }, true);
		}
	}
}
