/*
 * Tests register the dragon's egg and preview art and build the hatch egg, naming and dragon
 * presentation windows. They then hatch the painter quest's dragon: they wait for the egg to load,
 * crack it, and name the dragon through the OK button or the Cancel button. Naming finishes the
 * quest and clears both the dragon's lock and its saved lock. The presentation test opens the
 * dragon's skin collection, taps the skin views' select buttons, and buys the locked skin's
 * product through ProductsController to show that only unlocked skins can be chosen.
 */
using System.Linq;
using AM;
using AM.LazySystem;
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using MetaModel;
using TMPro;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>Dragons: hatching the egg of a hatch quest and naming the dragon; choosing a dragon's skin.</summary>
	public class MetaGameDragonTests : MetaGameTest
	{
		/// <summary>The dragon's art the lazy prefabs load (not written): its egg and its preview.</summary>
		static void DragonArt()
		{
			Resources.AddPrefab("Dragons/SparkyEgg");
			Resources.AddPrefab("Dragons/SparkyPreview");
		}

		/// <summary>MetaWindow_HatchEgg as its prefab holds it: the egg's and dragon's places, the crack and name buttons.</summary>
		static void HatchEggPrefab()
		{
			var prefab = WindowPrefab<MetaWindow_HatchEgg>();
			var egg = Child(prefab, "Egg");
			var dragon = Child(prefab, "Dragon");
			var crack = Child<Button>(prefab, "Crack");
			var name = Child<Button>(prefab, "Name");
			var window = prefab.AddComponent<MetaWindow_HatchEgg>();
			SetField(window, "m_dragonEggParent", egg);
			SetField(window, "m_dragonParent", dragon);
			SetField(window, "m_crackEggButton", crack);
			SetField(window, "m_openNameWindowButton", name);
		}

		/// <summary>MetaWindow_NameObject as its prefab holds it: the name field, its OK button and title.</summary>
		static void NameObjectPrefab()
		{
			var prefab = WindowPrefab<MetaWindow_NameObject>();
			var input = Child<InputField>(prefab, "Name");
			var ok = Child<Button>(prefab, "OK");
			var title = Child<TextMeshProUGUI>(prefab, "Title");
			var window = prefab.AddComponent<MetaWindow_NameObject>();
			SetField(window, "m_inputField", input);
			SetField(window, "m_okButtons", new[] { ok });
			SetField(window, "m_title", title);
		}

		/// <summary>
		/// MetaWindow_DragonPresentation as its prefab holds it: the dragon's place and the skin collection (a skin's
		/// view: its select button, icon and locked icon).
		/// </summary>
		static void DragonPresentationPrefab()
		{
			var skinView = Resources.AddPrefab("Tests/SkinView");
			var select = Child<Button>(skinView, "Select");
			var icon = Child<LazyImage>(skinView, "Icon");
			var locked = Child<LazyImage>(skinView, "LockedIcon");
			var skin = skinView.AddComponent<MetaNPCSkinView>();
			SetField(skin, "m_selectionButton", select);
			SetField(skin, "m_icon", icon);
			SetField(skin, "m_iconLocked", locked);

			var prefab = WindowPrefab<MetaWindow_DragonPresentation>();
			var dragon = Child(prefab, "Dragon");
			var collection = Child(prefab, "Skins");
			// The skin view's MetaContext is handed to the List container as its item view.
			var skins = Container(collection, "List", skinView.GetComponent<MetaContext>());
			SetField(collection.AddComponent<MetaNPCSkinCollectionView>(), "m_skinCollectionContainer", skins);
			SetField(prefab.AddComponent<MetaWindow_DragonPresentation>(), "m_dragonParent", dragon);
		}

		static MetaWindow_HatchEgg HatchEggWindowReady()
		{
			var window = Opened<MetaWindow_HatchEgg>();
			var crack = GetField<Button>(window, "m_crackEggButton");
			// The crack button is treated as interactable once the egg has loaded; the failure
			// message carries the log.
			Assert.True(RunUntil(() => crack.interactable), "the egg never loaded" + Log());
			return window;
		}

		static void PressBack()
		{
			// Presses Cancel, then runs one frame so the press takes effect.
			Input.PressButton("Cancel");
			EngineLoop.Frame();
		}

		[Fact]
		public void HatchQuest_CracksTheEgg_AndTheDragonIsNamedAndUnlocked()
		{
			DragonArt();
			HatchEggPrefab();
			NameObjectPrefab();
			StartMeta();
			var quest = Find<MetaHatchQuest>("Quest_Painter");
			var dragon = quest.HatchedDragon;
			// Before hatching, the dragon's saved lock is on.
			Assert.True(dragon.LockedSaved);
			Flames.Add(1);

			quest.PayAndStart();
			var egg = HatchEggWindowReady();
			// Paying starts the quest, and it stays Working until a name is accepted.
			Assert.Equal(MetaQuest.QuestState.Working, quest.State);
			Click(GetField<Button>(egg, "m_crackEggButton"));
			Click(GetField<Button>(egg, "m_openNameWindowButton"));

			var naming = Opened<MetaWindow_NameObject>();
			var input = GetField<InputField>(naming, "m_inputField");
			Assert.Equal(dragon.ObjectName, input.text);
			// An empty name is refused: OK leaves the window open and the quest working.
			input.text = "";
			Click(GetField<Button[]>(naming, "m_okButtons")[0]);
			Assert.Equal(Window.State.Opened, naming.state);
			Assert.Equal(MetaQuest.QuestState.Working, quest.State);
			input.text = "Ember";
			Click(GetField<Button[]>(naming, "m_okButtons")[0]);

			Assert.Equal("Ember", dragon.ObjectName);
			Assert.Equal(MetaQuest.QuestState.Done, quest.State);
			Assert.False(dragon.Locked);
			Assert.False(dragon.LockedSaved);
			Assert.Equal(0, Flames.Count());
			// Every window closes once the name is accepted.
			Assert.True(RunUntil(() => WindowManager.Instance.GetTopWindow() == null));
		}

		[Fact]
		public void BackKey_OnTheEggSkipsToNaming_AndOnTheNameKeepsTheDefaultNameAndStillHatches()
		{
			DragonArt();
			HatchEggPrefab();
			NameObjectPrefab();
			StartMeta();
			var quest = Find<MetaHatchQuest>("Quest_Painter");
			var dragon = quest.HatchedDragon;
			Flames.Add(1);
			quest.PayAndStart();
			HatchEggWindowReady();
			Assert.True(RunUntil(() => InputManager.Initialized));

			// Back on the egg window closes it and goes straight to naming.
			PressBack();
			var naming = Opened<MetaWindow_NameObject>();
			Assert.Null(WindowManager.Instance.GetOpenWindow<MetaWindow_HatchEgg>());
			GetField<InputField>(naming, "m_inputField").text = "Ember";
			// Back on the naming window drops the typed text, so the dragon keeps its default
			// name, yet the quest still finishes and unlocks it.
			PressBack();

			Assert.True(RunUntil(() => naming.state == Window.State.Closed));
			Assert.Equal((string)dragon.DefaultName, dragon.ObjectName);
			Assert.Equal(MetaQuest.QuestState.Done, quest.State);
			Assert.False(dragon.LockedSaved);
		}

		[Fact]
		public void DragonPresentation_ShowsTheDragonSeen_AndATapOnAnUnlockedSkinChoosesIt_ButNotOnALockedOne()
		{
			DragonArt();
			DragonPresentationPrefab();
			StartMeta();
			var quest = Find<MetaHatchQuest>("Quest_Painter");
			var dragon = quest.HatchedDragon;
			// HatchDragon hatches the dragon without the egg and name windows, which this test
			// does not build.
			quest.HatchDragon();
			var standard = dragon.Skins[0];
			var gold = dragon.Skins[1];
			Assert.Same(standard, dragon.SelectedSkin);
			Assert.True(gold.Locked);

			var window = Open<MetaWindow_DragonPresentation>(new NPCSkinSelectionContext(dragon));
			// Opening the presentation marks the dragon's collection state as seen.
			Assert.Equal(CollectionState.CollectedSeen, dragon.MyCollectionState);
			Button SkinButton(MetaNPCSkin skin)
			{
				MetaNPCSkinView view = null;
				// The view for a skin may take frames to appear, so the wait polls until one shows
				// this skin.
				Assert.True(RunUntil(() => (view = window.gameObject.Descendants().OfComponent<MetaNPCSkinView>().FirstOrDefault(v => v.GetObject() == skin)) != null));
				return GetField<Button>(view, "m_selectionButton");
			}

			Click(SkinButton(gold));
			// A tap on the locked gold skin leaves the standard skin chosen.
			Assert.Same(standard, dragon.SelectedSkin);

			var coins = Coins.Count();
			var product = Find<MetaProduct>("SparkyGoldSkinProduct");
			// Buying the skin's product unlocks gold and takes its ClaimCost in coins.
			ProductsController.Instance.Purchase(product);
			Assert.False(gold.Locked);
			Assert.Equal(coins - product.ClaimCost, Coins.Count());

			Click(SkinButton(gold));
			// Once gold is unlocked, a tap chooses it, and a tap on standard switches back.
			Assert.Same(gold, dragon.SelectedSkin);
			Click(SkinButton(standard));
			Assert.Same(standard, dragon.SelectedSkin);
		}
	}
}
