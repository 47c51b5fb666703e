/*
 * Makes every other SpriteRenderer under this object fade with one driving SpriteRenderer: each
 * child's alpha becomes its own starting alpha times the driver's alpha. Update polls the driver
 * and rewrites the children only when its alpha changes, while OnTransformChildrenChanged keeps
 * the list in step with the hierarchy. It runs in edit mode too, and the list is serialized so
 * recorded starting alphas persist.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteAlways]
public class SpriteAlphaMultiplyGroup : MonoBehaviour
{
    [System.Serializable]
    private class SpriteRendererWithStartAlpha
    {
        public SpriteRenderer spriteRenderer;
        public float startAlpha;

        public SpriteRendererWithStartAlpha(SpriteRenderer renderer)
        {
            spriteRenderer = renderer;
            startAlpha = renderer.color.a;
        }

        public void MultiplyAlpha(float value)
        {
            Color color = spriteRenderer.color;
            // Always multiplies the stored starting alpha, not the current one, so repeated calls
            // never compound: start 0.8 with driver alpha 0.5 gives 0.4.
            spriteRenderer.color = new Color(color.r, color.g, color.b, startAlpha * value);
        }
    }
    
    [SerializeField, ReadOnly]
    private List<SpriteRendererWithStartAlpha> m_spriteRenderers = new List<SpriteRendererWithStartAlpha>();

    private float m_currentAlpha = 1f;
    private SpriteRenderer m_mySpriteRenderer;

    public void SetSpriteRenderer(SpriteRenderer r)
    {
        m_mySpriteRenderer = r;
        // Rebuilds the list so the new driver is dropped from the children.
        OnTransformChildrenChanged();
    }
    
    private void Awake()
    {
        OnTransformChildrenChanged();
    }

    private void Update()
    {
        // m_currentAlpha starts at 1, so nothing is rewritten until the driver's alpha moves away
        // from 1.
        if (m_mySpriteRenderer != null &&
            !Mathf.Approximately(m_mySpriteRenderer.color.a, m_currentAlpha))
        {
            m_currentAlpha = m_mySpriteRenderer.color.a;

            foreach (var spriteRendererWithStartAlpha in m_spriteRenderers)
            {
                spriteRendererWithStartAlpha.MultiplyAlpha(m_currentAlpha);
            }
        }
    }

    private void OnTransformChildrenChanged()
    {
        var newRenderers = GetComponentsInChildren<SpriteRenderer>(true).ToList();
        // The driver is excluded even when it sits on this object or one of its children.
        newRenderers.RemoveAll(x => x == m_mySpriteRenderer);

        if (m_spriteRenderers != null && m_spriteRenderers.Any())
        {
            // Dropped entries are those whose renderer was destroyed, is now the driver or has
            // left this hierarchy; their starting alpha is put back before removal.
            var toRemove = m_spriteRenderers.FindAll(x =>
                x.spriteRenderer == null || x.spriteRenderer == m_mySpriteRenderer ||
                !x.spriteRenderer.transform.IsChildOf(transform));
            
            toRemove.ForEach(x =>
            {
                if (x != null && x.spriteRenderer != null)
                {
                    Color color = x.spriteRenderer.color;
                    x.spriteRenderer.color = new Color(color.r, color.g, color.b, x.startAlpha);
                }
            });
            
            m_spriteRenderers.RemoveAll(x => toRemove.Contains(x));
        }
        
        foreach (var renderer in newRenderers)
        {
            if (m_spriteRenderers == null || m_spriteRenderers.Any(x => x.spriteRenderer == renderer) == false)
            {
                var newPair = new SpriteRendererWithStartAlpha(renderer);
                
                m_spriteRenderers.Add(newPair);
                
                // A new child records its own alpha as the start, then takes the group's current
                // alpha at once.
                newPair.MultiplyAlpha(m_currentAlpha);
            }
        }
    }
}
