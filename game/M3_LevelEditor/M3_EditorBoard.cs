/*
 * Builds and maintains the level editor's visual board. CreateBoard turns a loader's field
 * descriptors into M3_EditorField objects on a grid, then instantiates symbol objects for each
 * field under separate parent transforms: content, overlays, ice, underlays, gravity, spawn and
 * melon markers. Teleports are kept in a side list of start/end index pairs. That list is seeded
 * from the descriptors, edited through AddTeleportInfo and RemoveTeleportInfo, and remapped
 * whenever ChangeBoardSize renumbers the fields. It is written back to the descriptors only by
 * SaveTeleportDescriptors. Field indexes are row-major (index = y * width + x), so every size
 * change must reorder m_fields and renumber them before the views are rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using M3_Utils;
using System.Linq;

namespace M3_LevelEditor
{
    [RequireComponent(typeof(M3_EditorInput))]
    public class M3_EditorBoard : MonoBehaviour
    {
        public Vector2Int BoardSize { get; private set; } = new Vector2Int(9, 9);
        /// <summary>
        /// Distance in world units between neighbouring cell centres; it is also passed to each
        /// field as the cell's world size.
        /// </summary>
        [SerializeField] private int m_orbDistance = 50;

        [SerializeField] private GameObject m_fieldFramePrefab;
        [SerializeField] private Transform m_fieldFrameParent;

        [SerializeField] private Transform m_fieldContentsParent;
        [SerializeField] private Transform m_fieldOverlaysParent;
        [SerializeField] private Transform m_fieldIceOverlaysParent;
        [SerializeField] private Transform m_fieldUnderlaysParent;
        [SerializeField] private Transform m_fieldGravityParent;
        [SerializeField] private Transform m_spawnIndicatorsParent;
        [SerializeField] private Transform m_melonPermissionsParent;
        [SerializeField] private Transform m_teleportIndicatorsParent;

        [SerializeField] private M3_EditorContentSymbolManager m_contentSymbolManager;
        [SerializeField] private M3_EditorOverlaySymbolManager m_overlaySymbolManager;
        [SerializeField] private M3_EditorOverlaySymbolManager m_iceOverlaySymbolManager;
        [SerializeField] private M3_EditorUnderlaySymbolManager m_underlaySymbolManager;
        [SerializeField] private M3_EditorUnderlaySymbolManager m_rabbitUnderlaySymbolManager;
        [SerializeField] private M3_EditorGravitySymbolManager m_gravitySymbolManager;
        
        [SerializeField] private GameObject spawnIndicatorPrefab;
        [SerializeField] private M3_MelonsPermissionView melonPermissionPrefab;
        [SerializeField] private M3_EditorTeleportView m_teleportIndicatorPrefab;

        /// <summary>
        /// Row-major list of cells; once CreateFields or ChangeBoardSize has run, each field's
        /// position in this list equals its Index.
        /// </summary>
        private List<M3_EditorField> m_fields = new List<M3_EditorField>();

        /// <summary>
        /// Teleport pairs stored as indexes into m_fields; -1 marks an end that is not set, and an
        /// entry whose two ends are both -1 gets removed.
        /// </summary>
        [SerializeField] private List<TeleportInfo> teleports = new List<TeleportInfo>();
        /// <summary>
        /// Live teleport marker objects, tracked here because they are destroyed and rebuilt as a
        /// whole, never per field.
        /// </summary>
        [SerializeField] private List<M3_EditorTeleportView> teleportViews = new List<M3_EditorTeleportView>();
        
        /// <summary>
        /// Set after the first build so that a later CreateBoard clears the previous board before
        /// building a new one.
        /// </summary>
        private bool loaded;

        public void CreateBoard(M3_LevelLoader loader)
        {
            if (loaded)
            {
                CleanUp();
            }
            
            BoardSize = loader.BoardSize;
            // Fields must exist before GatherTeleports, which reads their descriptors, and before
            // any view refresh.
            CreateFields(loader);
            GatherTeleports();
            RefreshEditorFieldsView();
            RefreshTeleportsView();
            loaded = true;
        }

        /// <summary>
        /// Empties the field list and destroys every child object under each layer parent; teleport
        /// markers are removed through teleportViews, not through their parent transform.
        /// </summary>
        public void CleanUp()
        {
            m_fields.Clear();
            DestroyAllChildren(m_fieldContentsParent);
            DestroyAllChildren(m_fieldUnderlaysParent);
            DestroyAllChildren(m_fieldOverlaysParent);
            DestroyAllChildren(m_fieldIceOverlaysParent);
            DestroyAllChildren(m_fieldGravityParent);
            DestroyAllChildren(m_fieldFrameParent);
            DestroyAllChildren(m_spawnIndicatorsParent);
            DestroyAllChildren(m_melonPermissionsParent);
            ClearTeleportsView();
            teleports.Clear();
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller that changes it changes the board.
        /// </summary>
        public List<M3_EditorField> GetFieldList()
        {
            return m_fields;
        }

        public void RefreshEditorFieldsView()
        {
            foreach (var field in m_fields)
            {
                RefreshEditorField(field);
            }
        }

        /// <summary>
        /// Rebuilds every display layer of one field from its current descriptor; the field's
        /// setters destroy the object that each new one replaces.
        /// </summary>
        public void RefreshEditorField(M3_EditorField f)
        {
            SetContentViewForField(f);
            SetOverlayViewForField(f);
            SetIceOverlayViewForField(f);
            SetUnderlayViewForField(f);
            SetRabbitUnderlayViewForField(f);
            SetGravityViewForField(f);
            SetSpawnIndicatorViewForField(f);
            SetMelonPermissionsViewForField(f);
        }

        /// <summary>
        /// For each field, the first entry that starts there supplies the descriptor's
        /// TeleportIndex, which can be -1 if that entry's end was never set; fields that start no
        /// teleport get -1.
        /// </summary>
        public void SaveTeleportDescriptors()
        {
            foreach (var field in m_fields)
            {
                var teleport = teleports.Find(x => x.startIndex == field.Index);
                if (teleport != null)
                {
                    field.Descriptor.TeleportIndex = teleport.endIndex;
                }
                else
                {
                    field.Descriptor.TeleportIndex = -1;
                }
            }
        }

        /// <summary>
        /// Clears any start or end that lies on a selected field, and an entry keeps its other end:
        /// (5,12) with field 12 selected becomes (5,-1). Only entries left with both ends at -1 are
        /// removed.
        /// </summary>
        public void RemoveTeleportInfo(List<M3_EditorField> fields)
        {
            var indexses = fields.Select(x => x.Index);
            var selectedIndexes = indexses.ToList();
            foreach (var ti in teleports)
            {
                if (indexses.Any(x => x == ti.startIndex))
                {
                    ti.startIndex = -1;
                }
                if (indexses.Any(x => x == ti.endIndex))
                {
                    ti.endIndex = -1;
                }
            }
            teleports.RemoveAll(x => x.startIndex < 0 && x.endIndex < 0);
            RefreshTeleportsView();
        }

        /// <summary>
        /// In start mode, a field that already starts an entry is skipped; otherwise it fills the
        /// first entry that has no start, or a new entry is appended. End mode does no duplicate
        /// check. Example: a start at 5 followed by an end at 12 yields (5,12); a second end with
        /// no open entry appends (-1, index).
        /// </summary>
        public void AddTeleportInfo(List<M3_EditorField> fields, bool start)
        {
            foreach (var field in fields)
            {
                if (start)
                {
                    var exists = teleports.Any(x => x.startIndex == field.Index);
                    if (!exists)
                    {
                        var ti = teleports.Find(x => x.startIndex < 0);
                        if (ti != null)
                        {
                            ti.startIndex = field.Index;
                        }
                        else
                        {
                            teleports.Add(new TeleportInfo(field.Index, -1));
                        }
                    }
                }
                else
                {
                    var ti = teleports.Find(x => x.endIndex < 0);
                    if (ti != null)
                    {
                        ti.endIndex = field.Index;
                    }
                    else
                    {
                        teleports.Add(new TeleportInfo(-1, field.Index));
                    }
                }
            }
            RefreshTeleportsView();
        }

        /// <summary>
        /// Builds a new list, but it holds the fields' own descriptor objects in board order, so
        /// changes to them reach the fields.
        /// </summary>
        public List<M3_FieldDescriptor> GetEditorFieldsDescriptors()
        {
            var descriptorList = new List<M3_FieldDescriptor>();

            foreach (var field in m_fields)
            {
                descriptorList.Add(field.Descriptor);
            }

            return descriptorList;
        }

        /// <summary>
        /// Resizes in place. It drops fields outside the new size, inserts empty fields at the end
        /// of each surviving row when the board gets wider, and appends full rows when it gets
        /// taller. It then remaps teleports, renumbers all fields and rebuilds frames and views.
        /// </summary>
        public void ChangeBoardSize(Vector2Int newSize)
        {
            if (newSize.x == BoardSize.x && newSize.y == BoardSize.y)
                return;

            // Every frame is recreated in the renumbering loop below, so all of the old frames go.
            DestroyAllChildren(m_fieldFrameParent);

            // Selects fields whose column is at or past the new width or whose row is at or past
            // the new height; for example, going from 9x9 to 8x9 removes the nine cells with x =
            // 8.
            var toRemove = m_fields.FindAll(f => f.BoardPosition.x >= newSize.x || f.BoardPosition.y >= newSize.y);
            if (toRemove != null)
            {
                foreach (var field in toRemove)
                {
                    m_fields.Remove(field);
                    field.Destroy();
                }
            }

            // The list still holds rows of the old width here. Trace from 9x9 to 10x9: i runs 9,
            // 19, …, 89 with one insert each. Row 0 fills 0..8, so its new cell lands at 9 and
            // pushes row 1 to 10..18, whose new cell lands at 19. The step is the new width
            // because earlier rows are already widened, and the bound uses the smaller height so
            // that only surviving rows are visited.
            if (BoardSize.x < newSize.x)
            {
                for (int i = BoardSize.x; i < newSize.x * Mathf.Min(BoardSize.y, newSize.y); i += newSize.x)
                {
                    for (int j = 0; j < newSize.x - BoardSize.x; j++)
                    {
                        m_fields.Insert(i + j, CreateNewEmptyField());
                    }
                }
            }

            // Extra rows go on the end at the new width; going from 9 to 10 rows at width 9
            // appends 9 fields.
            if (BoardSize.y < newSize.y)
            {
                int toAdd = newSize.x * (newSize.y - BoardSize.y);
                for (int i = 0; i < toAdd; i++)
                {
                    m_fields.Add(CreateNewEmptyField());
                }
            }

            BoardSize = newSize;

            // Before renumbering, old fields still carry their old Index and new empty fields
            // carry -1, so this maps each old index to its new list position; removed fields have
            // no entry.
            var indexMap = new Dictionary<int, int>();
            for (int i = 0; i < m_fields.Count; i++)
            {
                if (m_fields[i].Index >= 0)
                    indexMap[m_fields[i].Index] = i;
            }
            foreach (var teleport in teleports)
            {
                // Ends on removed fields are not in the map and become -1. Example: from 9x9 to
                // 10x9, field 9 (x=0, y=1) moves to position 10.
                teleport.startIndex = teleport.startIndex >= 0 && indexMap.TryGetValue(teleport.startIndex, out int newStart) ? newStart : -1;
                teleport.endIndex = teleport.endIndex >= 0 && indexMap.TryGetValue(teleport.endIndex, out int newEnd) ? newEnd : -1;
            }

            for (int i = 0; i < m_fields.Count; i++)
            {
                // Renumbering moves each field's Index; teleport entries were remapped above, and
                // entries of removed fields were cleared.
                m_fields[i].Recalculate(i, newSize.x);
                // The world position must be recomputed because both the index and BoardSize,
                // which shifts the board origin, have changed.
                m_fields[i].WorldPosition = TranslateBoardToWorldPosition(m_fields[i].BoardPosition);

                CreateFieldFrame(m_fields[i]);
            }

            // Views are rebuilt only after WorldPosition is updated, because the field's setters
            // place each new object at its current WorldPosition.
            RefreshEditorFieldsView();
            CleanupNotValidTeleports();
            RefreshTeleportsView();
        }

        /// <summary>
        /// Index -1 keeps the new field out of the teleport remap; its BoardPosition means nothing
        /// until Recalculate gives it a real index.
        /// </summary>
        private M3_EditorField CreateNewEmptyField()
        {
            M3_FieldDescriptor descriptor = new M3_FieldDescriptor();
            M3_EditorField newField = new M3_EditorField(-1, descriptor, BoardSize.x, m_orbDistance);

            return newField;
        }

        private void CreateFields(M3_LevelLoader loader)
        {
            // Field i takes descriptor i, so the loader's order is read as row-major at width
            // BoardSize.x.
            for (int i = 0; i < loader.FieldsCount; i++)
            {
                // The field is given the result of Clone, not the loader's own descriptor object.
                var descriptor = (M3_FieldDescriptor)loader.GetDescriptor(i).Clone();
                var field = new M3_EditorField(i, descriptor, BoardSize.x, m_orbDistance);
                field.WorldPosition = TranslateBoardToWorldPosition(field.BoardPosition);
                m_fields.Add(field);

                CreateFieldFrame(field);
            }
        }

        /// <summary>
        /// A descriptor's TeleportIndex names the end field, so each field with TeleportIndex &gt;=
        /// 0 adds the pair (its index, that target) to the list.
        /// </summary>
        private void GatherTeleports()
        {
            foreach (var field in m_fields)
            {
                if (field.Descriptor.TeleportIndex >= 0)
                {
                    teleports.Add(new TeleportInfo(field.Index, field.Descriptor.TeleportIndex));
                }
            }
            RefreshTeleportsView();
        }

        /// <summary>
        /// Clears any end that points past the current field count, then removes entries that have
        /// no end left.
        /// </summary>
        private void CleanupNotValidTeleports()
        {
            foreach (var teleport in teleports)
            {
                if (teleport.startIndex >= m_fields.Count)
                {
                    teleport.startIndex = -1;
                }
                if (teleport.endIndex >= m_fields.Count)
                {
                    teleport.endIndex = -1;
                }
            }
            teleports.RemoveAll(x => x.startIndex < 0 && x.endIndex < 0);
        }

        /// <summary>
        /// The origin sits half the board width left of the transform and half the height above it,
        /// and rows run downward. With a 9x9 board, a distance of 50 and the transform at zero,
        /// cell (0,0) lands at (-225,225) and cell (8,8) at (175,-175).
        /// </summary>
        private Vector2 TranslateBoardToWorldPosition(Vector2Int boardPosition)
        {
            var origin = (Vector2)transform.position + (new Vector2(-BoardSize.x * 0.5f, BoardSize.y * 0.5f) * m_orbDistance);
            var position = origin + new Vector2(boardPosition.x * m_orbDistance, -boardPosition.y * m_orbDistance);
            return position;
        }

        private void CreateFieldFrame(M3_EditorField field)
        {
            GameObject background = Instantiate(m_fieldFramePrefab, m_fieldFrameParent);
            // Keeps the prefab's own z so that its depth among layers is preserved.
            background.transform.position = new Vector3(field.WorldPosition.x, field.WorldPosition.y, background.transform.position.z);
        }

        /// <summary>
        /// Unlike the other layers, a missing symbol leaves the field's existing content object in
        /// place.
        /// </summary>
        private void SetContentViewForField(M3_EditorField f)
        {
            GameObject symbol = GetFieldContentSymbol(f.Descriptor);

            if (symbol != null)
            {
                GameObject content = Instantiate(symbol, m_fieldContentsParent);
                f.SetContent(content);
            }
        }

        private void SetOverlayViewForField(M3_EditorField f)
        {
            GameObject symbol = GetFieldOverlaySymbol(f.Descriptor);

            if (symbol != null)
            {
                GameObject overlay = Instantiate(symbol, m_fieldOverlaysParent);
                f.SetOverlay(overlay);
            }
            else
            {
                f.SetOverlay(null);
            }
        }

        private void SetIceOverlayViewForField(M3_EditorField f)
        {
            GameObject symbol = GetFieldIceOverlaySymbol(f.Descriptor);

            if (symbol != null)
            {
                GameObject overlay = Instantiate(symbol, m_fieldIceOverlaysParent);
                f.SetIceOverlay(overlay);
            }
            else
            {
                f.SetIceOverlay(null);
            }
        }

        private void SetUnderlayViewForField(M3_EditorField f)
        {
            GameObject underlaySymbol = GetFieldUnderlaySymbol(f.Descriptor);

            if (underlaySymbol != null)
            {
                GameObject underlay = Instantiate(underlaySymbol, m_fieldUnderlaysParent);
                f.SetUnderlay(underlay);
            }
            else
            {
                f.SetUnderlay(null);
            }
        }

        private void SetRabbitUnderlayViewForField(M3_EditorField f)
        {
            GameObject rabbitUnderlaySymbol = GetFieldRabbitUnderlaySymbol(f.Descriptor);

            if (rabbitUnderlaySymbol != null)
            {
                GameObject rabbitUnderlay = Instantiate(rabbitUnderlaySymbol, m_fieldUnderlaysParent);
                f.SetRabbitUnderlay(rabbitUnderlay);
            }
            else
            {
                f.SetRabbitUnderlay(null);
            }
        }

        private void SetGravityViewForField(M3_EditorField f)
        {
            GameObject symbol = GetFieldGravitySymbol(f.Descriptor);

            if (symbol != null)
            {
                GameObject gravity = Instantiate(symbol, m_fieldGravityParent);
                f.SetGravity(gravity);
            }
            else
            {
                f.SetGravity(null);
            }
        }

        /// <summary>
        /// A spawn marker is created only when the descriptor's Spawn flag is set; otherwise the
        /// layer is cleared.
        /// </summary>
        private void SetSpawnIndicatorViewForField(M3_EditorField f)
        {
            if (f.Descriptor.Spawn)
            {
                GameObject indicator = Instantiate(spawnIndicatorPrefab, m_spawnIndicatorsParent);
                f.SetIsSpawnIndicator(indicator);
            }
            else
            {
                f.SetIsSpawnIndicator(null);
            }
        }

        /// <summary>
        /// A melon marker appears only when the list exists and is not empty.
        /// </summary>
        private void SetMelonPermissionsViewForField(M3_EditorField f)
        {
            if (f.Descriptor.PossibleMelons != null && f.Descriptor.PossibleMelons.Count > 0)
            {
                var melonPermissionView = Instantiate(melonPermissionPrefab, m_melonPermissionsParent);
                melonPermissionView.SetPermissionsView(f.Descriptor.PossibleMelons);

                f.SetMelonPermissions(melonPermissionView.gameObject);
            }
            else
            {
                f.SetMelonPermissions(null);
            }
        }

        /// <summary>
        /// All markers are destroyed and recreated from the current teleports list whenever any
        /// teleport changes.
        /// </summary>
        private void RefreshTeleportsView()
        {
            ClearTeleportsView();
            foreach (var field in m_fields)
            {
                SetTeleportViewForField(field);
            }
        }

        /// <summary>
        /// The labels are positions of entries in the teleports list, so the start and end of one
        /// pair show the same number. If several entries start here, the last one is shown. Each
        /// entry that ends here adds one view, and each of those views receives the full list of
        /// ending entries.
        /// </summary>
        private void SetTeleportViewForField(M3_EditorField f)
        {
            int start = -1;
            List<int> ends = new List<int>();

            for (int i = 0; i < teleports.Count; i++)
            {
                if (teleports[i].startIndex == f.Index)
                {
                    start = i;
                }

                if (teleports[i].endIndex == f.Index)
                {
                    ends.Add(i);
                }
            }

            if (start >= 0)
            {
                var view = InstantiateTeleportView(true, start, f.WorldPosition);
                teleportViews.Add(view);
            }
            foreach (var end in ends)
            {
                var view = InstantiateTeleportView(false, ends, f.WorldPosition);
                teleportViews.Add(view);
            }
        }

        /// <summary>
        /// Wraps a single entry position in a list for the list-based overload.
        /// </summary>
        private M3_EditorTeleportView InstantiateTeleportView(bool isStart, int teleportIndex, Vector3 position)
        {
            List<int> indices = new List<int>();
            indices.Add(teleportIndex);
            return InstantiateTeleportView(isStart, indices, position);
        }

        private M3_EditorTeleportView InstantiateTeleportView(bool isStart, List<int> teleportIndexes, Vector3 position)
        {
            var teleportView = Instantiate(m_teleportIndicatorPrefab, m_teleportIndicatorsParent);
            teleportView.SetView(teleportIndexes, isStart);
            teleportView.transform.position = position;
            return teleportView;
        }

        private void ClearTeleportsView()
        {
            //do not reorder following lines
            foreach (var tv in teleportViews)
            {
                Destroy(tv.gameObject);
            }

            // The list is cleared only after the loop because the loop needs its references to
            // destroy each view.
            teleportViews.Clear();
        }

        /// <summary>
        /// The first matching flag wins, in this order: Skip, Wall, Bird, Feather, FeatherEater,
        /// cloud, rabbit grass, licorice, grass, Squid, spawner, special orb, Empty. If nothing
        /// matches, the Normal kind is used. The colour stays -1 unless HasColor is true.
        /// </summary>
        private GameObject GetFieldContentSymbol(M3_FieldDescriptor desc)
        {
            int color = -1;

            if (desc.HasColor())
                color = desc.OrbColor;

            SymbolKind kind = SymbolKind.Normal;

            if (desc.Skip)
                kind = SymbolKind.Pipe;
            else if (desc.Wall)
                kind = SymbolKind.Wall;
            else if (desc.Bird)
                kind = SymbolKind.Bird;
            else if (desc.Feather)
                kind = SymbolKind.Feather;
            else if (desc.FeatherEater)
                kind = SymbolKind.FeatherEater;
            else if (desc.CloudStage > 0)
                kind = SymbolKind.Cloud;
            else if (desc.RabbitGrassStage > 0)
            {
                // Stages 1 and 2 map directly, and any stage above 2 shows the third symbol.
                switch (desc.RabbitGrassStage)
                {
                    case 1:
                        kind = SymbolKind.RabbitGrass1;
                        break;
                    case 2:
                        kind = SymbolKind.RabbitGrass2;
                        break;
                    default:
                        kind = SymbolKind.RabbitGrass3;
                        break;
                }
            }
            else if (desc.LicoriceStage > 0)
            {
                switch (desc.LicoriceStage)
                {
                    case 1:
                        kind = SymbolKind.Coconut;
                        break;
                    case 2:
                        kind = SymbolKind.Coconut2;
                        break;
                    default:
                        kind = SymbolKind.Coconut3;
                        break;
                }
            }
            else if (desc.GrassStage > 0)
            {
                // Stages 1 to 4 map directly, and any stage above 4 shows Grass5.
                switch (desc.GrassStage)
                {
                    case 1:
                        kind = SymbolKind.Grass1;
                        break;
                    case 2:
                        kind = SymbolKind.Grass2;
                        break;
                    case 3:
                        kind = SymbolKind.Grass3;
                        break;
                    case 4:
                        kind = SymbolKind.Grass4;
                        break;
                    default:
                        kind = SymbolKind.Grass5;
                        break;
                }
            }
            else if (desc.Squid)
                kind = SymbolKind.Squid;
            else if (desc.SpawnerStage > 0)
                kind = SymbolKind.Spawner;
            else if (desc.SpecialOrbType != M3_SpecialOrbType.None)
            {
                // Fish uses the Fly symbol, and any type not listed here falls back to PaintBomb.
                switch (desc.SpecialOrbType)
                {
                    case M3_SpecialOrbType.Bomb:
                        kind = SymbolKind.Bomb;
                        break;

                    case M3_SpecialOrbType.ColorBomb:
                        kind = SymbolKind.ColorBomb;
                        break;

                    case M3_SpecialOrbType.Fish:
                        kind = SymbolKind.Fly;
                        break;

                    case M3_SpecialOrbType.Line_Horizontal:
                        kind = SymbolKind.Row;
                        break;

                    case M3_SpecialOrbType.Line_Vertical:
                        kind = SymbolKind.Column;
                        break;

                    default:
                        kind = SymbolKind.PaintBomb;
                        break;
                }
            }
            else if (desc.Empty)
                kind = SymbolKind.Empty;

            // The symbol is looked up by kind and colour; a null result is logged and returned,
            // and the caller then creates no content object.
            var contentSymbol = m_contentSymbolManager.FindSymbol(kind, color)?.gameObject;

            if (contentSymbol == null)
            {
                Debug.Log($"Missing editor content symbol: {color}, {kind}");
            }

            return contentSymbol;
        }

        private GameObject GetFieldOverlaySymbol(M3_FieldDescriptor desc)
        {
            return m_overlaySymbolManager.GetOverlayPrefab(desc.CageStage);
        }

        private GameObject GetFieldIceOverlaySymbol(M3_FieldDescriptor desc)
        {
            return m_iceOverlaySymbolManager.GetOverlayPrefab(desc.IceStage);
        }

        private GameObject GetFieldRabbitUnderlaySymbol(M3_FieldDescriptor desc)
        {
            // The Rabbit flag maps to underlay stage 1 when set and 0 otherwise.
            return m_rabbitUnderlaySymbolManager.GetUnderlayPrefab(desc.Rabbit ? 1 : 0);
        }

        private GameObject GetFieldUnderlaySymbol(M3_FieldDescriptor desc)
        {
            return m_underlaySymbolManager.GetUnderlayPrefab(desc.UnderlayStage);
        }

        private GameObject GetFieldGravitySymbol(M3_FieldDescriptor desc)
        {
            return m_gravitySymbolManager.GetDirectionPrefab(desc.GravDir);
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so destroying while iterating the children
        /// works, but the children stay in place until then.
        /// </summary>
        private void DestroyAllChildren(Transform parent)
        {
            foreach (Transform child in parent)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Serializable so that Unity can serialize the teleports list that holds these pairs.
        /// </summary>
        [System.Serializable]
        class TeleportInfo
        {
            public int startIndex;
            public int endIndex;
            public TeleportInfo(int start, int end)
            {
                startIndex = start;
                endIndex = end;
            }
        }
    }
}
