/*
 * Converts a UI Image's size and scale. The current scale is baked into sizeDelta, a new uniform
 * scale is chosen from the sprite's aspect ratio, and sizeDelta is divided back so the on-screen
 * size stays the same. The pivot is then moved twice: first to the centre, then to the local
 * position offset by 683 and 384 and divided by 1366 and 768. localPosition is shifted each time
 * so the rect stays in place. DoConvert reads the Image and sprite on the same GameObject and
 * removes this component when done.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


#pragma warning disable 

[RequireComponent(typeof(RectTransform))]
public class SizeToScaleConverter : MonoBehaviour
{
    [SerializeField] private bool m_forceTargetScale = false;
    [SerializeField] private float m_targetScale = 0.5f;

    private RectTransform m_rectTransform;
    private Image m_image;

    private void DoConvert()
    {
        m_rectTransform = GetComponent<RectTransform>();
        m_image = GetComponent<Image>();

        m_image.preserveAspect = true;
        m_image.raycastTarget = false;

        // Use the set size 
        m_rectTransform.sizeDelta = new Vector2(m_rectTransform.sizeDelta.x * m_rectTransform.localScale.x,
            m_rectTransform.sizeDelta.y * m_rectTransform.localScale.y);

        // Get the image's dimensions
        float aspectRatio = (float) m_image.sprite.rect.height / m_image.sprite.rect.width;

        // The scale is the height-to-width ratio capped at m_targetScale, or m_targetScale itself
        // when forced. For example, a 100x40 sprite gives 0.4, which stays under the default 0.5,
        // while a square sprite gives 1 and is cut to 0.5.
        var targetScale = aspectRatio;

        if (aspectRatio > m_targetScale || m_forceTargetScale)
            targetScale = m_targetScale;

        m_rectTransform.localScale = new Vector3(targetScale, targetScale, 1);

        m_rectTransform.sizeDelta = new Vector2(m_rectTransform.sizeDelta.x / m_rectTransform.localScale.x,
            m_rectTransform.sizeDelta.y / m_rectTransform.localScale.y);

        var desiredPivot = new Vector2(0.5f, 0.5f);

        // The pivot change is converted to local units via the rect size and scale; subtracting it
        // from localPosition keeps the rect where it was.
        Vector3 pivot = m_rectTransform.pivot - desiredPivot;
        pivot.Scale(m_rectTransform.rect.size);
        pivot.Scale(m_rectTransform.localScale);

        m_rectTransform.pivot = desiredPivot;

        m_rectTransform.localPosition -= pivot;


        // For example, a localPosition x of 0 gives a pivot x of 683/1366 = 0.5, and x = 683 gives
        // 1.
        desiredPivot = new Vector2((m_rectTransform.localPosition.x + 683) / 1366,
            (m_rectTransform.localPosition.y + 384) / 768);
        pivot = m_rectTransform.pivot - desiredPivot;
        pivot.Scale(m_rectTransform.rect.size);
        pivot.Scale(m_rectTransform.localScale);

        m_rectTransform.pivot = desiredPivot;

        m_rectTransform.localPosition -= pivot;

        // Removes only this component; the Image and RectTransform stay.
        DestroyImmediate(this); //destroying script after conversion
    }
}
