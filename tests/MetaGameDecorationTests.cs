/*
 * Each test builds the decoration selection window, whose variant list shows one variant view per
 * variant, and a map camera. It then pays for and starts the statue quest with one flame, or opens
 * the choice from the map. Variants are picked through their views' select buttons, and the choice
 * is confirmed or discarded. Assertions read the decoration's state, its highlighted and selected
 * variants, each variant's purchase flag, coins, flames and the quest's state. One test saves and
 * restarts in the middle of a choice, and the last checks how an instant camera move ends an
 * animated one.
 */
using System.Linq;
using AM.LazySystem;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>A decoration with variants: its quest opens the choice, the first variant is free, others are bought.</summary>
	public class MetaGameDecorationTests : MetaGameTest
	{
		/// <summary>
		/// MetaWindow_DecorationSelection as its prefab holds it: the decoration's view with the variants' list (a
		/// variant's view: its select button, icon and price labels), the confirm and discard buttons, its camera profile.
		/// </summary>
		static void DecorationSelectionPrefab()
		{
			var variantView = Resources.AddPrefab("Tests/VariantView");
			var select = Child<Button>(variantView, "Select");
			var icon = Child<LazyImage>(variantView, "Icon");
			var cost = Child<TextMeshProUGUI>(variantView, "Cost");
			var bought = Child<TextMeshProUGUI>(variantView, "AlreadyBought");
			var variant = variantView.AddComponent<MetaVariantSelectionView>();
			SetField(variant, "m_selectionButton", select);
			SetField(variant, "m_icon", icon);
			SetField(variant, "m_costLabel", cost);
			SetField(variant, "m_alreadyBoughtLabel", bought);

			var prefab = WindowPrefab<MetaWindow_DecorationSelection>();
			var decoration = Child(prefab, "Decoration");
			// The variant view's MetaContext is handed to the Variants container as its item view.
			var variants = Container(decoration, "Variants", variantView.GetComponent<MetaContext>());
			SetField(decoration.AddComponent<MetaDecorationWithVariantsSelectionView>(), "m_variantsContainer", variants);
			var confirm = Child<Button>(prefab, "Confirm");
			var discard = Child<Button>(prefab, "Discard");
			var window = prefab.AddComponent<MetaWindow_DecorationSelection>();
			SetField(window, "m_confirmationButton", confirm);
			SetField(window, "m_discardButton", discard);
			var profile = ScriptableObject.CreateInstance<MetaCameraProfile>();
			Set(profile, "{\"MoveProfile\": {\"Speed\": 1, \"Ease\": \"Linear\"}, \"ZoomProfile\": {\"Speed\": 1, \"Percent\": 0.5, \"Ease\": \"Linear\"}}");
			SetField(window, "m_cameraProfile", profile);
		}

		/// <summary>The map's camera as the meta scene holds it.</summary>
		static void MapCamera()
		{
			var go = new GameObject("MetaCamera");
			// The object is inactive while its components are added, so Unity runs their Awake
			// only at SetActive(true). By then the orthographic Camera and the controller are both
			// on the object.
			go.SetActive(false);
			go.AddComponent<Camera>().orthographic = true;
			go.AddComponent<MetaCameraController>();
			go.SetActive(true);
			// The map camera is there from the scene's start: its Start has run before any window opens.
			EngineLoop.Frame();
		}

		static MetaWindow_DecorationSelection Selection()
		{
			return Opened<MetaWindow_DecorationSelection>();
		}

		static void Pick(MetaWindow_DecorationSelection window, MetaDecorationVariant variant)
		{
			// Descendants walks the window's whole hierarchy; Single throws unless exactly one
			// view shows this variant.
			var view = window.gameObject.Descendants().OfComponent<MetaVariantSelectionView>().Single(v => v.GetObject() == variant);
			Click(GetField<Button>(view, "m_selectionButton"));
		}

		static void Confirm(MetaWindow_DecorationSelection window)
		{
			Click(GetField<Button>(window, "m_confirmationButton"));
			Assert.True(RunUntil(() => window.state == AM.WindowSystem.Window.State.Closed));
		}

		[Fact]
		public void DecorationQuest_OpensTheVariantChoice_AndTheFirstVariantChosenIsFree()
		{
			DecorationSelectionPrefab();
			StartMeta();
			MapCamera();
			var quest = Find<MetaDecorationQuest>("Quest_StatueStairs");
			var statue = quest.SelectableDecoration;
			var coins = Coins.Count();
			// One flame pays for the quest, and the test ends with 0 flames.
			Flames.Add(1);

			quest.PayAndStart();
			var window = Selection();
			Assert.Equal(MetaDecoration.State.SwitchingPreview, statue.DecorationState);
			Assert.Same(statue.Variants[0], statue.HighlightedVariant);
			// Confirming the first variant costs no coins, marks it purchased, starts building it
			// and finishes the quest.
			Confirm(window);

			Assert.Same(statue.Variants[0], statue.SelectedVariant);
			Assert.True(statue.Variants[0].EverPurchased);
			Assert.Equal(MetaDecoration.State.Building, statue.DecorationState);
			Assert.Equal(MetaQuest.QuestState.Done, quest.State);
			Assert.Equal(coins, Coins.Count());
			Assert.Equal(0, Flames.Count());
		}

		[Fact]
		public void DecorationQuest_StartsItsOtherDecorations_OnlyOnceTheChosenOneIsBuilt()
		{
			DecorationSelectionPrefab();
			StartMeta();
			MapCamera();
			var quest = Find<MetaDecorationQuest>("Quest_StatueStairs");
			var fountain = Find<MetaDecoration>("Fountain");
			// The quest's other decorations are replaced by the fountain alone, so the fountain's
			// state shows when they start.
			SetField(quest, "m_decorations", new[] { fountain });
			Flames.Add(1);
			quest.PayAndStart();
			Confirm(Selection());

			Assert.Equal(MetaDecoration.State.Building, quest.SelectableDecoration.DecorationState);
			Assert.Equal(MetaDecoration.State.Default, fountain.DecorationState);
			// Finishing the chosen decoration's build is what starts the fountain building.
			quest.SelectableDecoration.FinishBuilding();
			Assert.Equal(MetaDecoration.State.Building, fountain.DecorationState);
		}

		[Fact]
		public void ChoosingAnotherVariantFromTheMap_BuysIt_OpensTheShopWhenItCostsTooMuch_AndTakesAnOwnedOneBackForFree()
		{
			DecorationSelectionPrefab();
			ShopPrefab();
			StartMeta();
			MapCamera();
			var quest = Find<MetaDecorationQuest>("Quest_StatueStairs");
			var statue = quest.SelectableDecoration;
			Flames.Add(1);
			quest.PayAndStart();
			Confirm(Selection());
			statue.FinishBuilding();
			var stone = statue.Variants[0];
			var gold = statue.Variants[1];
			var coins = Coins.Count();
			// This case needs gold to cost more than the balance, so the first confirm cannot pay.
			Assert.True(gold.ClaimCost > coins);

			// Starting the choice again highlights the variant in use, which here is stone.
			statue.StartVariantSelection(true);
			var window = Selection();
			Assert.Same(stone, statue.HighlightedVariant);
			Pick(window, gold);
			Assert.Same(gold, statue.HighlightedVariant);
			Confirm(window);

			// With too few coins, confirming opens the shop, takes nothing, leaves gold unbought
			// and keeps stone selected.
			Opened<MetaWindow_Shop>();
			Assert.Equal(coins, Coins.Count());
			Assert.False(gold.EverPurchased);
			Assert.Same(stone, statue.SelectedVariant);

			AM.WindowSystem.WindowManager.Instance.CloseAllWindows();
			// The exact price is added: with 100 coins and a cost of 300, the balance goes to 400
			// and the purchase brings it back to 100, the count the test started with.
			Coins.Add(gold.ClaimCost);
			statue.StartVariantSelection(true);
			window = Selection();
			Pick(window, gold);
			Confirm(window);

			Assert.Equal(coins, Coins.Count());
			Assert.True(gold.EverPurchased);
			Assert.Same(gold, statue.SelectedVariant);
			Assert.Equal(MetaDecoration.State.Building, statue.DecorationState);

			// A variant bought before is chosen again for nothing.
			statue.FinishBuilding();
			statue.StartVariantSelection(true);
			window = Selection();
			Pick(window, stone);
			Confirm(window);
			Assert.Equal(coins, Coins.Count());
			Assert.Same(stone, statue.SelectedVariant);
		}

		[Fact]
		public void ChoiceLeftOpenWhenTheGameCloses_IsOfferedAgainAfterARestart_AndFinishesTheQuest()
		{
			DecorationSelectionPrefab();
			StartMeta();
			MapCamera();
			var quest = Find<MetaDecorationQuest>("Quest_StatueStairs");
			Flames.Add(1);
			quest.PayAndStart();
			// Closing without confirming leaves the statue in SwitchingPreview, and ForceSave
			// writes that state before the restart.
			Close(Selection());
			Assert.Equal(MetaDecoration.State.SwitchingPreview, quest.SelectableDecoration.DecorationState);
			Meta.Instance.ForceSave();

			Restart();
			MapCamera();
			quest = Find<MetaDecorationQuest>("Quest_StatueStairs");
			var statue = quest.SelectableDecoration;
			Assert.Equal(MetaQuest.QuestState.Working, quest.State);
			// After the restart the preview is gone: the quest is still working, the statue is
			// back to Default and has no selected variant.
			Assert.Equal(MetaDecoration.State.Default, statue.DecorationState);
			Assert.Null(statue.SelectedVariant);

			// The quest list's select button, shown while the quest works.
			var window = Open<MetaWindow_DecorationSelection>(new DecorationSelectionContext(statue));
			// Confirming without a pick takes the first variant and finishes the quest.
			Confirm(window);
			Assert.Same(statue.Variants[0], statue.SelectedVariant);
			Assert.Equal(MetaQuest.QuestState.Done, quest.State);
		}

		[Fact]
		public void DiscardingTheChoice_KeepsTheBuiltVariant()
		{
			DecorationSelectionPrefab();
			StartMeta();
			MapCamera();
			var quest = Find<MetaDecorationQuest>("Quest_StatueStairs");
			var statue = quest.SelectableDecoration;
			Flames.Add(1);
			quest.PayAndStart();
			Confirm(Selection());
			statue.FinishBuilding();

			statue.StartVariantSelection(true);
			var window = Selection();
			Pick(window, statue.Variants[1]);
			Assert.Equal(MetaDecoration.State.SwitchingPreview, statue.DecorationState);
			// Discarding after picking variant 1 restores the built variant 0 and its Built state,
			// and buys nothing.
			Click(GetField<Button>(window, "m_discardButton"));

			Assert.True(RunUntil(() => window.state == AM.WindowSystem.Window.State.Closed));
			Assert.Same(statue.Variants[0], statue.SelectedVariant);
			Assert.Equal(MetaDecoration.State.Built, statue.DecorationState);
			Assert.False(statue.Variants[1].EverPurchased);
		}

		/// <summary>An instant camera move made during an animated one ends the animated move: its caller goes on.</summary>
		[Fact]
		public void InstantCameraMove_DuringAnAnimatedOne_LetsTheAnimatedMovesCallerGoOn()
		{
			StartMeta();
			MapCamera();
			var camera = MetaCameraController.Instance;
			var animated = camera.MoveTo(new Vector3(2250, 0, 0));
			// One frame lets the animated move start before the instant one is made.
			EngineLoop.Frame();

			camera.MoveTo(new Vector3(100, 0, 100), animate: false);

			// The animated move's awaitable completes instead of hanging, and the camera ends at
			// the instant move's x of 100, not at 2250.
			Assert.True(RunUntil(() => animated.GetAwaiter().IsCompleted, 300));
			Assert.Equal(100, camera.transform.position.x);
		}
	}
}
