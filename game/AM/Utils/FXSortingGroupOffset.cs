/*
 * Keeps a particle system drawn in the sorting layer of the nearest SortingGroupRoot at or above
 * it, at that root's order plus m_offset. Start subscribes to the root's OnSortingOrderChange and
 * applies once, OnDestroy unsubscribes, and OnValidate reapplies after inspector edits.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace AM.Utils
{
    [RequireComponent(typeof(ParticleSystem))]
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class FXSortingGroupOffset : MonoBehaviour
    {
        [SerializeField]
        private int m_offset;

        private ParticleSystemRenderer particleRenderer;

        private ParticleSystemRenderer ParticleRenderer
        {
            get
            {
                // The Unity null check also treats a destroyed renderer as missing, so it is
                // fetched again.
                if (!particleRenderer)
                {
                    particleRenderer = GetComponent<ParticleSystemRenderer>();
                }

                return particleRenderer;
            }
        }

        private SortingGroupRoot root;

        private SortingGroupRoot Root
        {
            get
            {
                // GetComponentInParent checks this object first, then its ancestors.
                if (!root)
                {
                    root = GetComponentInParent<SortingGroupRoot>();
                }

                return root;
            }
        }

        #region Mono

        private void Start()
        {
            var sortingGroup = Root;

            if (sortingGroup)
            {
                sortingGroup.OnSortingOrderChange += RefreshSortingOrder;
                RefreshSortingOrder();
            }
        }

        private void OnDestroy()
        {
            var sortingGroup = Root;

            if (sortingGroup)
            {
                sortingGroup.OnSortingOrderChange -= RefreshSortingOrder;
            }
        }

        private void OnValidate()
        {
            RefreshSortingOrder();
        }

        #endregion

        private void RefreshSortingOrder()
        {
            var sortingGroup = Root;

            // Without a root, the renderer keeps its current layer and order.
            if (!sortingGroup)
            {
                return;
            }

            ParticleRenderer.sortingLayerID = sortingGroup.SortingLayerID;
            // With a root order of 10 and an m_offset of -3, the particles get order 7.
            ParticleRenderer.sortingOrder = sortingGroup.SortingOrder + m_offset;
        }
    }
}
