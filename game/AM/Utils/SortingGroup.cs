/*
 * Keeps child canvases ordered relative to a root canvas. SortingGroupRoot checks its canvas order
 * every frame, also in edit mode, and raises OnSortingOrderChange when it differs. Each
 * SortingGroupOffset finds the nearest root above it, subscribes in Start and copies the root's
 * sorting layer and order plus its own offset.
 */
using System;
using UnityEngine;

namespace AM.Utils
{
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent, ExecuteInEditMode]
    public class SortingGroupRoot : MonoBehaviour
    {
        public event Action OnSortingOrderChange;

        /// <summary>
        /// Starts at int.MinValue so the first Update raises the event for any other order.
        /// </summary>
        private int m_sortingOrder = int.MinValue;
        private Canvas m_canvas;

        public int SortingOrder { get { return MyCanvas.sortingOrder; } }
        public int SortingLayerID { get { return MyCanvas.sortingLayerID; } }

        private Canvas MyCanvas
        {
            get
            {
                if (!m_canvas)
                    return m_canvas = GetComponent<Canvas>();
                else
                    return m_canvas;
            }
        }

        /// <summary>
        /// Only order changes are detected; changing the root's sorting layer alone does not notify
        /// offsets.
        /// </summary>
        private void Update()
        {
            if (m_sortingOrder != MyCanvas.sortingOrder)
            {
                m_sortingOrder = MyCanvas.sortingOrder;
                OnSortingOrderChange?.Invoke();
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent, ExecuteInEditMode]
    public class SortingGroupOffset : MonoBehaviour
    {
        [SerializeField]
        private int m_offset;

        private Canvas m_canvas;
        private SortingGroupRoot m_root;

        private Canvas MyCanvas
        {
            get
            {
                if (!m_canvas)
                    return m_canvas = GetComponent<Canvas>();
                else
                    return m_canvas;
            }
        }

        /// <summary>
        /// GetComponentInParent also checks this object; when no root is found the lookup repeats
        /// on each access.
        /// </summary>
        private SortingGroupRoot Root
        {
            get
            {
                if (!m_root)
                    return m_root = GetComponentInParent<SortingGroupRoot>();
                else
                    return m_root;
            }
        }

        private void Start()
        {
            var root = Root;
            if (root)
            {
                root.OnSortingOrderChange += RefreshSortingOrder;
                RefreshSortingOrder();
            }
        }

        /// <summary>
        /// Unsubscribes so the root stops calling into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            var root = Root;
            if (root)
            {
                root.OnSortingOrderChange -= RefreshSortingOrder;
            }
        }

        /// <summary>
        /// Reapplies the offset whenever it is edited in the Inspector.
        /// </summary>
        private void OnValidate()
        {
            RefreshSortingOrder();
        }

        private void RefreshSortingOrder()
        {
            var root = Root;
            if (!root)
                return;
            // Override sorting makes this canvas use its own layer and order; e.g. root order 10
            // with offset 2 gives 12.
            MyCanvas.overrideSorting = true;
            MyCanvas.sortingLayerID = root.SortingLayerID;
            MyCanvas.sortingOrder = root.SortingOrder + m_offset;
        }
    }
}
