/*
 * Tests follow the "Well" producer through its cycle. It is unlocked by adding a flame and paying
 * for the fountain quest, and its product is then taken either through the shop's producer view or
 * directly with ProducersController.TryConsumeProduct. Taking it moves the producer from Pending
 * to Producing, and it returns to Pending once the shifted clock passes ProductionTime minutes.
 * Another test saves before a soft restart and shows that this production time keeps running after
 * the restart.
 */
using System;
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>Free loot: the producer listed in the shop once unlocked gives its product, then produces it again.</summary>
	public class MetaGameProducerTests : MetaGameTest
	{
		static MetaProducerView ProducerView(MetaWindow_Shop shop)
		{
			// Returns the first producer view anywhere under the bundles container, or null when
			// no producer is listed.
			return GetField<MetaContainer>(shop, "m_metaBundlesContainer").gameObject.Descendants().OfComponent<MetaProducerView>().FirstOrDefault();
		}

		/// <summary>The shop opened from the HUD's shop button.</summary>
		static MetaWindow_Shop OpenShop()
		{
			Click(ViewButton<MetaOpenShopWindowView>("m_button"));
			var shop = Opened<MetaWindow_Shop>();
			// One second of frames lets the shop fill its lists before its views are searched.
			RunSeconds(1);
			return shop;
		}

		static void Take(MetaWindow_Shop shop)
		{
			Click(GetField<Button>(ProducerView(shop), "m_interactionButton"));
		}

		static void UnlockWell()
		{
			// A single flame pays the fountain quest, whose completion is what unlocks the well.
			Flames.Add(1);
			Find<MetaQuest>("Quest_CleanFountain").PayAndStart();
			// One frame lets the producer take in its new condition.
			EngineLoop.Frame();
		}

		[Fact]
		public void UnlockedProducer_GivesItsLootFromTheShop_ThenProducesItAgainInItsTime()
		{
			ShopPrefab();
			ShopPrizePrefab();
			StartMeta();
			var well = Find<MetaProducer>("Well");
			var loot = well.Product.Content.Single();
			UnlockWell();
			// Pending means the product is ready to be taken.
			Assert.Equal(ProductionModeType.Pending, well.ProductionMode);
			var coins = Coins.Count();

			var shop = OpenShop();
			Take(shop);

			Assert.Equal(coins + loot.Value, Coins.Count());
			var prize = Opened<MetaWindow_ShopPrize>();
			Assert.Same(well.Product, ((ShopPrizeWindowContext)prize.context).Product);
			// Taking the loot starts a new production run.
			Assert.Equal(ProductionModeType.Producing, well.ProductionMode);
			Close(prize);

			Take(shop);
			// A second take while still Producing adds nothing.
			Assert.Equal(coins + loot.Value, Coins.Count());

			// ProductionTime is counted in minutes; one minute more puts the clock past the end of
			// the run.
			Offset(TimeSpan.FromMinutes(well.ProductionTime + 1));
			RunSeconds(1);
			Assert.Equal(ProductionModeType.Pending, well.ProductionMode);
			Take(shop);
			Assert.Equal(coins + 2 * loot.Value, Coins.Count());
		}

		[Fact]
		public void LockedProducer_IsNotInTheShop_AndIsReadyOnceItsConditionHolds()
		{
			ShopPrefab();
			StartMeta();
			var well = Find<MetaProducer>("Well");
			Assert.True(well.Locked);

			var shop = OpenShop();
			// While it is locked, the producer has no view in the shop.
			Assert.Null(ProducerView(shop));

			UnlockWell();
			Assert.False(well.Locked);
			Assert.True(well.ConditionsSatisfied);
			Assert.Equal(ProductionModeType.Pending, well.ProductionMode);
		}

		[Fact]
		public void LockedProducer_GivesNothing()
		{
			ShopPrizePrefab();
			StartMeta();
			var well = Find<MetaProducer>("Well");
			Assert.True(well.Locked);
			var coins = Coins.Count();

			// A locked producer is refused: the call returns false and changes neither the coins
			// nor the production mode.
			Assert.False(ProducersController.Instance.TryConsumeProduct(well));
			Assert.Equal(coins, Coins.Count());
			Assert.Equal(ProductionModeType.Pending, well.ProductionMode);
		}

		[Fact]
		public void ProductionTime_RunsOnWhileTheGameIsClosed()
		{
			ShopPrizePrefab();
			StartMeta();
			var well = Find<MetaProducer>("Well");
			UnlockWell();
			Assert.True(ProducersController.Instance.TryConsumeProduct(well));
			Assert.Equal(ProductionModeType.Producing, well.ProductionMode);
			// The Producing state is written to the save so the restart loads it.
			Meta.Instance.ForceSave();

			Restart();
			// The time is shifted only after the restart, so the run has to complete from its
			// saved state.
			Offset(TimeSpan.FromMinutes(well.ProductionTime + 1));
			RunSeconds(1);

			// The producer is looked up again because the restart loaded new objects.
			well = Find<MetaProducer>("Well");
			Assert.False(well.Locked);
			Assert.Equal(ProductionModeType.Pending, well.ProductionMode);
			Assert.True(ProducersController.Instance.TryConsumeProduct(well));
		}
	}
}
