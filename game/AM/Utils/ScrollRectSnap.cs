/*
 * Snaps a ScrollRect to fixed normalized positions on each axis, after a drag ends or when a
 * script asks. Snap lists come from the Inspector (Manual), from the content's child spacing
 * (Automatic) or from Add calls (FromScript). Awake prepares the lists and Start fills the
 * automatic ones. OnDrag cancels any running snap and records the nearest snap at drag start.
 * OnEndDrag picks the nearest snap, one further on a fast swipe, and Update eases the scroll
 * position toward it each frame, while drags on a nested scroll rect can be forwarded to its
 * parent's snapper.
 */
using System.Collections.Generic;
using System.Linq;
using AM.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AM.Utils
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectSnap : UnityEngine.EventSystems.UIBehaviour, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IEndDragHandler
    {
        /// <summary>
        /// Manual keeps and sorts the serialized list and Automatic rebuilds it from the content
        /// layout; every other value starts with an empty list that only Add calls fill.
        /// </summary>
        private enum SnapType
        {
            Disabled = 0,
            Automatic = 1,
            Manual = 2,
            FromScript = 3,
        }

        [SerializeField]
        private SnapType m_Vertical;
        [SerializeField]
        private SnapType m_Horizontal;
        /// <summary>
        /// Positions are in normalized scroll units; FindNearestIndex and CalculateAccurateIndex
        /// expect them in ascending order.
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        private List<float> m_VerSnaps;
        [SerializeField]
        [Range(0, 1)]
        private List<float> m_HorSnaps;
        /// <summary>
        /// Fraction of the remaining gap closed per second in Update; at 10 and 60 frames per
        /// second each frame covers about 17% of the gap.
        /// </summary>
        [SerializeField]
        private float m_SnapSpeed = 10f;
        /// <summary>
        /// Pointer speed in screen pixels per second above which a drag ending near its starting
        /// snap still moves one snap further.
        /// </summary>
        [SerializeField]
        private float m_SwipeTriggerSpeed = 200f;
        /// <summary>
        /// Invoked after each automatic recalculation and then emptied, so a listener runs at most
        /// once and must be added again to hear the next recalculation.
        /// </summary>
        public UnityEngine.Events.UnityEvent OnAutomaticRecalculate = new UnityEngine.Events.UnityEvent();

        private ScrollRect m_ScrollRect;
        private bool m_InDrag;
        private bool m_InVerSnap;
        private bool m_InHorSnap;
        private float m_VerTarget;
        private float m_HorTarget;
        /// <summary>
        /// Snapper of a parent scroll rect that receives this drag's events instead; set on the
        /// first OnDrag and cleared in OnEndDrag.
        /// </summary>
        private ScrollRectSnap m_RerouteTarget;

        /// <summary>
        /// Nearest snap index when the drag began, or -1 for an empty list; OnEndDrag compares
        /// against it to detect a swipe that stayed on its starting snap.
        /// </summary>
        private int m_VerDragStartIndex = -1;
        private int m_HorDragStartIndex = -1;

        /// <summary>
        /// Snapping on an axis needs a mode other than Disabled, at least one position and the
        /// ScrollRect scrolling on that axis.
        /// </summary>
        public bool verticalAllowed { get { return m_Vertical != SnapType.Disabled && m_VerSnaps.Count > 0 && ScrollRect.vertical; } }
        public bool horizontalAllowed { get { return m_Horizontal != SnapType.Disabled && m_HorSnaps.Count > 0 && ScrollRect.horizontal; } }

        /// <summary>
        /// Read-only wrappers over the current lists; the automatic calculations replace the list
        /// objects, so a wrapper taken earlier keeps showing the old positions.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<float> VerticalSnaps { get { return m_VerSnaps.AsReadOnly(); } }
        public System.Collections.ObjectModel.ReadOnlyCollection<float> HorizontalSnaps { get { return m_HorSnaps.AsReadOnly(); } }
        /// <summary>
        /// Cached on first use; RequireComponent keeps a ScrollRect on the same object.
        /// </summary>
        public ScrollRect ScrollRect
        {
            get
            {
                if (m_ScrollRect == null)
                {
                    m_ScrollRect = GetComponent<ScrollRect>();
                }
                return m_ScrollRect;
            }
        }

        public bool InSnap { get { return m_InHorSnap || m_InVerSnap; } }

        /// <summary>
        /// Non-Manual lists are emptied, so serialized values matter only for Manual, whose list is
        /// sorted once here; a null list is replaced first so later Clear, Sort and Count calls
        /// work.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (m_VerSnaps == null)
            {
                m_VerSnaps = new List<float>();
            }

            if (m_Vertical != SnapType.Manual)
            {
                m_VerSnaps.Clear();
            }
            else
            {
                m_VerSnaps.Sort();
            }

            if (m_HorSnaps == null)
            {
                m_HorSnaps = new List<float>();
            }

            if (m_Horizontal != SnapType.Manual)
            {
                m_HorSnaps.Clear();
            }
            else
            {
                m_HorSnaps.Sort();
            }

        }

        protected override void Start()
        {
            base.Start();

            CalculateAutomatic();
        }

        /// <summary>
        /// Rebuilds the Automatic axes, then fires and clears OnAutomaticRecalculate; runs from
        /// Start and from LateUpdate after SetDirty.
        /// </summary>
        private void CalculateAutomatic()
        {
            if (m_Vertical == SnapType.Automatic)
            {
                CalculateVerticalSnapsFromScrollContent();
            }

            if (m_Horizontal == SnapType.Automatic)
            {
                CalculateHorizontalSnapsFromScrollContent();
            }

            OnAutomaticRecalculate.Invoke();
            OnAutomaticRecalculate.RemoveAllListeners();
        }


        /// <summary>
        /// Eases each active axis toward its target; within 0.0001 the position is set exactly and
        /// that axis stops, so the lerp does not creep on. If m_SnapSpeed times deltaTime reaches
        /// 1, Lerp clamps and the target is reached in one frame.
        /// </summary>
        protected virtual void Update()
        {
            if (m_InVerSnap)
            {
                var value = Mathf.Lerp(ScrollRect.verticalNormalizedPosition, m_VerTarget, m_SnapSpeed * Time.deltaTime);
                if (Mathf.Abs(value - m_VerTarget) < 0.0001f)
                {
                    value = m_VerTarget;
                    m_InVerSnap = false;
                }
                ScrollRect.verticalNormalizedPosition = value;
            }

            if (m_InHorSnap)
            {
                var value = Mathf.Lerp(ScrollRect.horizontalNormalizedPosition, m_HorTarget, m_SnapSpeed * Time.deltaTime);
                if (Mathf.Abs(value - m_HorTarget) < 0.0001f)
                {
                    value = m_HorTarget;
                    m_InHorSnap = false;
                }
                ScrollRect.horizontalNormalizedPosition = value;
            }
        }

        /// <summary>
        /// Set by SetDirty so several requests in one frame lead to a single recalculation in
        /// LateUpdate.
        /// </summary>
        private bool m_dirty;

        private void LateUpdate()
        {
            if (m_dirty)
            {
                CalculateAutomatic();
                m_dirty = false;
            }
        }

        /// <summary>
        /// Stops both axes where they are, without finishing the move to the target.
        /// </summary>
        public void BreakSnaping()
        {
            m_InVerSnap = false;
            m_InHorSnap = false;
        }

        /// <summary>
        /// Any drag stops snapping. Only the first event of a drag chooses between forwarding and
        /// handling here; once a reroute target is found, every later event of that drag goes to
        /// it.
        /// </summary>
        public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            m_InHorSnap = false;
            m_InVerSnap = false;
            if (m_RerouteTarget)
            {
                m_RerouteTarget.OnDrag(eventData);
            }
            else if (!m_InDrag)
            {
                m_InDrag = true;
                m_RerouteTarget = FindRerouteTarget();
                if (m_RerouteTarget)
                {
                    m_RerouteTarget.OnDrag(eventData);
                    return;
                }
                // Recorded at the first drag event for comparison in OnEndDrag.
                m_VerDragStartIndex = FindNearestIndex(m_VerSnaps, ScrollRect.verticalNormalizedPosition);
                m_HorDragStartIndex = FindNearestIndex(m_HorSnaps, ScrollRect.horizontalNormalizedPosition);
            }
        }

        /// <summary>
        /// Ends the drag, forwarding it if it was rerouted; otherwise picks a target for each
        /// allowed axis and lets Update ease to it.
        /// </summary>
        public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            m_InDrag = false;
            if (m_RerouteTarget)
            {
                m_RerouteTarget.OnEndDrag(eventData);
                m_RerouteTarget = null;
            }
            else
            {
                float myVerValue = ScrollRect.verticalNormalizedPosition;
                float myHorValue = ScrollRect.horizontalNormalizedPosition;
                Vector2 speed = ScrollRect.velocity;
                // Speed is the last pointer movement divided by the frame time, e.g. 5 px over
                // 0.016 s gives 312.5 px/s, above the default 200.
                speed = eventData.delta / Time.deltaTime;
                // Positions at or beyond 0 or 1 are left alone, so a drag ending at or past an
                // edge does not snap.
                if (verticalAllowed && (myVerValue > 0) && (myVerValue < 1))
                {
                    var index = FindNearestIndex(m_VerSnaps, myVerValue);
                    if (index >= 0)
                    {
                        // Only a drag still nearest its starting snap uses the swipe rule; one
                        // that already reached another snap just settles there. A positive delta
                        // picks the lower snap value and a negative one the higher, clamped to the
                        // list ends. Example: snaps 0, 0.5, 1, start and end index 1, speed.y 300
                        // gives index 0 and target 0.
                        if (index == m_VerDragStartIndex)
                        {
                            if (speed.y > m_SwipeTriggerSpeed)
                                index = Mathf.Clamp(index - 1, 0, m_VerSnaps.Count - 1);
                            else if (-speed.y > m_SwipeTriggerSpeed)
                                index = Mathf.Clamp(index + 1, 0, m_VerSnaps.Count - 1);
                        }
                        m_VerTarget = m_VerSnaps[index];
                        m_InVerSnap = true;
                    }
                }

                if (horizontalAllowed && (myHorValue > 0) && (myHorValue < 1))
                {
                    var index = FindNearestIndex(m_HorSnaps, myHorValue);
                    if (index >= 0)
                    {
                        // Same swipe rule as the vertical axis, using the horizontal speed and
                        // list.
                        if (index == m_HorDragStartIndex)
                        {
                            if (speed.x > m_SwipeTriggerSpeed)
                                index = Mathf.Clamp(index - 1, 0, m_HorSnaps.Count - 1);
                            else if (-speed.x > m_SwipeTriggerSpeed)
                                index = Mathf.Clamp(index + 1, 0, m_HorSnaps.Count - 1);
                        }
                        m_HorTarget = m_HorSnaps[index];
                        m_InHorSnap = true;
                    }
                }
            }



        }

        public void ClearVerticalSnaps()
        {
            m_VerSnaps.Clear();
        }

        public void ClearHorizontalSnaps()
        {
            m_HorSnaps.Clear();
        }

        /// <summary>
        /// The lookup methods rely on this list staying in ascending order.
        /// </summary>
        public void AddVerticalSnap(float normalizedPosition)
        {
            m_VerSnaps.SortedUniqueAdd(normalizedPosition);
        }

        public void AddHorizontalSnap(float normalizedPosition)
        {
            m_HorSnaps.SortedUniqueAdd(normalizedPosition);
        }

        /// <summary>
        /// Builds evenly spaced positions from the spacing of the first two children. The
        /// scrollable height is content minus viewport; at zero or less the list stays at just 0.
        /// Otherwise 1 and each multiple of the spacing divided by the height are added. Example:
        /// content 1000, viewport 400 gives height 600; spacing 250 gives num 2 and positions 0,
        /// 0.4167, 0.8333, 1.
        /// </summary>
        public void CalculateVerticalSnapsFromScrollContent()
        {
            m_VerSnaps = new List<float>();
            m_VerSnaps.Add(0);
            ScrollRect scrollRect = ScrollRect;
            if (scrollRect != null)
            {
                var viewport = scrollRect.viewport;
                var content = scrollRect.content;

                var height = (content.rect.height - viewport.rect.height);
                if (height <= 0)
                    return;
                m_VerSnaps.Add(1);
                if (content.childCount > 1)
                {
                    var i0 = (content.GetChild(0) as RectTransform).anchoredPosition;
                    var d = Mathf.Abs((content.GetChild(1) as RectTransform).anchoredPosition.y - i0.y);
                    int num = Mathf.FloorToInt(height / d);
                    if (num > 0)
                    {
                        for (int i = 0; i < num; i++)
                        {
                            m_VerSnaps.Add(((i + 1) * d) / height);
                        }
                        // Sorting moves 1 after the added fractions.
                        m_VerSnaps = m_VerSnaps.OrderBy(y => y).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Same construction as the vertical version, using widths and x positions.
        /// </summary>
        public void CalculateHorizontalSnapsFromScrollContent()
        {
            m_HorSnaps = new List<float>();
            m_HorSnaps.Add(0);
            ScrollRect scrollRect = ScrollRect;
            if (scrollRect != null)
            {
                var viewport = scrollRect.viewport;
                var content = scrollRect.content;

                var width = (content.rect.width - viewport.rect.width);
                if (width <= 0)
                    return;
                m_HorSnaps.Add(1);
                if (content.childCount > 1)
                {
                    var i0 = (content.GetChild(0) as RectTransform).anchoredPosition;
                    var d = Mathf.Abs((content.GetChild(1) as RectTransform).anchoredPosition.x - i0.x);
                    int num = Mathf.FloorToInt(width / d);
                    if (num > 0)
                    {
                        for (int i = 0; i < num; i++)
                        {
                            m_HorSnaps.Add(((i + 1) * d) / width);
                        }
                        m_HorSnaps = m_HorSnaps.OrderBy(x => x).ToList();
                    }
                }
            }
        }

        public float CalculateVerticalSnapIndex()
        {
            return CalculateAccurateIndex(m_VerSnaps, ScrollRect.verticalNormalizedPosition);
        }

        public float CalculateHorizontalSnapIndex()
        {
            return CalculateAccurateIndex(m_HorSnaps, ScrollRect.horizontalNormalizedPosition);
        }

        /// <summary>
        /// Interpolates between the two snaps around value to give a fractional index. Example: 0,
        /// 0.5, 1 with 0.75 gives 1 + 0.5 = 1.5. Values at or below the first give 0, at or above
        /// the last give Count - 1, and lists with fewer than two entries give 0.
        /// </summary>
        protected float CalculateAccurateIndex(List<float> list, float value)
        {
            if (list.Count < 2)
                return 0;
            if (value <= list[0])
                return 0;
            for (int i = 1; i < list.Count; i++)
            {
                if (value < list[i])
                    return (i - 1) + Mathf.InverseLerp(list[i - 1], list[i], value);
            }
            return list.Count - 1;
        }

        /// <summary>
        /// Walks the ascending list while the distance shrinks and returns the index just before it
        /// stops shrinking. Example: 0, 0.5, 1 with 0.6 gives distances 0.6, 0.1, 0.4, so 1. On a
        /// tie the earlier index wins; an empty list gives -1.
        /// </summary>
        protected int FindNearestIndex(List<float> list, float value)
        {
            float delta = float.PositiveInfinity;
            for (int i = 0; i < list.Count; i++)
            {
                float d = Mathf.Abs(list[i] - value);
                if (d < delta)
                    delta = d;
                else
                    return i - 1;
            }
            return list.Count - 1;
        }

        /// <summary>
        /// Returns the parent's snapper only when this ScrollRect is a ScrollRectNested with a
        /// non-null parentScrollRectIfRerouting; the result is null if that parent has no
        /// ScrollRectSnap.
        /// </summary>
        protected ScrollRectSnap FindRerouteTarget()
        {
            var my = (ScrollRect as ScrollRectNested);
            if (my == null)
                return null;
            var parent = my.parentScrollRectIfRerouting;
            if (parent == null)
                return null;
            return parent.GetComponent<ScrollRectSnap>();
        }

        /// <summary>
        /// Out-of-range indices are clamped to the ends and an empty list does nothing; Update
        /// performs the move.
        /// </summary>
        public void SnapToIndexHorizontal(int index)
        {
            if (m_HorSnaps != null && m_HorSnaps.Count > 0)
            {
                index = Mathf.Clamp(index, 0, m_HorSnaps.Count - 1);
                m_HorTarget = m_HorSnaps[index];
                m_InHorSnap = true;
            }
        }
        public void SnapToIndexVertical(int index)
        {
            if (m_VerSnaps != null && m_VerSnaps.Count > 0)
            {
                index = Mathf.Clamp(index, 0, m_VerSnaps.Count - 1);
                // Vertical jumps straight to the target, so the following lerp ends immediately.
                // Horizontal eases instead.
                ScrollRect.verticalNormalizedPosition = m_VerSnaps[index];
                m_VerTarget = m_VerSnaps[index];
                m_InVerSnap = true;
            }
        }

        /// <summary>
        /// Defers the automatic recalculation to the next LateUpdate, since Automatic positions
        /// depend on content size and child spacing.
        /// </summary>
        public void SetDirty() { m_dirty = true; }
    }
}
