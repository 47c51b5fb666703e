/*
 * Shows only a horizontal slice of an Image, from m_range.x to m_range.y of its width, by clipping
 * it with a RectMask2D on a child RectTransform. The first refresh reuses a RectMask2D found among
 * the children or creates a hidden one; each refresh then insets that mask's left and right edges
 * by the range. OnDestroy unregisters the image and destroys the mask object only when this
 * component created it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AM.Utils
{
    [RequireComponent(typeof(Image))]
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class RangeProgressBar : MonoBehaviour
    {
        [SerializeField, MinMaxSlider(0, 1)]
        private Vector2 m_range = new Vector2(0, 1);

        private Image image;
        private RectTransform maskTransform;
        private RectMask2D mask;
        private bool ownsMask;

        private void Start()
        {
            RefreshClippingTransform();
        }

        private void OnValidate()
        {
            RefreshClippingTransform();
        }

        private void OnDestroy()
        {
            if (maskTransform)
            {
                mask.RemoveClippable(image);

                if (ownsMask)
                    DestroyImmediate(maskTransform.gameObject);
                maskTransform = null;
                mask = null;
            }
        }

        private void CreateMaskObject()
        {
            image = GetComponent<Image>();
            GameObject go = null;
            mask = GetComponentInChildren<RectMask2D>();
            ownsMask = mask == null;

            if (mask)
            {
                go = mask.gameObject;
            }
            else
            {
                // The created object is hidden and not saved, so it exists only while this
                // component keeps it.
                go = new GameObject("RangeProgressBarMask",
                    typeof(RectTransform), typeof(RectMask2D));
                go.hideFlags = HideFlags.HideAndDontSave;
                mask = go.GetComponent<RectMask2D>();
            }

            mask.AddClippable(image);

            maskTransform = go.transform as RectTransform;
            // Passing true keeps its world position; the anchors below then stretch it over the
            // bar so the offsets alone decide the visible slice.
            maskTransform.SetParent(transform, true);

            maskTransform.anchorMin = Vector2.zero;
            maskTransform.anchorMax = Vector2.one;
        }

        private void RefreshClippingTransform()
        {
            if (maskTransform == null)
                CreateMaskObject();

            RectTransform rt = transform as RectTransform;
            // With a range of (0.2, 0.7) and a width of 100, the left edge moves in by 20 and the
            // right by 30, leaving 20 to 70 visible.
            maskTransform.offsetMin = new Vector2(m_range.x * rt.rect.width, 0);
            maskTransform.offsetMax = new Vector2(-(1 - m_range.y) * rt.rect.width, 0);

            mask.AddClippable(image);
            mask.PerformClipping();
        }

        public Vector2 Range
        {
            get { return m_range; }
            set
            {
                m_range = value;
                m_range.x = Mathf.Clamp(m_range.x, 0, 1);
                // The upper end is clamped to at least the lower one, so (0.8, 0.5) becomes (0.8,
                // 0.8), which shows nothing.
                m_range.y = Mathf.Clamp(m_range.y, m_range.x, 1);
                RefreshClippingTransform();
            }
        }
    }
}
