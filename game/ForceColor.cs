/*
 * Pushes one color onto every Image, SpriteRenderer and ForceColor under this object, in edit mode
 * as well. Update compares the wanted color with the last applied one, so setting color or calling
 * ChangeColor takes effect on the next frame. The cached component lists are rebuilt whenever
 * direct children change.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ForceColor : MonoBehaviour
{

    public Color color
    {
        get { return m_color; }
        set { m_color = value; }
    }

    [SerializeField]
    Color m_color = Color.white;
    Color m_colorSet = Color.white;

    Image[] m_images;
    SpriteRenderer[] m_sprites;
    ForceColor[] m_forceColors;

    void Awake()
    {
        GetComponents();

        OnColorChange();
    }

    void OnTransformChildrenChanged()
    {
        GetComponents();
        OnColorChange();
    }

    void GetComponents()
    {
        m_images = GetComponentsInChildren<Image>();
        m_sprites = GetComponentsInChildren<SpriteRenderer>();
        // GetComponentsInChildren also returns components on this object itself, so this
        // ForceColor appears in its own list.
        m_forceColors = GetComponentsInChildren<ForceColor>();
    }

    void OnColorChange()
    {
        for (int i = 0; i < m_images.Length; i++)
        {
            m_images[i].color = m_color;
        }

        for (int i = 0; i < m_sprites.Length; i++)
        {
            m_sprites[i].color = m_color;
        }

        for (int i = 0; i < m_forceColors.Length; i++)
        {
            // Nested ForceColor components apply the color through their own Update, overriding
            // the color they held.
            m_forceColors[i].color = m_color;
        }

        m_colorSet = m_color;
    }

    void Update()
    {
        // Comparing with the last applied color avoids reassigning every renderer each frame.
        if (m_color != m_colorSet)
        {
            OnColorChange();
        }
    }

    public void ChangeColor(Color newColor)
    {
        m_color = newColor;
    }
}
