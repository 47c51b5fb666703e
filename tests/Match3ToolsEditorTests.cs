/*
 * The level editor's scene is built in code and driven through the editor's public methods. The
 * constructor registers a game level, its collect task, a grass task and a level numbered 1 under
 * "ToolsMeta/". This gives the editor's level list and saves a game level to show and copy. Scene
 * builds the root inactive and wires every reference by field name with Set, Part and Fill, then
 * activates the root so the editor starts up on a complete scene. Fill fills the empty serialized
 * fields of editor-assembly components with new children, registered prefabs or fixed-size arrays,
 * and it recurses through Part and Prefab. Tests edit cells with Drag and editor commands, then
 * check playtests, saves, proposed names, resizing and the level filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using M3_LevelEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Direction = M3_Utils.Direction;
using Editor = M3_LevelEditor.M3_LevelEditor;

namespace Game.Tests
{
	/// <summary>
	/// The level editor's scene as it holds it: the editor with its level loader, its parameter panels (input fields,
	/// toggles, dropdowns), the editable board with its symbol managers, the level dropdown and the file name field; the
	/// board prefab for playtests; the game's levels and tasks in the meta data.
	/// </summary>
	public class Match3ToolsEditorTests : Match3ToolsMetaTest
	{
		/// <summary>
		/// Kept so tests can check that saves are separate copies and that the game level itself is
		/// left unchanged.
		/// </summary>
		readonly M3_LevelData m_gameLevel;

		public Match3ToolsEditorTests()
		{
			// Five rows of five give the 25 fields a saved copy must have, and the 20 moves it
			// must keep.
			m_gameLevel = Match3Board.Level(20, 4, ".....", ".....", ".....", ".....", ".....");
			m_gameLevel.name = "Level1Data";
			// Task returns the task it adds, and its count of 12 reappears as the saved level's
			// m_task1Count.
			Resources.Add("ToolsMeta/CollectColor1", Match3Board.Task(m_gameLevel, MetaMatch3TaskType.CollectColor1, 12));
			var grass = ScriptableObject.CreateInstance<MetaMatch3Task>();
			grass.name = "DestroyGrass";
			grass.m_taskType = MetaMatch3TaskType.DestroyGrass;
			Resources.Add("ToolsMeta/DestroyGrass", grass);
			Resources.Add("ToolsMeta/Level1Data", m_gameLevel);
			// The number 1 and the data name make the dropdown entry "1  (Level1Data)".
			var level = new MetaMatch3Level(m_gameLevel) { m_number = 1, m_path = null };
			level.name = "Level1";
			Resources.Add("ToolsMeta/Level1", level);
		}

		// ---- the editor's scene ----

		static Editor Scene()
		{
			var root = new GameObject("LevelEditor");
			// Components added to an inactive object do not start until it is activated, so they
			// start only once every reference is wired.
			root.SetActive(false);
			var editor = root.AddComponent<Editor>();
			root.AddComponent<M3_LevelLoader>();
			Set(editor, "m_levelParameters", Part<M3_EditorLevelParametersController>(root, "LevelParameters"));
			Set(editor, "m_gameParameters", Part<M3_EditorGameParametersController>(root, "GameParameters"));
			Set(editor, "m_specialModesParameters", Part<M3_EditorSpecialModesParameterController>(root, "SpecialModes"));
			Set(editor, "m_melonList", Part<M3_EditorMelonListController>(root, "Melons"));
			var predefined = Part<M3_EditorPredefinedOrbsParametersController>(root, "PredefinedOrbs");
			// The predefined-orbs panel also needs its own reference back to the editor.
			Set(predefined, "m_levelEditor", editor);
			Set(editor, "m_predefinedOrbsParameters", predefined);
			Set(editor, "m_editableBoard", Board(root));
			var select = Part<M3_EditorLevelSelect>(root, "LevelSelect");
			var dropdown = Get<TMP_Dropdown>(select, "levelDropdown");
			// The level dropdown is created by Fill on the level select; it gets a caption child
			// to show the selected option in.
			dropdown.captionText = Part<TextMeshProUGUI>(dropdown.gameObject, "Caption");
			Set(editor, "m_levelSelector", select);
			var filename = Part<InputField>(root, "Filename");
			// The proposed file name is read from this placeholder.
			filename.placeholder = Part<Text>(filename.gameObject, "Placeholder");
			Set(editor, "m_filenameInput", filename);
			Set(editor, "m_tapFieldSelectedPrefab", Resources.AddPrefab("Editor/Selected"));
			Set(editor, "m_tapFieldSelectedParent", Part<Transform>(root, "Selection"));
			// Playtests instantiate this board, which carries the AI child.
			Set(editor, "m_playableBoardPrefab", Match3ToolsBoard.Prefab().GetComponent<M3_Board>());
			// Its six rows of six make the 36 fields that playtests of a level started with
			// CreateNew wait for.
			var template = Match3Board.Level(25, 4, "......", "......", "......", "......", "......", "......");
			template.name = "Template";
			Set(editor, "m_levelTemplate", template);
			root.SetActive(true);
			// Two frames let the startup of the newly active scene run.
			EngineLoop.RunFrames(2);
			return editor;
		}

		static M3_EditorBoard Board(GameObject root)
		{
			var go = new GameObject("EditableBoard");
			go.transform.SetParent(root.transform, false);
			var board = go.AddComponent<M3_EditorBoard>();
			// The board's own serialized fields are filled first; the managers below overwrite
			// only the ones named here.
			Fill(board);
			var contents = Part<M3_EditorContentSymbolManager>(go, "Contents");
			// One content symbol per SymbolKind, each on a child named after its kind.
			foreach (SymbolKind kind in Enum.GetValues(typeof(SymbolKind)))
			{
				var symbol = Part<M3_EditorContentSymbol>(contents.gameObject, kind.ToString());
				symbol.kind = kind;
				symbol.color = -1;
			}
			Set(board, "m_contentSymbolManager", contents);
			Set(board, "m_overlaySymbolManager", Symbols<M3_EditorOverlaySymbolManager>(go, "Cages", "m_overlayPrefabs"));
			Set(board, "m_iceOverlaySymbolManager", Symbols<M3_EditorOverlaySymbolManager>(go, "Ice", "m_overlayPrefabs"));
			Set(board, "m_underlaySymbolManager", Symbols<M3_EditorUnderlaySymbolManager>(go, "Underlays", "m_underlayPrefabs"));
			Set(board, "m_rabbitUnderlaySymbolManager", Symbols<M3_EditorUnderlaySymbolManager>(go, "Rabbits", "m_underlayPrefabs"));
			var gravity = Part<M3_EditorGravitySymbolManager>(go, "Gravity");
			// One gravity symbol per Direction, each with its own registered prefab.
			Set(gravity, "m_symbols", Enum.GetValues(typeof(Direction)).Cast<Direction>()
				.Select(d => new M3_EditorGravitySymbol { direction = d, prefab = Resources.AddPrefab("Editor/Gravity" + d) }).ToList());
			Set(board, "m_gravitySymbolManager", gravity);
			return board;
		}

		static T Symbols<T>(GameObject parent, string name, string field) where T : Component
		{
			var manager = Part<T>(parent, name);
			// Three prefabs per manager, registered as name1 to name3, for example
			// "Editor/Cages1".
			Set(manager, field, Enumerable.Range(1, 3).Select(i => Resources.AddPrefab("Editor/" + name + i)).ToArray());
			return manager;
		}

		/// <summary>A child holding T, its own serialized UI and references filled as the scene wires them.</summary>
		static T Part<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			// A GameObject already carries its Transform, so that one is returned instead of being
			// added.
			var c = typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
			Fill(c);
			return c;
		}

		static T Prefab<T>(string name) where T : Component
		{
			// Like Part, but the component sits on a prefab registered under "Editor/" and the
			// field's name.
			var c = Resources.AddPrefab("Editor/" + name).AddComponent<T>();
			Fill(c);
			return c;
		}

		static void Fill(Component c)
		{
			// Only components from the editor's assembly are filled; UI and engine components keep
			// their defaults.
			if (c.GetType().Assembly != typeof(Editor).Assembly) return;
			// Walks from the concrete type up to MonoBehaviour. DeclaredOnly lists each field
			// once, at the type that declares it.
			for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Only fields Unity serializes are filled: public ones or ones marked
					// SerializeField.
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					var value = f.GetValue(c);
					// Fields already set are skipped: a non-null value, a live Unity object, or a
					// non-empty collection. A destroyed Unity object compares equal to null here,
					// so it is refilled.
					if (!(value == null || (value is UnityEngine.Object o && o == null) || (value is ICollection col && col.Count == 0))) continue;
					var ft = f.FieldType;
					// A field whose name contains "prefab" gets a registered prefab, not a child
					// object.
					bool prefab = f.Name.ToLowerInvariant().Contains("prefab");
					object v = null;
					if (ft == typeof(GameObject)) v = prefab ? Resources.AddPrefab("Editor/" + f.Name) : Part<Transform>(c.gameObject, f.Name).gameObject;
					else if (ft == typeof(Transform)) v = Part<Transform>(c.gameObject, f.Name);
					else if (ft == typeof(InputField[])) v = Enumerable.Range(0, 6).Select(i => Part<InputField>(c.gameObject, f.Name + i)).ToArray();
					else if (ft == typeof(Toggle[])) v = Enumerable.Range(0, 9).Select(i => Part<Toggle>(c.gameObject, f.Name + i)).ToArray();
					else if (ft == typeof(List<InputField>)) v = Enumerable.Range(0, 3).Select(i => Part<InputField>(c.gameObject, f.Name + i)).ToList();
					else if (ft == typeof(List<Dropdown>)) v = Enumerable.Range(0, 3).Select(i => Part<Dropdown>(c.gameObject, f.Name + i)).ToList();
					else if (ft == typeof(Color[])) v = Enumerable.Range(0, 8).Select(i => new Color(i / 8f, 0, 0)).ToArray();
					else if (ft == typeof(List<M3_EditorMelonListElement>)) v = new List<M3_EditorMelonListElement>();
					else if (typeof(Component).IsAssignableFrom(ft) && ft != typeof(M3_LevelEditor.M3_LevelEditor))
						v = prefab ? (object)typeof(Match3ToolsEditorTests).GetMethod(nameof(Prefab), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(ft).Invoke(null, new object[] { f.Name })
							: typeof(Match3ToolsEditorTests).GetMethod(nameof(Part), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(ft).Invoke(null, new object[] { c.gameObject, f.Name });
					// Types not matched above leave v null, and the field keeps its value. Part
					// and Prefab call Fill again, so nested components are filled down the tree.
					// The editor itself is left out of the component case so no second editor is
					// made.
					if (v != null) f.SetValue(c, v);
				}
		}

		/// <summary>
		/// Fields are set and read by name through Match3Board's helpers.
		/// </summary>
		static void Set(object target, string field, object value) { Match3Board.Set(target, field, value); }
		static T Get<T>(object target, string field) { return (T)Match3Board.Get(target, field); }

		static M3_EditorField Cell(Editor editor, int x, int y)
		{
			// Single requires exactly one field at the position and throws otherwise.
			return Get<M3_EditorBoard>(editor, "m_editableBoard").GetFieldList().Single(f => f.BoardPosition == new Vector2Int(x, y));
		}

		/// <summary>The editor's input: the mouse goes down on one cell, drags over the others, and is let go.</summary>
		static void Drag(Editor editor, params Vector2Int[] cells)
		{
			// cells[0] starts the drag, so at least one cell is needed; the rest are toggled in
			// the order given.
			editor.StartTogglingByDrag(Cell(editor, cells[0].x, cells[0].y));
			foreach (var c in cells.Skip(1)) editor.ToggleByDrag(Cell(editor, c.x, c.y));
		}

		static Vector2Int P(int x, int y) { return new Vector2Int(x, y); }

		// ---- tests ----

		[Fact]
		public void CellsEditedBySelectionAndByBrushArePlayedInThePlaytest()
		{
			StartMeta();
			var editor = Scene();
			editor.CreateNew();

			// In Select mode a drag selects cells for the commands that follow.
			editor.SetEditMode((int)EditMode.Select);
			Drag(editor, P(0, 5), P(1, 5));
			editor.ChangeColorForSelected(3);
			editor.DeselectAll();
			Drag(editor, P(5, 2));
			editor.ChangeGravityDirectionForSelected((int)Direction.Right);
			// In Brush mode, dragging paints the chosen wall kind straight onto each cell, without
			// selecting it.
			editor.SetEditMode((int)EditMode.Brush);
			editor.ChangeKindForSelected((int)EditKind.Wall);
			Drag(editor, P(2, 3), P(3, 3), P(4, 3));

			editor.StartPlayTest();
			var board = M3_Board.Instance;
			// Waits up to 30 frames for all 36 fields of the six-by-six level.
			Assert.True(RunUntil(() => board.GetFieldList().Count == 36, 30));
			EngineLoop.RunFrames(2);

			Assert.Equal(3, board.Orb(0, 5).Color);
			Assert.Equal(3, board.Orb(1, 5).Color);
			Assert.All(Enumerable.Range(2, 3), x => Assert.True(board.Orb(x, 3) == null && !board.Field(x, 3).CanKeepOrb));
			Assert.Equal(Direction.Right, board.Field(5, 2).MainDirection);
			// The unselected neighbour keeps gravity Down, so only the selected cell changed.
			Assert.Equal(Direction.Down, board.Field(5, 1).MainDirection);
			// The editable board is hidden while the playtest runs and is shown again when it
			// ends.
			Assert.False(Get<M3_EditorBoard>(editor, "m_editableBoard").gameObject.activeSelf);

			editor.EndPlayTest();
			EngineLoop.RunFrames(1);
			Assert.Null(M3_Board.Instance);
			Assert.True(Get<M3_EditorBoard>(editor, "m_editableBoard").gameObject.activeSelf);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		[Fact]
		public void SavedLevelIsListedAndLoadsBackAsItWasSaved()
		{
			StartMeta();
			var editor = Scene();
			var select = Get<M3_EditorLevelSelect>(editor, "m_levelSelector");
			// The selector starts on the registered game level, and CreateBoard builds from it.
			Assert.Same(m_gameLevel, select.GetSelectedLevel());
			editor.CreateBoard();
			editor.SetEditMode((int)EditMode.Select);
			Drag(editor, P(1, 1));
			editor.ChangeKindForSelected((int)EditKind.GrassStage2);
			Get<InputField>(editor, "m_filenameInput").text = "MyLevel";

			editor.Save();

			// Saves go to a JSON file named after the file name field, in M3_Levels under
			// persistentDataPath.
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "M3_Levels", "MyLevel.json")));
			var dropdown = Get<TMP_Dropdown>(select, "levelDropdown");
			// Game levels are listed as number plus data name; a saved file is listed by its name
			// alone.
			Assert.Equal(new[] { "1  (Level1Data)", "(MyLevel)" }, dropdown.options.Select(o => o.text));
			var saved = select.GetSelectedLevel();
			Assert.Equal("MyLevel", saved.name);
			Assert.NotSame(m_gameLevel, saved);
			Assert.Equal(m_gameLevel.m_boardSize, saved.m_boardSize);
			Assert.Equal(20, saved.m_movesCount);
			Assert.Same(m_gameLevel.m_task1, saved.m_task1);
			Assert.Equal(12, saved.m_task1Count);
			Assert.Equal(m_gameLevel.m_colorBalance.Start, saved.m_colorBalance.Start);
			Assert.Equal(25, saved.m_fieldsDefinition.Count);
			// Fields are stored row by row, so (1,1) on a five-wide board is index 1*5+1 = 6.
			Assert.Equal(2, saved.m_fieldsDefinition[1 * 5 + 1].GrassStage);
			Assert.Equal(0, m_gameLevel.m_fieldsDefinition[1 * 5 + 1].GrassStage);

			// Rebuilding now loads the saved level, which the save left selected.
			editor.CreateBoard();
			Assert.Equal(2, Cell(editor, 1, 1).Descriptor.GrassStage);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		/// <summary>The file name the editor proposes names the level's features: tasks, altered gravity, teleports.</summary>
		[Fact]
		public void ProposedNameTagsTheLevelsTasksAndGravityAndTeleports()
		{
			StartMeta();
			var editor = Scene();
			editor.CreateBoard();
			var placeholder = (Text)Get<InputField>(editor, "m_filenameInput").placeholder;
			editor.SetEditMode((int)EditMode.Select);

			editor.UpdateAutogeneratedFilename();
			// A level with no teleports or changed gravity gets the base name.
			Assert.Equal("C_00001", placeholder.text);

			Drag(editor, P(0, 0));
			editor.SetSelectedAsTeleport(true);
			editor.DeselectAll();
			Drag(editor, P(4, 4));
			editor.SetSelectedAsTeleport(false);
			editor.UpdateAutogeneratedFilename();
			Assert.Equal("C_T_00001", placeholder.text);

			// Removing the teleport from the still-selected (4,4) drops the T tag; gravity Up on
			// that cell adds GA.
			editor.ClearTeleportFromSelected();
			editor.ChangeGravityDirectionForSelected((int)Direction.Up);
			editor.UpdateAutogeneratedFilename();
			Assert.Equal("C_GA_00001", placeholder.text);
		}

		/// <summary>A board made wider and shorter keeps its cells, and its teleport joins the same two cells as before.</summary>
		[Fact]
		public void BoardMadeWiderAndShorter_KeepsItsTeleportBetweenTheSameCells()
		{
			StartMeta();
			var editor = Scene();
			editor.CreateBoard();
			editor.SetEditMode((int)EditMode.Select);
			Drag(editor, P(0, 1));
			editor.SetSelectedAsTeleport(true);
			editor.DeselectAll();
			Drag(editor, P(4, 1));
			editor.SetSelectedAsTeleport(false);
			editor.DeselectAll();

			// Seven wide and three tall gives 21 fields.
			editor.ChangeBoardSize(new Vector2Int(7, 3));

			var board = Get<M3_EditorBoard>(editor, "m_editableBoard");
			Assert.Equal(21, board.GetFieldList().Count);
			// Teleport links are written into the descriptors before the entrance's descriptor is
			// read.
			board.SaveTeleportDescriptors();
			// The entrance at (0,1) still points to the index of the exit at (4,1) after the
			// resize.
			Assert.Equal(Cell(editor, 4, 1).Index, Cell(editor, 0, 1).Descriptor.TeleportIndex);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		/// <summary>
		/// While the level list is open, typed characters make a filter and Enter applies it (the list closes and opens
		/// again with the matching levels); closing the list drops the filter and brings every level back, the selection kept.
		/// </summary>
		[Fact]
		public void TypedFilterNarrowsTheLevelList_ClosingTheListBringsEveryLevelBack()
		{
			StartMeta();
			var editor = Scene();
			editor.CreateNew();
			Get<InputField>(editor, "m_filenameInput").text = "Forest";
			// Saves a second level, so the filter has two entries to choose between.
			editor.Save();
			var select = Get<M3_EditorLevelSelect>(editor, "m_levelSelector");
			var dropdown = Get<TMP_Dropdown>(select, "levelDropdown");
			string[] all = { "1  (Level1Data)", "(Forest)" };
			void Filter(string typed)
			{
				dropdown.Show();
				Input.TypeText(typed + "\n");
				EngineLoop.RunFrames(1);
				dropdown.Hide();
				EngineLoop.RunFrames(1);
				// The list reopens by itself after Enter applies the filter.
				Assert.True(dropdown.IsExpanded);
			}
			void Close()
			{
				dropdown.Hide();
				EngineLoop.RunFrames(2);
			}

			// Typed "for" matches "Forest" whatever the letters' case.
			Filter("for");
			Assert.Equal(new[] { "(Forest)" }, dropdown.options.Select(o => o.text));
			Close();
			Assert.Equal(all, dropdown.options.Select(o => o.text));
			// The saved level stays selected through filtering and closing.
			Assert.Equal("Forest", select.GetSelectedLevel().name);

			Filter("zzz");
			// A filter matching nothing leaves the list empty.
			Assert.Empty(dropdown.options);
			Close();
			Assert.Equal(all, dropdown.options.Select(o => o.text));
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}

		[Fact]
		public void SpawnerPaintedInTheEditorSpawnsItsColourInThePlaytest()
		{
			StartMeta();
			var editor = Scene();
			editor.CreateNew();
			editor.SetEditMode((int)EditMode.Select);
			Drag(editor, P(2, 4));

			editor.ChangeKindForSelected((int)EditKind.SpawnerStage3);
			// The colour is set after the kind, on the same selected cell.
			editor.ChangeColorForSelected(2);
			editor.StartPlayTest();
			var board = M3_Board.Instance;
			Assert.True(RunUntil(() => board.GetFieldList().Count == 36, 30));

			// The playtest puts a spawner orb at the painted cell, spawning the colour chosen.
			var spawner = Assert.IsType<M3_SpawnerOrb>(board.Orb(2, 4));
			Assert.Equal(2, spawner.SpawnedColor);
			Assert.Equal(0, EngineLoop.ExceptionCount);
		}
	}
}
