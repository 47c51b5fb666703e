/*
 * Runs the match-3 level editor: a level asset is loaded through the loader into the editable
 * board and the parameter panels, and edits go to a list of selected fields, each shown by a
 * marker object. In Select mode, each ChangeXForSelected call edits the selection directly. In
 * Brush mode, the call stores itself in the brush and returns. The brush later replays it with
 * ApplyInProgress set, so the same method falls through and edits the one field the brush has
 * temporarily selected. Prepare copies the board descriptors and panel values into a fresh level
 * copy, which the play test, saving and name generation read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Newtonsoft.Json;
using AM;
using AM.MetaSystem;
using AM.SaveSystem;

namespace M3_LevelEditor
{
    public class M3_LevelEditor : MonoBehaviour
    {
        [SerializeField] M3_EditorLevelParametersController m_levelParameters;
        [SerializeField] M3_EditorGameParametersController m_gameParameters;
        [SerializeField] M3_EditorSpecialModesParameterController m_specialModesParameters;
        [SerializeField] M3_EditorMelonListController m_melonList;
        [SerializeField] M3_EditorPredefinedOrbsParametersController m_predefinedOrbsParameters;
        
        [SerializeField] M3_Board m_playableBoardPrefab;    
        [SerializeField] M3_EditorBoard m_editableBoard;
        [SerializeField] GameObject m_tapFieldSelectedPrefab;
        [SerializeField] Transform m_tapFieldSelectedParent;
        [SerializeField] M3_EditorLevelSelect m_levelSelector;
        [SerializeField] InputField m_filenameInput;
        [SerializeField] M3_LevelData m_levelTemplate;
        /// <summary>
        /// Filled by Prepare with a copy of the loaded level plus the current board and panel
        /// values.
        /// </summary>
        [HideInInspector] public M3_LevelData levelEdited;

        M3_LevelLoader m_loader;
        /// <summary>
        /// Set only by CreateBoard and ChangeBoardSize, so the methods that loop over all fields
        /// need a board created first.
        /// </summary>
        List<M3_EditorField> m_fields;
        /// <summary>
        /// Fields currently selected; each has one marker in m_selectionView, matched by field
        /// Index.
        /// </summary>
        List<M3_EditorField> m_selectedToEdit;
        List<M3_EditorFieldSelection> m_selectionView;
        string m_CurrentAssetName;
        /// <summary>
        /// Whether the current select-mode drag adds (true) or removes (false) fields; the field
        /// where the drag began fixes it.
        /// </summary>
        bool m_stateToSetByDrag;
        M3_Board m_playtestObject;
        Camera m_Camera;

        EditMode m_currentEditMode = EditMode.Brush;
        /// <summary>
        /// Created with the editor; Awake gives the brush this editor so SetEffect can apply
        /// effects to the preview.
        /// </summary>
        M3_Brush m_Brush = new M3_Brush();

        /// <summary>
        /// Set by ChangeColorForSelected before the mode check, so it records the color in both
        /// Select and Brush mode.
        /// </summary>
        public int LastSelectedColor { get; private set; }
        public Vector2Int BoardSize
        {
            get
            {
                // Unity's null check also catches a destroyed board, and either case gives (0, 0).
                if (!m_editableBoard) return Vector2Int.zero;
                return m_editableBoard.BoardSize; 
            }
        }



        #region init
        /// <summary>
        /// Selection lists are created here so they exist before Start and before any board is
        /// built.
        /// </summary>
        public void Awake()
        {
            m_selectedToEdit = new List<M3_EditorField>();
            m_selectionView = new List<M3_EditorFieldSelection>();
            m_loader = GetComponent<M3_LevelLoader>();
            m_Brush.LevelEditor = this;
        }

        IEnumerator Start()
        {
            // These listeners keep field permissions in step with the melon list: removing a melon
            // renumbers the stored ids, and clearing the list clears every permission.
            m_melonList.OnMelonRemoved.AddListener(CorrectMelonPermissionsIds);
            m_melonList.OnMelonListCleared.AddListener(ClearMelonPermissions);

            // The UI camera is fetched only after the camera manager reports it is initialized;
            // while m_Camera stays null, OnGUI does nothing.
            yield return AM.CameraSystem.CameraManager.WaitUntilInitialized();

            if (AM.CameraSystem.CameraManager.Instance.GetCamera(AM.CameraSystem.AMCameraType.UI) != null)
            {
                m_Camera = AM.CameraSystem.CameraManager.Instance.GetCamera(AM.CameraSystem.AMCameraType.UI).CameraObject;
            }

            if (m_Camera == null)
            {
                Debug.LogError("EditorInput: UI Camera not found");
            }
        }

        /// <summary>
        /// Runs on every GUI event and makes the brush preview follow the cursor.
        /// </summary>
        public void OnGUI()
        {
            // The preview moves only in Brush mode; in other modes it stays where SetEditMode
            // parked it.
            if (m_currentEditMode != EditMode.Brush || m_Camera == null) return;

            Vector3 worldSpacePosition;
            Event mousePosition = Event.current;
            Vector2 mouseScreenSpace;
            Vector2 offsetFromCursor = new Vector2(30, -30);
            mouseScreenSpace.x = mousePosition.mousePosition.x;
            // GUI mouse y counts from the top, while screen space counts from the bottom, so y is
            // flipped against pixelHeight; e.g. with a height of 1080, GUI y 100 becomes screen y
            // 980.
            mouseScreenSpace.y = m_Camera.pixelHeight - mousePosition.mousePosition.y;

            // The (30, -30) offset puts the preview right of and below the cursor, since screen y
            // falls going down. Using nearClipPlane as z gives a point on the camera's near plane.
            worldSpacePosition = m_Camera.ScreenToWorldPoint(new Vector3(mouseScreenSpace.x+ offsetFromCursor.x, mouseScreenSpace.y+ offsetFromCursor.y, m_Camera.nearClipPlane));

            // The preview's view is rebuilt only after SetEffect or Clear has marked it dirty, not
            // on every GUI event.
            if (m_Brush.RefreshRequired)
            {
                m_editableBoard.RefreshEditorField(m_Brush.BrushPreview);
                m_Brush.RefreshRequired = false;
            }
            m_Brush.BrushPreview.WorldPosition = worldSpacePosition;
            m_Brush.BrushPreview.SetPreviewTransform();
        }
        #endregion

        #region board

        /// <summary>
        /// Loads the level chosen in the selector. Its asset name fills the filename field and
        /// becomes the current asset name, which CreateNew sets to null instead.
        /// </summary>
        public void CreateBoard()
        {
            DeselectAll();

            CreateBoard(m_levelSelector.GetSelectedLevel());
            m_filenameInput.text = m_levelSelector.GetSelectedLevel().name;
            m_CurrentAssetName = m_filenameInput.text;
        }

        /// <summary>
        /// Starts from m_levelTemplate and shows a generated name as the filename placeholder,
        /// leaving the filename text itself unchanged.
        /// </summary>
        public void CreateNew()
        {
            DeselectAll();

            CreateBoard(m_levelTemplate);
            m_CurrentAssetName = null;

            UpdateAutogeneratedFilename();
        }

        /// <summary>
        /// Clears the selection before resizing and re-reads the field list afterwards, so later
        /// selection calls see the resized board; the predefined orbs panel then updates its column
        /// count.
        /// </summary>
        public void ChangeBoardSize(Vector2Int newSize)
        {
            DeselectAll();
            m_editableBoard.ChangeBoardSize(newSize);
            m_fields = m_editableBoard.GetFieldList();
            m_predefinedOrbsParameters.RefreshColumnCount();
        }
        #endregion

        #region selection

        /// <summary>
        /// DeselectField destroys only markers, so the list is cleared after the loop instead of
        /// being changed while it is enumerated.
        /// </summary>
        public void DeselectAll()
        {
            foreach (M3_EditorField field in m_selectedToEdit)
                DeselectField(field);
            m_selectedToEdit.Clear();
        }

        /// <summary>
        /// SelectField adds the field to the list itself, while the deselect path has to remove it
        /// explicitly.
        /// </summary>
        public void ToggleSelection(M3_EditorField field)
        {
            if (!m_selectedToEdit.Contains(field))
                SelectField(field);
            else
            {
                DeselectField(field);
                m_selectedToEdit.Remove(field);
            }
        }
        
        /// <summary>
        /// Already selected fields are skipped so that no field gets a second marker.
        /// </summary>
        public void SelectAll()
        {
            foreach (M3_EditorField field in m_fields)
            {
                if (!m_selectedToEdit.Contains(field))
                    SelectField(field);
            }
        }

        public void InvertSelection()
        {
            foreach (M3_EditorField field in m_fields)
            {
                ToggleSelection(field);
            }
        }

        /// <summary>
        /// Begins a drag on a field. In Select mode, the starting field decides the drag's
        /// direction: starting on an unselected field selects it and makes the rest of the drag
        /// only add fields, and starting on a selected one makes it only remove fields. In Brush
        /// mode, each field the drag touches is painted.
        /// </summary>
        public void StartTogglingByDrag(M3_EditorField field)
        {
            switch (m_currentEditMode)
            {
                case EditMode.Select:
                    m_stateToSetByDrag = !m_selectedToEdit.Contains(field); // selection state to set is now be determined by starting field - whether it was selected or not
                    ToggleSelection(field);       
                    break;
                case EditMode.Brush:
                    m_Brush.Apply(this, field);
                    break;
                default:
                    Debug.LogError("Unsupported Edit Mode.");
                    break;
            }
        }

        /// <summary>
        /// Continues a drag. In Select mode, fields only move toward m_stateToSetByDrag and are
        /// never toggled back, so passing over the same field twice leaves it unchanged.
        /// </summary>
        public void ToggleByDrag(M3_EditorField field)
        {
            switch (m_currentEditMode)
            {
                case EditMode.Select:
                    if (m_stateToSetByDrag && !m_selectedToEdit.Contains(field))
                        SelectField(field);
                    else if (!m_stateToSetByDrag && m_selectedToEdit.Contains(field))
                    {
                        DeselectField(field);
                        m_selectedToEdit.Remove(field);
                    }

                    break;
                case EditMode.Brush:
                    m_Brush.Apply(this, field);
                    break;
                default:
                    Debug.LogError("Unsupported Edit Mode.");
                    break;
            }
        }

        /// <summary>
        /// In Brush mode, a right click drops all brush effects and resets the preview to empty.
        /// </summary>
        public void OnRightClick()
        {
            if (m_currentEditMode == EditMode.Brush)
                m_Brush.Clear();
        }
        
        #endregion

        #region PlayMode

        /// <summary>
        /// Needs a loaded board, since Prepare reads the loader's level and the board's
        /// descriptors.
        /// </summary>
        public void StartPlayTest()
        {
            Prepare();

            m_editableBoard.gameObject.SetActive(false);
            // The prefab is deactivated only for the Instantiate call, so the copy starts inactive
            // and receives its level data through LoadData before it is activated. The prefab
            // itself is reactivated right after.
            m_playableBoardPrefab.gameObject.SetActive(false);
            m_playtestObject = Instantiate(m_playableBoardPrefab);
            m_playableBoardPrefab.gameObject.SetActive(true);
            // The play test runs on a new MetaMatch3Level wrapping levelEdited, which is stored as
            // the current level.
            MetaMatch3Level.CurrentLevel = new MetaMatch3Level(levelEdited);
            m_playtestObject.GetComponent<M3_LevelLoader>().LoadData(MetaMatch3Level.CurrentLevel);
            m_playtestObject.gameObject.SetActive(true);
        }

        public void EndPlayTest()
        {
            // Needs a prior StartPlayTest, since m_playtestObject is set only there.
            Destroy(m_playtestObject.gameObject);

            m_editableBoard.gameObject.SetActive(true);
        }
        #endregion

        #region Apply Effect
        /// <summary>
        /// The int is cast straight to EditMode. Values other than Select and Brush only log errors
        /// later in the drag and register methods. Selection and brush are cleared, and the preview
        /// is parked at (-1000, -1000) until OnGUI moves it again in Brush mode.
        /// </summary>
        public void SetEditMode(int mode)
        {
            m_currentEditMode = (EditMode)mode;
            DeselectAll();
            m_Brush.Clear();
            m_Brush.BrushPreview.WorldPosition = new Vector2(-1000, -1000);
            m_Brush.BrushPreview.SetPreviewTransform();
        }

        /// <summary>
        /// Returns true when the call has been stored as a brush effect, telling the caller to
        /// return without editing the selection. It returns false in Select mode and during Apply,
        /// so the caller then edits m_selectedToEdit.
        /// </summary>
        private bool RegisterBrushEffect(string name, Action effect)
        {
            switch (m_currentEditMode)
            {
                case EditMode.Select:
                    return false;
                case EditMode.Brush:
                    // During Apply, the stored action calls back into the same method; returning
                    // false here lets that call edit the field the brush selected instead of
                    // registering itself again.
                    if (m_Brush.ApplyInProgress) return false;
                    // The name is the dictionary key, so actions sharing a name replace each
                    // other. For example, the three melon actions all use "Melon", so only the
                    // latest is kept.
                    m_Brush.SetEffect(name, effect);
                    return true;
                default:
                    Debug.LogError("Unsupported Edit Mode.");
                    return false;
            }
        }

        /// <summary>
        /// Sets both the orb color and the spawner color of each selected field.
        /// </summary>
        public void ChangeColorForSelected(int color)
        {
            LastSelectedColor = color;

            if (RegisterBrushEffect("Color", () => ChangeColorForSelected(color)))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                field.Descriptor.OrbColor = color;
                field.Descriptor.SpawnerColor = color;
            }
            m_editableBoard.RefreshEditorFieldsView();
        }

        public void ChangeKindForSelected(int kind)
        {
            if (RegisterBrushEffect("Kind", () => ChangeKindForSelected(kind)))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                // ResetFieldKind runs first for every field, so an unsupported kind, which only
                // logs an error, still leaves the field as the reset left it.
                ResetFieldKind(field);
                switch ((EditKind)kind)
                {
                    case EditKind.Orb:
                        field.Descriptor.Empty = false;
                        break;
                    case EditKind.Fish:
                        field.Descriptor.SpecialOrbType = M3_SpecialOrbType.Fish;
                        break;
                    case EditKind.LineHor:
                        field.Descriptor.SpecialOrbType = M3_SpecialOrbType.Line_Horizontal;
                        break;
                    case EditKind.LineVer:
                        field.Descriptor.SpecialOrbType = M3_SpecialOrbType.Line_Vertical;
                        break;
                    case EditKind.Bomb:
                        field.Descriptor.SpecialOrbType = M3_SpecialOrbType.Bomb;
                        break;
                    case EditKind.PaintBomb:
                        field.Descriptor.SpecialOrbType = M3_SpecialOrbType.PaintBomb;
                        break;
                    case EditKind.ColorBomb:
                        field.Descriptor.SpecialOrbType = M3_SpecialOrbType.ColorBomb;
                        break;
                    case EditKind.Grass:
                        field.Descriptor.GrassStage = 1;
                        break;
                    case EditKind.GrassStage2:
                        field.Descriptor.GrassStage = 2;
                        break;
                    case EditKind.GrassStage3:
                        field.Descriptor.GrassStage = 3;
                        break;
                    case EditKind.Squid:
                        field.Descriptor.Squid = true;
                        break;
                    case EditKind.Bird:
                        field.Descriptor.Bird = true;
                        break;
                    case EditKind.Skip:
                        field.Descriptor.Skip = true;
                        break;
                    case EditKind.Wall:
                        field.Descriptor.Wall = true;
                        field.Descriptor.OrbColor = -1;
                        break;
                    case EditKind.Cloud:
                        field.Descriptor.CloudStage = 1;
                        break;
                    case EditKind.Licorice:
                        field.Descriptor.LicoriceStage = 1;
                        break;
                    case EditKind.Empty:
                        field.Descriptor.Empty = true;
                        break;
                    case EditKind.Feather:
                        field.Descriptor.Feather = true;
                        break;
                    case EditKind.FeatherEater:
                        field.Descriptor.FeatherEater = true;
                        break;
                    case EditKind.RabbitGrass:
                        field.Descriptor.RabbitGrassStage = 1;
                        break;
                    case EditKind.RabbitGrassStage2:
                        field.Descriptor.RabbitGrassStage = 2;
                        break;
                    case EditKind.RabbitGrassStage3:
                        field.Descriptor.RabbitGrassStage = 3;
                        break;
                    case EditKind.SpawnerStage3:
                        field.Descriptor.SpawnerStage = 3;
                        break;
                    case EditKind.GrassStage4:
                        field.Descriptor.GrassStage = 4;
                        break;
                    case EditKind.GrassStage5:
                        field.Descriptor.GrassStage = 5;
                        break;
                    case EditKind.LicoriceStage2:
                        field.Descriptor.LicoriceStage = 2;
                        break;
                    case EditKind.LicoriceStage3:
                        field.Descriptor.LicoriceStage = 3;
                        break;
                    default:
                        Debug.LogError("not implemented kind change");
                        break;
                }
            }

            m_editableBoard.RefreshEditorFieldsView();
        }

        /// <summary>
        /// The overlay value is stored as the cage stage of each selected field.
        /// </summary>
        public void ChangeOverlayForSelected(int overlay)
        {
            if (RegisterBrushEffect("Overlay", () => ChangeOverlayForSelected(overlay)))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                field.Descriptor.CageStage = overlay;
            }

            m_editableBoard.RefreshEditorFieldsView();
        }

        /// <summary>
        /// The value is stored as the ice stage of each selected field.
        /// </summary>
        public void ChangeIceOverlayForSelected(int overlay)
        {
            if (RegisterBrushEffect("Ice", () => ChangeIceOverlayForSelected(overlay)))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                field.Descriptor.IceStage = overlay;
            }

            m_editableBoard.RefreshEditorFieldsView();
        }

        public void ChangeRabbitUnderlayForSelected(bool rabbit)
        {
            if (RegisterBrushEffect("Rabbit", () => ChangeRabbitUnderlayForSelected(rabbit)))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                field.Descriptor.Rabbit = rabbit;
            }

            m_editableBoard.RefreshEditorFieldsView();
        }

        public void ChangeUnderlayForSelected(int underlay)
        {
            if (RegisterBrushEffect("Underlay", () => ChangeUnderlayForSelected(underlay)))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                field.Descriptor.UnderlayStage = underlay;
            }

            m_editableBoard.RefreshEditorFieldsView();
        }
        
        public void ChangeGravityDirectionForSelected(int gravity)
        {
            if (RegisterBrushEffect("Gravity", () => ChangeGravityDirectionForSelected(gravity)))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                field.Descriptor.GravDir = (M3_Utils.Direction)gravity;
            }

            m_editableBoard.RefreshEditorFieldsView();
        }

        public void ChangeSpawnIndicatorForSelected(bool isSpawn)
        {
            if (RegisterBrushEffect("Spawn", () => ChangeSpawnIndicatorForSelected(isSpawn)))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                field.Descriptor.Spawn = isSpawn;
            }

            m_editableBoard.RefreshEditorFieldsView();
        }

        /// <summary>
        /// Adding skips ids the melon list doesn't contain and ids already present, and creates the
        /// permission list on first use. Removing does nothing when the list is missing or lacks
        /// the id.
        /// </summary>
        public void ChangeMelonPermissionsForSelected(int melonId, bool add)
        {
            if (RegisterBrushEffect("Melon", () => ChangeMelonPermissionsForSelected(melonId,add)))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                if (add)
                {
                    if (m_melonList.MelonExists(melonId))
                    {
                        if (field.Descriptor.PossibleMelons == null) field.Descriptor.PossibleMelons = new List<int>();
                        if (!field.Descriptor.PossibleMelons.Contains(melonId))
                            field.Descriptor.PossibleMelons.Add(melonId);
                    }
                    else
                    {
                        Debug.LogFormat("Not adding melon permission, because melon {0} does not exist", melonId);
                    }
                }
                else
                {
                    if (field.Descriptor.PossibleMelons != null && field.Descriptor.PossibleMelons.Contains(melonId))
                        field.Descriptor.PossibleMelons.Remove(melonId);
                }
            }
            m_editableBoard.RefreshEditorFieldsView();
        }

        /// <summary>
        /// Replaces the current selection with every field whose permissions include melonId; if
        /// none match, the selection ends up empty.
        /// </summary>
        public void SelectFieldsWithMelonPermission(int melonId)
        {
            DeselectAll();
            List<M3_EditorField> fields = m_fields.FindAll(f => f.Descriptor.PossibleMelons != null && f.Descriptor.PossibleMelons.Contains(melonId));
            if (fields != null && fields.Count > 0)
            {
                foreach (var field in fields)
                {
                    SelectField(field);
                }
            }
        }

        public void AddAllMelonsPermissionsToSelected()
        {
            if (RegisterBrushEffect("Melon", () => AddAllMelonsPermissionsToSelected()))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                field.Descriptor.PossibleMelons = m_melonList.GetMelonIds();
            }
            m_editableBoard.RefreshEditorFieldsView();
        }

        public void ClearMelonPermissionsForSelected()
        {
            if (RegisterBrushEffect("Melon", () => ClearMelonPermissionsForSelected()))
                return;

            foreach (M3_EditorField field in m_selectedToEdit)
            {
                field.Descriptor.PossibleMelons?.Clear();
            }
            m_editableBoard.RefreshEditorFieldsView();
        }

        /// <summary>
        /// Hands the whole selection to the board at once. This shares the "Teleport" key with
        /// ClearTeleportFromSelected, so in Brush mode only the latest of the two is kept.
        /// </summary>
        public void SetSelectedAsTeleport(bool start)
        {
            if (RegisterBrushEffect("Teleport", () => SetSelectedAsTeleport(start)))
                return;

            m_editableBoard.AddTeleportInfo(m_selectedToEdit, start);
        }

        public void ClearTeleportFromSelected()
        {
            if (RegisterBrushEffect("Teleport", () => ClearTeleportFromSelected()))
                return;

            m_editableBoard.RemoveTeleportInfo(m_selectedToEdit);
        }
        #endregion

        #region Getters
        /// <summary>
        /// changes every melon permission id after removed one
        /// </summary>
        /// <param name="removedId"></param>
        private void CorrectMelonPermissionsIds(int removedId)
        {
            // Runs when a melon is removed from the list: the removed id is dropped and every
            // higher id moves down by one. Example: [1, 3, 4] with 3 removed becomes [1, 4] and
            // then [1, 3].
            foreach (var field in m_fields)
            {
                if (field.Descriptor.PossibleMelons != null)
                {
                    field.Descriptor.PossibleMelons.Remove(removedId);
                    for (int i = 0; i < field.Descriptor.PossibleMelons.Count; i++)
                    {
                        if (field.Descriptor.PossibleMelons[i] > removedId)
                            field.Descriptor.PossibleMelons[i]--;
                    }
                }
            }
            m_editableBoard.RefreshEditorFieldsView();
        }

        void CreateBoard(M3_LevelData template)
        {
            // The loader gets a new MetaMatch3Level wrapping the template, and the board and every
            // parameter panel then revert from the loader.
            m_loader.LoadData(new MetaMatch3Level(template));
            m_editableBoard.CreateBoard(m_loader);
            m_levelParameters.RevertLevelParameters(m_loader);
            m_gameParameters.RevertLevelParameters(m_loader);
            m_specialModesParameters.RevertLevelParameters(m_loader);
            m_predefinedOrbsParameters.RevertLevelParameters(m_loader);
            m_melonList.RevertMelonList(m_loader);
            m_fields = m_editableBoard.GetFieldList();
            // Public callers run DeselectAll first, which destroys the markers; these calls only
            // reset the lists for the new board.
            m_selectedToEdit.Clear();
            m_selectionView.Clear();
        }

        /// <summary>
        /// Runs when the melon list is cleared and empties the permissions of every field.
        /// </summary>
        void ClearMelonPermissions()
        {
            foreach (var field in m_fields)
            {
                field.Descriptor.PossibleMelons?.Clear();
            }
            m_editableBoard.RefreshEditorFieldsView();
        }

        /// <summary>
        /// Adds the field to the selection and spawns a marker from m_tapFieldSelectedPrefab at the
        /// field's world position. The marker is kept in m_selectionView so DeselectField can find
        /// it by field Index.
        /// </summary>
        void SelectField(M3_EditorField field)
        {
            m_selectedToEdit.Add(field);
            GameObject go = Instantiate(m_tapFieldSelectedPrefab, m_tapFieldSelectedParent);
            go.transform.position = field.WorldPosition;
            M3_EditorFieldSelection selection = go.AddComponent<M3_EditorFieldSelection>();
            selection.Init(field);
            m_selectionView.Add(selection);
        }

        /// <summary>
        /// Destroys only the marker. Callers remove the field from m_selectedToEdit themselves,
        /// which lets DeselectAll loop over that list and clear it afterwards.
        /// </summary>
        void DeselectField(M3_EditorField field)
        {
            M3_EditorFieldSelection selection = m_selectionView.Find(x => x.Index == field.Index);
            m_selectionView.Remove(selection);
            Destroy(selection.gameObject);
        }

        /// <summary>
        /// Rebuilds levelEdited from scratch on each call, so each play test, save and generated
        /// name sees the current edits.
        /// </summary>
        void Prepare()
        {
            // BOARD SETUP
            levelEdited = Instantiate(m_loader.Match3Level.m_levelData);
            // Teleport descriptors are saved on the board before the field descriptors are read
            // from it.
            m_editableBoard.SaveTeleportDescriptors();
            levelEdited.m_fieldsDefinition = m_editableBoard.GetEditorFieldsDescriptors();
            // The spawner count is the highest SpawnerStage over all fields; e.g. stages 0, 3 and
            // 0 give 3.
            levelEdited.m_spawnerSpawnCount = levelEdited.m_fieldsDefinition.Max(x => x.SpawnerStage);
            levelEdited.m_gameBackgroundIndex = m_levelParameters.GetEditedBackground();
            levelEdited.m_colorBalance = m_levelParameters.GetEditedColorBalance();
            levelEdited.m_goalsBalance = m_levelParameters.GetEditedGoalsBalance();
            levelEdited.m_majorityBalance = m_levelParameters.GetEditedMajorityBalance();
            levelEdited.m_showFinalCascade = m_levelParameters.GetEditedShowFinalCascade();
            levelEdited.m_showGravityVisualisation = m_levelParameters.GetEditedShowGravityVisualisation();
            levelEdited.m_isBoosterTutorialLevel = m_levelParameters.GetEditedIsBoosterTutorialLevel();
            levelEdited.m_allowDragonSpecialOrbCreation = m_levelParameters.GetAllowDragonSpecialOrbs();
            levelEdited.m_boardSize = m_levelParameters.GetEditedBoardSize();

            // GAME
            levelEdited.m_difficulty = m_gameParameters.GetLevelDifficulty();
            levelEdited.m_isEndlessLevel = m_gameParameters.IsEndlessLevel();
            // Endless levels get int.MaxValue moves instead of the moves count from the panel.
            levelEdited.m_movesCount = levelEdited.m_isEndlessLevel ? int.MaxValue : m_gameParameters.GetMoves();
            
            var tasks = m_gameParameters.GetTaskList();
            // GetTaskList and GetTaskCountList must return at least three entries, since indexes 0
            // to 2 fill the three task slots.
            levelEdited.m_task1 = tasks[0];
            levelEdited.m_task2 = tasks[1];
            levelEdited.m_task3 = tasks[2];

            var taskCounts = m_gameParameters.GetTaskCountList();
            levelEdited.m_task1Count = taskCounts[0];
            levelEdited.m_task2Count = taskCounts[1];
            levelEdited.m_task3Count = taskCounts[2];

            // SPECIAL
            levelEdited.m_maxDescendingOrbs = m_specialModesParameters.GetEditedMaxSquid();
            levelEdited.m_specialSpotsBottomLine = m_specialModesParameters.GetEditedBottomSquidColumns();
            levelEdited.m_specialSpotsTopLine = m_specialModesParameters.GetEditedTopSquidColumns();
            
            levelEdited.m_licoriceMaxCount = m_specialModesParameters.GetEditedMaxCoconut();
            levelEdited.m_licoriceColumns = m_specialModesParameters.GetEditedCoconutColumns();
            levelEdited.m_licoriceFallProbability = m_specialModesParameters.GetEditedCoconutProbability();
            levelEdited.m_licoriceStartStage = m_specialModesParameters.GetEditedCoconutStartStage();

            levelEdited.m_birdsMaxCount = m_specialModesParameters.GetEditedMaxBird();
            levelEdited.m_birdsColumns = m_specialModesParameters.GetEditedBirdsColumns();

            levelEdited.m_cloudsDefaultStage = m_specialModesParameters.GetEditedCloudsDefaultStage();

            levelEdited.m_feathersMaxCount = m_specialModesParameters.GetEditedMaxFeathers();
            levelEdited.m_feathersColumns = m_specialModesParameters.GetEditedFeathersColumns();

            // OTHER
            levelEdited.m_melons = m_melonList.GetMelonsList();
            levelEdited.m_allowRotate = m_melonList.GetAllowRotate();
            levelEdited.m_predefinedOrbs = m_predefinedOrbsParameters.GetPredefinedOrbsList();
        }

        /// <summary>
        /// Writes the edited level (its asset fields, with tasks and power-ups by MetaID) as JSON to
        /// M3_EditorLevelSelect.SavedLevelsFolder, named by the filename field or, when that is
        /// empty, by the generated name; then reloads the level list and selects the saved level.
        /// </summary>
        public void Save()
        {
            Prepare();

            // An empty filename field falls back to a generated name, built from the levelEdited
            // that Prepare has just refreshed.
            string levelName = string.IsNullOrEmpty(m_filenameInput.text) ? GenerateLevelName() : m_filenameInput.text;
            levelEdited.name = levelName;

            string folder = M3_EditorLevelSelect.SavedLevelsFolder;
            // Creates the save folder on the first save.
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            var meta = Singleton<MetaManager>.EarlyInstance;
            // Disposing the archive closes the JSON writer and with it the file.
            using (var archive = new JsonNetSavingArchive(new StreamWriter(Path.Combine(folder, levelName + ".json")), meta.SaveVersion, meta.MetaCollection))
            {
                archive.Save(levelEdited.SerializeAsset);
            }

            // The saved name becomes the current asset name and the filename text, and the
            // selector is reloaded so it can select the new file.
            m_CurrentAssetName = levelName;
            m_filenameInput.text = levelName;
            m_levelSelector.PopulateDropdown(true);
            m_levelSelector.SetSelectedLevel(levelName);
        }

        /// <summary>
        /// Builds a name from short codes: GA for a non-down gravity, T for a teleport, and one
        /// code per task type. The codes are deduplicated, sorted, joined with underscores and
        /// followed by "_0" and the index as four digits. Example: tasks CollectColor2 and
        /// DestroyGrass with no gravity or teleport give "C_G_00001"; with no codes at all, the
        /// name is "_00001".
        /// </summary>
        private string GenerateLevelName()
        {
            var taskTypeNames = new Dictionary<MetaMatch3TaskType, string>()
            {
                { MetaMatch3TaskType.CollectAnyFruit, "C"},
                { MetaMatch3TaskType.CollectColor1, "C"},
                { MetaMatch3TaskType.CollectColor2, "C"},
                { MetaMatch3TaskType.CollectColor3, "C"},
                { MetaMatch3TaskType.CollectColor4, "C"},
                { MetaMatch3TaskType.CollectColor5, "C"},
                { MetaMatch3TaskType.CollectColor6, "C"},
                { MetaMatch3TaskType.DescendSquid, "S"},
                { MetaMatch3TaskType.DestroyCoconut, "CC"},
                { MetaMatch3TaskType.DestroyGrass, "G"},
                { MetaMatch3TaskType.EvaporateCloud, "CL"},
                { MetaMatch3TaskType.FindWatermelon, "W"},
                { MetaMatch3TaskType.WakeUpBird, "B"},
                { MetaMatch3TaskType.FeedFeathers, "O"},
                { MetaMatch3TaskType.DestroyIce, "I"},
                { MetaMatch3TaskType.SpreadSand, "SA"},
                { MetaMatch3TaskType.CatchRabbit, "R"}
            };

            SortedSet<string> specialTypes = new SortedSet<string>();

            // METHODS
            var fd = levelEdited.m_fieldsDefinition;
            // The scan stops at the first field that has a non-down gravity or a teleport, so it
            // adds at most one of GA and T, whichever such field comes first.
            foreach (var fieldDescriptor in fd)
            {
                if (fieldDescriptor.GravDir != M3_Utils.Direction.Down)
                {
                    specialTypes.Add("GA");
                    break;
                }

                if (fieldDescriptor.TeleportIndex != -1)
                {
                    specialTypes.Add("T");
                    break;
                }
            }

            // TASK TYPES
            List<MetaMatch3Task> tasks = new List<MetaMatch3Task>();
            tasks.Add(levelEdited.m_task1);
            tasks.Add(levelEdited.m_task2);
            tasks.Add(levelEdited.m_task3);
            foreach (var task in tasks)
            {
                // Null task slots and task types missing from the table add no code. The seven
                // collect types all map to C, and the set keeps only one C.
                if (task != null && taskTypeNames.ContainsKey(task.m_taskType))
                {
                    specialTypes.Add(taskTypeNames[task.m_taskType]);
                }
            }

            // CONCAT EVERYTHING
            string name = String.Join("_", specialTypes) + "_0";

            // put the new board index into name
            int index = 1;
            // The index is fixed at 1, so the suffix is always "0001".
            return name + (index).ToString("D4");
        }

        void ResetFieldKind(M3_EditorField f)
        {
            f.ResetKindInDescriptor();
        }

        /// <summary>
        /// Toggles AI play mode.
        /// </summary>
        public void AutoPlay()
        {
            // Logs an error and does nothing when M3_AutoPlay is not initialized.
            if (!M3_AutoPlay.Initialized)
            {
                Debug.LogError("M3 AI not initialized");
                return;
            }

            if (!M3_AutoPlay.Instance.Active)
            {
                M3_AutoPlay.Instance.Activate();
            }
            else
            {
                M3_AutoPlay.Instance.Deactivate();
            }
        }

        public void UpdateAutogeneratedFilename()
        {
            // Prepare runs first because GenerateLevelName reads the tasks and field descriptors
            // from levelEdited. The result only goes into the placeholder, and Save generates its
            // own name again when the filename field is empty.
            Prepare();

            Text filenameInputPlaceholderText = m_filenameInput.placeholder.GetComponent<Text>();
            if (filenameInputPlaceholderText)
            {
                filenameInputPlaceholderText.text = GenerateLevelName();
            }
        }

        #endregion
    }
}
