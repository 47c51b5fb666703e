/*
 * Each test starts the meta data, takes a tool's controller from MetaControllers, builds a board
 * and, where a strike must run, the tool's animation view, then drives the tool as the player
 * would: the HUD button, field taps through the board's event system, then the animation events
 * "kaboom" and "end". The tool's state goes Idle, Waiting, Animating and back to Idle, and the
 * tests check the tool's count and flags and the board's PowerUpActive at each step. Destroyed
 * orbs are collected through the static M3_EventSystem.OnOrbBeforeDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Tools used during a level: tapping the tool waits for a target field, a tap on a valid target hands it to the
	/// tool's animation view, which strikes on its animation's events and tells the tool when it has finished.
	/// </summary>
	public class Match3ToolsToolTests : Match3ToolsMetaTest
	{
		/// <summary>
		/// One Wand and one Parrot, each with an initial count of 1, so a single use empties the
		/// tool.
		/// </summary>
		public Match3ToolsToolTests()
		{
			PowerUp("MetaModel.MetaTool", "Wand", 1);
			PowerUp("MetaModel.MetaParrotTool", "Parrot", 1);
		}

		/// <summary>
		/// Only valid after StartMeta, once MetaControllers.Instance is initialized.
		/// </summary>
		static ToolsController Tool(MetaResourceType type) { return (ToolsController)MetaControllers.Instance.Get(type); }

		/// <summary>The tool's effect view as the gameplay HUD holds it, showing the tool; its animation's events come in through its ObservableAnimationEvent.</summary>
		static ObservableAnimationEvent View<T>(MetaTool tool, string container) where T : MetaView
		{
			// The object stays inactive until the view's fields and its tool are set, so the
			// view's Unity start-up calls already see them.
			var go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			var view = go.AddComponent<T>();
			var events = new GameObject("Animation");
			events.transform.SetParent(go.transform, false);
			var animation = events.AddComponent<ObservableAnimationEvent>();
			var content = new GameObject("Container");
			content.transform.SetParent(go.transform, false);
			Match3Board.Set(view, "m_observableEvent", animation);
			Match3Board.Set(view, container, content);
			view.SetObject(tool);
			go.SetActive(true);
			EngineLoop.RunFrames(1);
			return animation;
		}

		/// <summary>The player taps a field (M3_Input's call on a finished tap).</summary>
		static void Tap(M3_Board board, int x, int y)
		{
			// One frame lets the board's reactions to the tap run before the test checks state.
			board.EventSystem.InvokeOnFieldTapped(board.Field(x, y));
			EngineLoop.RunFrames(1);
		}

		static M3_LevelData Level()
		{
			var data = Match3Board.Level(20, 4, "......", "......", "......", "..#...", "......", "......");
			// This colour bomb at (4,4) is the second target the wand test taps and expects to be
			// refused.
			Match3Board.Cell(data, 4, 4).SpecialOrbType = M3_SpecialOrbType.ColorBomb;
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor1, 30);
			return data;
		}

		[Fact]
		public void WandWaitsForAColouredOrbThenStrikesEveryOrbOfItsColour()
		{
			StartMeta();
			var wand = Tool(MetaResourceType.Wand);
			var tool = (MetaTool)wand.GetObject();
			var board = Match3Board.Start(Level());
			var animation = View<MetaWandAnimationView>(tool, "m_wandContainer");

			HUDButton(wand).onClick.Invoke();
			Assert.Equal(ToolsController.ToolState.Waiting, wand.State.Value);
			Assert.True(board.PowerUpActive);
			Assert.False(board.SwapPossible(board.Orb(0, 0)));
			// Neither tap is taken as a target: the wand keeps waiting and keeps its one use.
			Tap(board, 2, 3);
			Tap(board, 4, 4);
			Assert.Equal(ToolsController.ToolState.Waiting, wand.State.Value);
			Assert.Equal(1, wand.Count());

			// The colour and the orbs of that colour are read before the tap, since the strike
			// destroys them.
			var color = board.Orb(0, 5).Color;
			var struck = board.GetFieldList().Select(f => f.Orb).Where(o => o != null && o.Color == color).ToList();
			var destroyed = new List<M3_Orb>();
			// Every orb destroyed from here on is recorded, including later matches, so the check
			// below is containment, not equality.
			M3_EventSystem.OnOrbBeforeDestroy += (orb, centre) => destroyed.Add(orb);
			Tap(board, 0, 5);
			Assert.Equal(ToolsController.ToolState.Animating, wand.State.Value);
			Assert.Equal(0, wand.Count());
			Assert.False(tool.Selected);
			Assert.True(tool.EverUsed);

			// "kaboom" triggers the strike; the 90 frames let its destruction run before "end"
			// returns the tool to Idle and frees the board.
			animation.InvokeAnimationEvent("kaboom");
			EngineLoop.RunFrames(90);
			animation.InvokeAnimationEvent("end");

			Assert.NotEmpty(struck);
			Assert.All(struck, o => Assert.Contains(o, destroyed));
			Assert.Equal(ToolsController.ToolState.Idle, wand.State.Value);
			Assert.False(board.PowerUpActive);
			Assert.True(board.Settle());
			// A tool costs no move: the level's 20 moves are untouched.
			Assert.Equal(20, board.MovesLeft);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}
			[Fact]
		public void ParrotHitsTheTappedFieldButNeverAFeatherEater()
		{
			StartMeta();
			var parrot = Tool(MetaResourceType.Parrot);
			var data = Level();
			// A feather eater at (1,5); tapping it leaves the parrot waiting.
			Match3Board.Cell(data, 1, 5).FeatherEater = true;
			var board = Match3Board.Start(data);
			var animation = View<MetaOneStepAnimationView>((MetaTool)parrot.GetObject(), "m_hammerContainer");
			var destroyed = new List<M3_Orb>();
			M3_EventSystem.OnOrbBeforeDestroy += (orb, centre) => destroyed.Add(orb);

			HUDButton(parrot).onClick.Invoke();
			Tap(board, 1, 5);
			Assert.Equal(ToolsController.ToolState.Waiting, parrot.State.Value);
			var target = board.Orb(3, 2);
			Tap(board, 3, 2);
			Assert.Equal(ToolsController.ToolState.Animating, parrot.State.Value);
			animation.InvokeAnimationEvent("kaboom");
			EngineLoop.RunFrames(2);
			animation.InvokeAnimationEvent("end");

			// Only the first destroyed orb must be the target; later entries come from the board's
			// reactions.
			Assert.Equal(new[] { target }, destroyed.Take(1));
			Assert.Equal(ToolsController.ToolState.Idle, parrot.State.Value);
			Assert.Equal(0, parrot.Count());
			Assert.True(board.Settle());
			// The feather eater is still on its field once the board has settled.
			Assert.IsType<M3_FeatherEaterOrb>(board.Orb(1, 5));
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		/// <summary>The map asks for a level's suggested tool; then the app restarts (as after a cloud save is downloaded), so the tools are new objects.</summary>
		[Fact]
		public void TappingTheWaitingToolAgainPutsItDown_TappingAnotherToolReleasesTheFirst()
		{
			StartMeta();
			// The suggested tool is asked for before the restart; the controllers read afterwards
			// are the new ones.
			ToolsController.GetSuggestedTool();
			App.Restart("test restart", RestartMode.Soft);
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.None && Meta.Initialized && MetaControllers.Initialized, 200));
			var wand = Tool(MetaResourceType.Wand);
			var parrot = Tool(MetaResourceType.Parrot);
			var board = Match3Board.Start(Level());
			var wandButton = HUDButton(wand);

			// First tap picks the wand up, the second puts it down.
			wandButton.onClick.Invoke();
			wandButton.onClick.Invoke();
			Assert.Equal(ToolsController.ToolState.Idle, wand.State.Value);
			Assert.False(board.PowerUpActive);
			Assert.False(wand.GetObject().Selected);

			wandButton.onClick.Invoke();
			// The parrot's button releases the waiting wand, which keeps its use since it never
			// struck.
			HUDButton(parrot).onClick.Invoke();
			Assert.Equal(ToolsController.ToolState.Idle, wand.State.Value);
			Assert.False(wand.GetObject().Selected);
			Assert.Equal(ToolsController.ToolState.Waiting, parrot.State.Value);
			Tap(board, 0, 5);
			Assert.Equal(ToolsController.ToolState.Animating, parrot.State.Value);
			Assert.Equal(ToolsController.ToolState.Idle, wand.State.Value);
			Assert.Equal(1, wand.Count());
			Assert.Equal(0, parrot.Count());
		}

		[Fact]
		public void ToolWithNoneLeftIsNotTaken_UnlessItsUseIsFree()
		{
			StartMeta();
			var wand = Tool(MetaResourceType.Wand);
			var tool = (MetaTool)wand.GetObject();
			// With no uses left, the first tap neither starts waiting nor activates the board.
			tool.Count = 0;
			var board = Match3Board.Start(Level());
			var wandButton = HUDButton(wand);

			wandButton.onClick.Invoke();
			Assert.Equal(ToolsController.ToolState.Idle, wand.State.Value);
			Assert.False(board.PowerUpActive);

			tool.IsFree = true;
			// IsFree lets the wand be taken at a count of 0; the use spends the free flag instead
			// of the count.
			wandButton.onClick.Invoke();
			Tap(board, 0, 5);

			Assert.Equal(ToolsController.ToolState.Animating, wand.State.Value);
			Assert.Equal(0, wand.Count());
			Assert.False(tool.IsFree);
		}
	}
}
