/*
 * Tests the piggy bank controller. Power gold from special pieces is held as CollectedPowerGold
 * until ApplyCollectedPowerGold moves it into the PowerGold resource, which is capped at
 * MaxCapacity with the excess kept as Overflow. A full bank unlocks a stage; buying it in the
 * store from the bank's window, which the HUD panel opens, pays out the stage's content and
 * empties the bank, while a failed payment leaves the bank full. The bank's period is tested by
 * moving the meta clock past its Duration.
 */
using AM.WindowSystem;
using MetaModel;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The piggy bank: power gold collected on the board, banked at the level's end, its stage bought in the store from its window (opened from the HUD).</summary>
	public class MetaFeaturesPiggyBankTests : MetaFeaturesTest
	{
		static PiggyBankController Bank()
		{
			// The EarlyInstance read brings the controller up. The wait also needs products and
			// the store listener, since stages are bought in the store.
			var bank = PiggyBankController.EarlyInstance;
			Assert.True(RunUntil(() => PiggyBankController.Initialized && ProductsController.Initialized && IAPStoreListener.Initialized), Log());
			return bank;
		}

		/// <summary>The HUD's piggy bank panel pressed: the bank's window as its prefab holds it (its purchase view on the bank); its purchase button.</summary>
		static Button OpenFromTheHUD(PiggyBankController bank)
		{
			var prefab = WindowPrefab<MetaWindow_PiggyBank>();
			prefab.AddComponent<MetaWindow_PiggyBank>();
			// The purchase view goes into the window prefab, while the HUD panel is built
			// separately and pressed at once; both are bound to the bank's Object.
			ViewButton<MetaPiggyBankPurchaseView>("m_purchaseButton", bank.Object, prefab.transform);
			ViewButton<MetaPiggyBankHUDPanelView>("m_interactButton", bank.Object).onClick.Invoke();
			MetaWindow_PiggyBank window = null;
			Assert.True(RunUntil(() => (window = WindowManager.Instance.GetOpenWindow<MetaWindow_PiggyBank>()) != null && window.state == Window.State.Opened), Log());
			// The purchase view's button is the only one added to the window prefab, so it is the
			// Button returned here.
			return window.GetComponentInChildren<Button>();
		}

		/// <summary>The prize window's prefab: its container shows the prize's contents.</summary>
		static void ShopPrizePrefab()
		{
			var prefab = WindowPrefab<MetaWindow_ShopPrize>();
			var container = Part<AM.MetaSystem.MetaContainer>(prefab, "Prizes");
			// The prize container gets a single item prefab carrying a MetaContext.
			SetField(container, "m_prefabs", new[] { Resources.AddPrefab("Prize item").AddComponent<AM.MetaSystem.MetaContext>() });
			SetField(prefab.AddComponent<MetaWindow_ShopPrize>(), "m_objectsContainer", container);
		}

		[Fact]
		public void PowerGoldCollectedInALevel_IsBankedAtItsEnd_AndTheFullStageIsBought()
		{
			Billing.AddProduct("piggy_bank_stage1", 4.99m, "USD");
			ShopPrizePrefab();
			StartOnMap();
			var bank = Bank();
			var gold = MetaControllers.Instance.PowerGold;
			var coins = MetaControllers.Instance.Coins;

			// The board's special pieces, at their pay table's worth.
			var worth = bank.Object.PayTableDictionary;
			// Worked example: if Fish is worth 5 and Bomb 10 on the pay table, collected is 15.
			// Collect with an orb type adds that type's table worth.
			int collected = worth[M3_SpecialOrbType.Fish] + worth[M3_SpecialOrbType.Bomb];
			bank.Collect(M3_SpecialOrbType.Fish);
			bank.Collect(M3_SpecialOrbType.Bomb);
			Assert.Equal(collected, bank.Object.CollectedPowerGold.Value);
			// Collected gold is not banked until ApplyCollectedPowerGold moves it into PowerGold.
			Assert.Equal(0, gold.Count());
			bank.ApplyCollectedPowerGold();
			Assert.Equal(collected, gold.Count());
			// Below capacity no stage is unlocked.
			Assert.Null(bank.GetCurrentUnlockedStage());

			// A full bank can be bought in its window: paid, it gives its content (shown as a prize) and empties.
			int capacity = bank.Object.MaxCapacity;
			// Collect with a number adds that amount directly, topping the bank up to exactly
			// MaxCapacity.
			bank.Collect(capacity - collected);
			bank.ApplyCollectedPowerGold();
			Assert.Equal(capacity, gold.Count());
			Assert.True(bank.Object.IsFull);
			var stage = bank.GetCurrentUnlockedStage();
			Assert.NotNull(stage);
			int coinsBefore = coins.Count();
			Billing.PaymentsSucceed = true;
			OpenFromTheHUD(bank).onClick.Invoke();
			// The paid purchase completes over frames, and the gold reaching 0 marks it done. Two
			// more frames run before coins, the stage's EverPurchased flag and the prize window
			// are checked.
			Assert.True(RunUntil(() => gold.Count() == 0, 30), Log());
			EngineLoop.RunFrames(2);
			Assert.Equal(coinsBefore + stage.Content[0].Value, coins.Count());
			Assert.True(stage.EverPurchased);
			Assert.NotNull(WindowManager.Instance.GetOpenWindow<MetaWindow_ShopPrize>());
			// Requires that no exception was counted during the whole flow.
			Assert.True(EngineLoop.ExceptionCount == 0, Log());
		}

		[Fact]
		public void BankedGold_StopsAtTheCapacity_AndDoubleFliesDoubleAFish()
		{
			StartOnMap();
			var bank = Bank();
			var gold = MetaControllers.Instance.PowerGold;

			MetaControllers.Instance.Get<BoostersController>(MetaResourceType.DoubleFlies).GetObject().Selected = true;
			bank.Collect(M3_SpecialOrbType.Fish);
			// With DoubleFlies selected, one fish counts twice its table worth.
			int fish = 2 * bank.Object.PayTableDictionary[M3_SpecialOrbType.Fish];
			Assert.Equal(fish, bank.Object.CollectedPowerGold.Value);

			int capacity = bank.Object.MaxCapacity;
			// Worked example: with capacity 100 and fish 10, Collect adds 85, so 95 is collected.
			// PowerGold already holds 10, so applying would reach 105; it stops at 100 and the
			// remaining 5 is kept as Overflow.
			bank.Collect(capacity - fish - 5);
			gold.Add(10);
			bank.ApplyCollectedPowerGold();
			Assert.Equal(capacity, gold.Count());
			Assert.Equal(5, bank.Object.Overflow);
		}

		[Fact]
		public void UnpaidStagePurchase_KeepsTheBankFull()
		{
			Billing.AddProduct("piggy_bank_stage1", 4.99m, "USD");
			StartOnMap();
			var bank = Bank();
			var gold = MetaControllers.Instance.PowerGold;
			bank.Collect(bank.Object.MaxCapacity);
			bank.ApplyCollectedPowerGold();
			var failed = new System.Collections.Generic.List<PurchaseMessage>();
			ProductsController.Instance.OnPurchaseAsObservable().Subscribe(m => { if (m.State == PurchaseMessage.PurchaseState.Failed) failed.Add(m); });

			// The test never sets PaymentsSucceed; it waits for a Failed purchase message, after
			// which the gold stays at MaxCapacity and the stage is not purchased.
			OpenFromTheHUD(bank).onClick.Invoke();
			Assert.True(RunUntil(() => failed.Count > 0, 30));
			EngineLoop.RunFrames(5);
			Assert.Equal(bank.Object.MaxCapacity, gold.Count());
			Assert.False(bank.GetCurrentUnlockedStage().EverPurchased);
		}
	

		[Fact]
		public void BankedGold_IsLostWhenTheBanksPeriodEnds()
		{
			StartOnMap();
			var bank = Bank();
			var gold = MetaControllers.Instance.PowerGold;
			bank.Collect(40);
			bank.ApplyCollectedPowerGold();
			Assert.Equal(40, gold.Count());

			// One minute before Duration the 40 banked gold stay. One minute after it they are
			// gone, and the new period's StartTime lies after the real clock's now.
			MetaTimeManager.Instance.cheatOffset = bank.Object.Duration - System.TimeSpan.FromMinutes(1);
			RunSeconds(2);
			Assert.Equal(40, gold.Count());
			MetaTimeManager.Instance.cheatOffset = bank.Object.Duration + System.TimeSpan.FromMinutes(1);
			RunSeconds(2);
			Assert.Equal(0, gold.Count());
			Assert.True(bank.Object.StartTime > System.DateTime.Now);
		}
	}
}
