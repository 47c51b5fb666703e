/*
 * Holds one editor cell: its row-major index, the grid position derived from it, a world position,
 * the level descriptor it edits, and up to eight view objects, one for each display layer. The
 * board creates these cells and hands freshly instantiated views to the Set methods. Each setter
 * destroys the layer's previous object and places the new one at the current WorldPosition, so
 * WorldPosition must be set before views are assigned; changing it afterwards does not move
 * existing views. Destroy removes all layer objects when the board discards the cell.
 */
using System.Collections.Generic;
using UnityEngine;
using M3_Utils;

namespace M3_LevelEditor
{
    public class M3_EditorField
    {
        private GameObject m_content;
        private GameObject m_overlay;
        private GameObject m_iceOverlay;
        private GameObject m_underlay;
        private GameObject m_rabbitUnderlay;
        private GameObject m_gravity;
        private GameObject m_isSpawnIndicator;
        private GameObject m_melonPermissions;

        public int Index { get; private set; }
        public M3_FieldDescriptor Descriptor { get; private set; }

        public Vector2Int BoardPosition { get; private set; }
        public Vector2 WorldSize { get; private set; }
        public Vector2 WorldPosition { get; set; }

        /// <summary>
        /// Grid position comes from the index: with width 9, index 12 gives (3,1). The index -1
        /// used for new cells gives (-1,0) until Recalculate runs.
        /// </summary>
        public M3_EditorField(int index, M3_FieldDescriptor descriptor, int boardSideSize, int orbDistance)
        {
            Index = index;
            Descriptor = descriptor;

            BoardPosition = new Vector2Int(Index % boardSideSize, Index / boardSideSize);
            WorldSize = new Vector2(orbDistance, orbDistance);
        }

        /// <summary>
        /// Updates only the index and the grid position; WorldPosition and the views are left for
        /// the caller to refresh.
        /// </summary>
        public void Recalculate(int index, int boardSideSize)
        {
            Index = index;

            BoardPosition = new Vector2Int(Index % boardSideSize, Index / boardSideSize);
        }

        public void SetContent(GameObject newContent)
        {
            SwapAndDestroyGameObject(ref m_content, newContent);
        }

        public void SetOverlay(GameObject newOverlay)
        {
            SwapAndDestroyGameObject(ref m_overlay, newOverlay);
        }

        public void SetIceOverlay(GameObject newOverlay)
        {
            SwapAndDestroyGameObject(ref m_iceOverlay, newOverlay);
        }

        public void SetUnderlay(GameObject newUnderlay)
        {
            SwapAndDestroyGameObject(ref m_underlay, newUnderlay);
        }

        public void SetRabbitUnderlay(GameObject newRabbitUnderlay)
        {
            SwapAndDestroyGameObject(ref m_rabbitUnderlay, newRabbitUnderlay);
        }

        public void SetGravity(GameObject newGravity)
        {
            SwapAndDestroyGameObject(ref m_gravity, newGravity);
        }

        public void SetIsSpawnIndicator(GameObject newIsSpawnIndicator)
        {
            SwapAndDestroyGameObject(ref m_isSpawnIndicator, newIsSpawnIndicator);
        }

        public void SetMelonPermissions(GameObject melonPermissions)
        {
            SwapAndDestroyGameObject(ref m_melonPermissions, melonPermissions);
        }

        /// <summary>
        /// Returns every descriptor property listed here to its default, including gravity Down and
        /// teleport and colour -1. PossibleMelons is emptied in place rather than replaced.
        /// </summary>
        public void ResetDescriptor()
        {
            Descriptor.Skip = false;
            Descriptor.Wall = false;
            Descriptor.Spawn = false;
            Descriptor.Empty = false;
            Descriptor.GrassStage = 0;
            Descriptor.GravDir = M3_Utils.Direction.Down;
            Descriptor.TeleportIndex = -1;
            Descriptor.OrbColor = -1;
            Descriptor.SpecialOrbType = M3_SpecialOrbType.None;
            Descriptor.CageStage = 0;
            Descriptor.Bird = false;
            Descriptor.Feather = false;
            Descriptor.FeatherEater = false;
            Descriptor.Squid = false;
            Descriptor.Rabbit = false;
            Descriptor.UnderlayStage = 0;
            Descriptor.PossibleMelons?.Clear();
            Descriptor.LicoriceStage = 0;
            Descriptor.CloudStage = 0;
            Descriptor.IceStage = 0;
            Descriptor.RabbitGrassStage = 0;
            Descriptor.SpawnerStage = 0;
        }

        /// <summary>
        /// Clears only the properties that decide the content kind, plus ice. Spawn, gravity,
        /// teleport, colour, cage, rabbit, underlay and the melon list are kept.
        /// </summary>
        public void ResetKindInDescriptor()
        {
            Descriptor.Skip = false;
            Descriptor.Wall = false;
            Descriptor.Empty = false;
            Descriptor.GrassStage = 0;
            Descriptor.SpecialOrbType = M3_SpecialOrbType.None;
            Descriptor.Bird = false;
            Descriptor.Feather = false;
            Descriptor.FeatherEater = false;
            Descriptor.Squid = false;
            Descriptor.LicoriceStage = 0;
            Descriptor.CloudStage = 0;
            Descriptor.IceStage = 0;
            Descriptor.RabbitGrassStage = 0;
            Descriptor.SpawnerStage = 0;
        }

        public void Destroy()
        {
            m_content.DestroySelf();
            m_overlay.DestroySelf();
            m_iceOverlay.DestroySelf();
            m_underlay.DestroySelf();
            m_rabbitUnderlay.DestroySelf();
            m_isSpawnIndicator.DestroySelf();
            m_gravity.DestroySelf();
            m_melonPermissions.DestroySelf();
        }

        private void SetGameObjectPosition(GameObject go)
        {
            // Keeps the object's own z so that its layer depth is unchanged.
            go.transform.position = new Vector3(WorldPosition.x, WorldPosition.y, go.transform.position.z);
            var renderer = go.GetComponentInChildren<SpriteRenderer>();
            if (renderer != null)
            {
                M3_Utils.M3_Helpers.AdjustSpritePositionToPivot(renderer);
            }
        }

        /// <summary>
        /// Unity defers destruction of the old object to the end of the frame; passing null clears
        /// the layer.
        /// </summary>
        private void SwapAndDestroyGameObject(ref GameObject oldGO, GameObject newGO)
        {
            if (oldGO != null)
            {
                Object.Destroy(oldGO);
            }

            oldGO = newGO;

            if (oldGO != null)
            {
                SetGameObjectPosition(oldGO);
            }
        }

        public void SetPreviewTransform()
        {
            var views = new List<GameObject>();
            views.Add(m_underlay);
            views.Add(m_rabbitUnderlay);
            views.Add(m_content);
            views.Add(m_overlay);
            views.Add(m_iceOverlay);
            views.Add(m_gravity);
            views.Add(m_isSpawnIndicator);
            views.Add(m_melonPermissions);
            // Sorting orders count up from 10 in list order, so underlays draw beneath the content
            // and the melon marker draws on top. Absent layers are skipped and use no order value.
            var ord = 10;
            foreach (var v in views)
            {
                // Unity's bool conversion also skips objects that have already been destroyed.
                if (v)
                {
                    v.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                    var renderer = v.GetComponentInChildren<SpriteRenderer>();
                    if (renderer)
                    {
                        renderer.sortingOrder = ord++;
                    }
                    SetGameObjectPosition(v);
                }
            }
        }
    }
}
