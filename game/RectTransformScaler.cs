using System;
using UnityEngine;

/// <summary>
/// Scales contents by moving all direct children under a "Scaler" child with the factor as its
/// scale, and multiplies sizeDelta from the size first seen: 200x100 at 1.5 becomes 300x150.
/// </summary>
[DisallowMultipleComponent, RequireComponent(typeof (RectTransform))]
public class RectTransformScaler : MonoBehaviour
{
    public float CurrentScale => m_currentScale;
    
    private const string SCALE_TRANSFORM_NAME = "Scaler";
    
    [SerializeField]
    private float m_currentScale = 1f;
    
    private RectTransform m_scaleTransform;

    private Vector3? m_originalSize;

    /// <summary>
    /// Back to scale 1 and the original size. The size is recorded again on the next enable.
    /// </summary>
    private void OnDisable() {
        float scale = m_currentScale;
        SetScale(1f);
        m_currentScale = scale;
        m_originalSize = null;
    }

    /// <summary>
    /// Children return to this object before it goes away.
    /// </summary>
    private void OnDestroy() {
        RemoveScaleTransform();
    }

    private void OnEnable() {
        SetScale(m_currentScale);
    }

    private void AddScaleTransform() {
        if (m_scaleTransform != null) return;

        // --- We get first child level, cause we wanna put them in new transform parent
        Transform[] childToImport = new Transform[transform.childCount];

        // Snapshot first, since reparenting shifts child indices.
        for (int i = 0; i < transform.childCount; i++) {
            childToImport[i] = transform.GetChild(i);
        }

        // --- If we already have a scaler, we avoid re-creating it
        if (m_scaleTransform == null) {
            GameObject scaler = null;

            // --- Try to find previous scale transform
            for (int i = 0; i < transform.childCount; i++) {
                Transform t = transform.GetChild(i);

                // Exact, case-sensitive name match. If several match, the last one is reused.
                if (t.name.Equals(SCALE_TRANSFORM_NAME)) {
                    scaler = t.gameObject;
                }
            }

            if(scaler == null) scaler = new GameObject(SCALE_TRANSFORM_NAME, typeof(RectTransform));

            scaler.transform.SetParent(transform);

            m_scaleTransform = scaler.transform as RectTransform;

            // --- This two are for poping and correct layout of childs I think, but this is base on this component transform usually
            m_scaleTransform.pivot = new Vector2(0.5f, 0.5f);
            m_scaleTransform.anchorMin = new Vector2(0.5f, 0.5f);
            m_scaleTransform.anchorMax = new Vector2(0.5f, 0.5f);
            m_scaleTransform.localPosition = Vector3.zero;
            m_scaleTransform.localRotation = Quaternion.identity;
            m_scaleTransform.localScale = Vector3.one * m_currentScale;
        }

        if (m_scaleTransform == null) {
            throw new Exception("Something went wrong - could not create a scaler transform.");
        }

        // --- After we paste all childs in scale transform
        for (int i = 0; i < childToImport.Length; i++) {
            childToImport[i].SetParent(m_scaleTransform);
        }
    }

    private void RemoveScaleTransform() {
        if (m_scaleTransform == null) return;

        // Reset before the children leave, so that, keeping their world pose, they come out with
        // unscaled local values.
        m_scaleTransform.localScale = Vector3.one;

        // --- This hierarchy part is for keeping existing order of hierarchy list, so first childs stay first - not really necessary, but I'll leave it to see order in editor
        for (int i = m_scaleTransform.childCount - 1; i >= 0; i--) {
            Transform child = m_scaleTransform.GetChild(i);
            if (child == null) continue;

            child.SetParent(m_scaleTransform.parent);
            child.SetAsFirstSibling();
        }

        // Destroy is not allowed outside play mode, so edit-mode removal must be immediate.
        if (Application.isPlaying) {
            Destroy(m_scaleTransform.gameObject);
        }
        else {
            DestroyImmediate(m_scaleTransform.gameObject);
        }

        m_scaleTransform = null;
    }

    public void SetScale(float scale) {
        // --- We don't do scale for prefab, they don't have scene, so we have to skip that
        if (gameObject.scene.path == null) return;
        
        RectTransform rect = transform as RectTransform;

        if (rect == null) return;

        if (m_originalSize == null) {
            m_originalSize = rect.sizeDelta;
        }

        m_currentScale = scale;

        if (m_scaleTransform == null) {
            AddScaleTransform();
        }

        m_scaleTransform.localScale = Vector3.one * m_currentScale;
        rect.sizeDelta = m_originalSize.Value * m_currentScale;
    }
}
