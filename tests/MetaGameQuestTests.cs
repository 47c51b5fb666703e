/*
 * Tests cover the quest lifecycle: starting a quest with PayAndStart spends its flames and drives
 * its decoration. A decoration with no active views is built at once, so its quest is done
 * straight away; one with a view stays in Building, and its quest stays Working until
 * FinishBuilding or a restart. Finishing every quest of a group leaves its prize to the prize
 * window, which pays it once; the paid state survives a restart.
 */
using System.Linq;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Quests: starting one pays its flames and builds its decorations; a finished group gives its prize.</summary>
	public class MetaGameQuestTests : MetaGameTest
	{
		/// <summary>MetaWindow_QuestGroupPrize as its prefab holds it: the coin prize and other prize containers.</summary>
		static void QuestGroupPrizePrefab()
		{
			// The prize window's two containers use the default content entry prefab.
			var prefab = WindowPrefab<MetaWindow_QuestGroupPrize>();
			var coins = Container(prefab, "CoinPrize");
			var others = Container(prefab, "OtherPrizes");
			var window = prefab.AddComponent<MetaWindow_QuestGroupPrize>();
			SetField(window, "m_coinPrizeContainer", coins);
			SetField(window, "m_otherPrizeContainer", others);
		}

		[Fact]
		public void StartingAQuest_PaysItsFlames_AndBuildsItsDecorations()
		{
			StartMeta();
			var quest = Find<MetaQuest>("Quest_CleanFountain");
			Assert.Equal(MetaQuest.QuestState.Pending, quest.State);
			Flames.Add(3);

			quest.PayAndStart();

			Assert.Equal(3 - quest.StartCost, Flames.Count());
			// With no active view the decoration is built at once, so the quest is Done right
			// after it starts.
			Assert.Equal(MetaDecoration.State.Built, quest.Decorations.Single().DecorationState);
			Assert.Equal(MetaQuest.QuestState.Done, quest.State);
		}

		[Fact]
		public void StartingAQuestWithoutEnoughFlames_OpensNotEnoughFlames_AndLeavesTheQuestAsItWas()
		{
			StartMeta();
			var quest = Find<MetaQuest>("Quest_PlaceBench");
			var fountain = Find<MetaQuest>("Quest_CleanFountain");
			// The single flame is spent on the fountain, leaving none for the bench.
			Flames.Add(1);

			fountain.PayAndStart();
			// The bench quest is still Pending only once the fountain quest has finished.
			fountain.Finish();
			Assert.Equal(MetaQuest.QuestState.Pending, quest.State);
			quest.PayAndStart();

			Opened<MetaWindow_NotEnoughFlames>();
			// Zero flames shows the fountain took the only flame and the failed start took
			// nothing.
			Assert.Equal(0, Flames.Count());
			Assert.Equal(MetaQuest.QuestState.Pending, quest.State);
			Assert.Equal(MetaDecoration.State.Default, quest.Decorations.Single().DecorationState);
		}

		[Fact]
		public void QuestWhoseDecorationIsShown_WorksUntilTheDecorationIsBuilt_AndAfterARestartIsDone()
		{
			StartMeta();
			var quest = Find<MetaQuest>("Quest_CleanFountain");
			var fountain = quest.Decorations.Single();
			// With one active view the decoration stays in Building, so the quest stays Working.
			fountain.ActiveViewsCount = 1;
			Flames.Add(1);

			quest.PayAndStart();
			Assert.Equal(MetaDecoration.State.Building, fountain.DecorationState);
			Assert.Equal(MetaQuest.QuestState.Working, quest.State);
			Meta.Instance.ForceSave();

			Restart();
			quest = Find<MetaQuest>("Quest_CleanFountain");
			Assert.Equal(MetaQuest.QuestState.Done, quest.State);
			Assert.Equal(MetaDecoration.State.Built, quest.Decorations.Single().DecorationState);
			// After the restart the quest is completed with no flames given back.
			Assert.Equal(0, Flames.Count());
		}

		[Fact]
		public void QuestBeingBuilt_IsDoneOnceItsDecorationIsBuilt()
		{
			StartMeta();
			var quest = Find<MetaQuest>("Quest_CleanFountain");
			var fountain = quest.Decorations.Single();
			fountain.ActiveViewsCount = 1;
			Flames.Add(1);
			quest.PayAndStart();

			// Ending the building completes the quest without a restart.
			fountain.FinishBuilding();

			Assert.Equal(MetaQuest.QuestState.Done, quest.State);
		}

		[Fact]
		public void FinishingEveryQuestOfAGroup_UnlocksTheNextOnTheWay_AndThePrizeWindowGivesThePrizeOnce()
		{
			QuestGroupPrizePrefab();
			StartMeta();
			var group = Find<MetaQuestGroup>("GardenQuests");
			var coins = Coins.Count();
			Flames.Add(3);
			// Each quest is expected to be Pending when its turn comes, which means finishing one
			// unlocks the next.
			foreach (var quest in group.QuestsList)
			{
				Assert.Equal(MetaQuest.QuestState.Pending, quest.State);
				quest.PayAndStart();
				quest.Finish();
			}
			EngineLoop.Frame();
			Assert.Equal(MetaQuestGroup.QuestGroupState.AllQuestsFinished, group.State);
			// Finishing the group pays nothing by itself.
			Assert.Equal(coins, Coins.Count());

			// Opening the prize window pays the prize and moves the group to Finished.
			var window = Open<MetaWindow_QuestGroupPrize>(group);

			var prize = group.Prize.Content.Single();
			Assert.Equal(coins + prize.Value, Coins.Count());
			Assert.Equal(MetaQuestGroup.QuestGroupState.Finished, group.State);
			// The coin container shows the group's prize content itself.
			Assert.Same(prize, GetField<MetaContainer>(window, "m_coinPrizeContainer").Contents.Single().GetObject());
			Close(window);
			Meta.Instance.ForceSave();

			Restart();
			group = Find<MetaQuestGroup>("GardenQuests");
			Assert.Equal(MetaQuestGroup.QuestGroupState.Finished, group.State);
			// After the restart the group stays Finished and the coins are not paid a second time.
			Assert.Equal(coins + prize.Value, Coins.Count());
		}
	}
}
