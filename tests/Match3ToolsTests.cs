using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AM;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The meta data the power-ups live in, as the game's start scene holds it: a Meta with its resources bucket (the
	/// boosters and tools as JSON assets of this test), the save reader and writer, and the resource controllers.
	/// </summary>
	public abstract class Match3ToolsMetaTest : EngineTest
	{
		const string Folder = "ToolsMeta";
		readonly string m_previousResources = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
		readonly string m_resources;

		protected Match3ToolsMetaTest()
		{
			m_resources = Path.Combine(DataPath, "Resources");
			Directory.CreateDirectory(Path.Combine(m_resources, Folder));
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_resources);
			SceneManager.SetBuildScenes("ToolsStart");
			SceneManager.SetSceneBuilder("ToolsStart", BuildStartScene);
		}

		/// <summary>A meta object of the game's data, as its asset holds it.</summary>
		protected void Asset(string name, string type, string fields)
		{
			File.WriteAllText(Path.Combine(m_resources, Folder, name + ".json"), "{\"$type\": \"" + type + "\"" + (fields.Length > 0 ? ", " + fields : "") + "}");
		}

		protected void PowerUp(string type, string resourceType, int count)
		{
			Asset(resourceType, type, "\"m_type\": \"" + resourceType + "\", \"m_initialCount\": " + count);
		}

		static void BuildStartScene()
		{
			var go = new GameObject("Meta");
			go.SetActive(false);
			JsonUtility.FromJsonOverwrite("{\"m_resourcesPath\": \"Assets/Resources/" + Folder + "\"}", go.AddComponent<MetaResourcesBucket>());
			go.AddComponent<MetaLocalSaveReader>();
			go.AddComponent<MetaLocalSaveWriter>();
			go.AddComponent<Meta>();
			go.SetActive(true);
			_ = MetaControllers.EarlyInstance;
		}

		/// <summary>The start scene loaded and the meta data with its controllers initialized.</summary>
		protected static MetaControllers StartMeta()
		{
			EngineLoop.Reset();
			Assert.True(RunUntil(() => Meta.Initialized && MetaControllers.Initialized, 100));
			return MetaControllers.Instance;
		}

		/// <summary>The power-up's button as the HUD holds it (its MetaResourceInteractView showing the power-up).</summary>
		protected static UnityEngine.UI.Button HUDButton(ResourceController powerUp) { return ViewButton<MetaResourceInteractView>("m_button", powerUp.GetObject()); }

		public override void Dispose()
		{
			SceneManager.SetSceneBuilder("ToolsStart", null);
			base.Dispose();
			Resources.Clear();
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_previousResources);
		}
	}

	/// <summary>Boosters chosen before a level: taken when the level starts, activated when the board is built.</summary>
	public class Match3ToolsTests : Match3ToolsMetaTest
	{
		public Match3ToolsTests()
		{
			PowerUp("MetaModel.MetaCameleonBooster", "Cameleon", 2);
			PowerUp("MetaModel.MetaBombAndLineBooster", "BombAndLine", 2);
		}

		static M3_LevelData Level()
		{
			var data = Match3Board.Level(20, 4, "......", "......", "......", "......", "......", "......");
			Match3Board.Task(data, MetaMatch3TaskType.CollectColor1, 30);
			return data;
		}

		/// <summary>What the board's BoardCreated does once the level's opening has run: each booster controller activates its booster if selected.</summary>
		static List<bool> ActivateBoosters(M3_Board board)
		{
			return MetaControllers.Instance.Get<BoostersController>().OrderBy(c => c.Type).Select(c => c.ActivateIfSelected(board.SpecialMode)).ToList();
		}

		static List<M3_SpecialOrb> Specials(M3_Board board)
		{
			return board.GetFieldList().Select(f => f.Orb).OfType<M3_SpecialOrb>().ToList();
		}

		[Fact]
		public void SelectedBoosterIsTakenAtTheStartAndTurnsAnOrbIntoAColourBomb()
		{
			var controllers = StartMeta();
			var cameleon = (BoostersController)controllers.Get(MetaResourceType.Cameleon);
			var bombAndLine = (BoostersController)controllers.Get(MetaResourceType.BombAndLine);

			HUDButton(cameleon).onClick.Invoke();
			var taken = BoostersController.TakeSelectedBoosters();

			Assert.Equal(new[] { cameleon.GetObject() }, taken);
			Assert.Equal(1, cameleon.Count());
			Assert.Equal(2, bombAndLine.Count());
			var board = Match3Board.Start(Level());
			Assert.Equal(new[] { false, true }, ActivateBoosters(board));
			var bomb = Assert.Single(Specials(board));
			Assert.IsType<M3_ColorBombOrb>(bomb);
			Assert.True(bomb.CreatedAsPowerup);
			Assert.True(cameleon.GetObject().EverUsed);
			Assert.False(bombAndLine.GetObject().EverUsed);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		[Fact]
		public void TappingASelectedBoosterAgainUnselectsIt()
		{
			var controllers = StartMeta();
			var cameleon = (BoostersController)controllers.Get(MetaResourceType.Cameleon);

			var button = HUDButton(cameleon);
			button.onClick.Invoke();
			button.onClick.Invoke();

			Assert.False(cameleon.GetObject().Selected);
			Assert.True(cameleon.GetObject().EverSelected);
			Assert.Empty(BoostersController.TakeSelectedBoosters());
			Assert.Equal(2, cameleon.Count());
		}

		/// <summary>The meta data reloaded by an app restart (as after a cloud save is downloaded) are new objects: the boosters chosen then are the ones taken.</summary>
		[Fact]
		public void BoosterSelectedAfterARestartIsTaken()
		{
			StartMeta();
			App.Restart("test restart", RestartMode.Soft);
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.None && Meta.Initialized && MetaControllers.Initialized, 200));
			var bombAndLine = (BoostersController)MetaControllers.Instance.Get(MetaResourceType.BombAndLine);

			HUDButton(bombAndLine).onClick.Invoke();
			var taken = BoostersController.TakeSelectedBoosters();

			Assert.Equal(new[] { bombAndLine.GetObject() }, taken);
			Assert.Equal(1, bombAndLine.Count());
		}

		[Fact]
		public void BombAndLineBoosterMakesABombBesideALine_ButNotOnTheFirstTryOfItsTutorialLevel()
		{
			var controllers = StartMeta();
			var bombAndLine = (BoostersController)controllers.Get(MetaResourceType.BombAndLine);
			HUDButton(bombAndLine).onClick.Invoke();
			var data = Level();

			var board = Match3Board.Start(data);
			Assert.Equal(new[] { true, false }, ActivateBoosters(board));
			var specials = Specials(board);
			Assert.Equal(2, specials.Count);
			var bomb = Assert.Single(specials.OfType<M3_BombOrb>());
			var line = Assert.Single(specials.OfType<M3_LineOrb>());
			Assert.Equal(1, Math.Abs(bomb.Field.BoardPosition.x - line.Field.BoardPosition.x) + Math.Abs(bomb.Field.BoardPosition.y - line.Field.BoardPosition.y));

			UnityEngine.Object.Destroy(board.gameObject);
			EngineLoop.RunFrames(1);
			data.m_isBoosterTutorialLevel = true;
			board = Match3Board.Start(data);
			board.Level.Tries = 1;
			Assert.Equal(new[] { true, false }, ActivateBoosters(board));
			Assert.Empty(Specials(board));
			Assert.True(bombAndLine.GetObject().EverUsed);
		}
	}
}
