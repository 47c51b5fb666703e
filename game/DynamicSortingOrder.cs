/*
 * Gives a branch of objects a sorting order based on the screen height of a reference point, so
 * objects lower on screen draw in front. Start waits for the camera manager, then caches the
 * renderers on the DynamicSortingOrder layer and every canvas in the branch. LateUpdate writes the
 * order to all of them each frame, and Reset prepares the branch when the component is added in
 * the editor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.CameraSystem;
using Sirenix.OdinInspector;
using Unity.Linq;
using UnityEngine;


/// <summary>
/// Change sorting order depending on the attached object's position.
/// </summary>
public class DynamicSortingOrder : MonoBehaviour
{
    [SerializeField]
    AM.CameraSystem.AMCameraType m_cameraType = AM.CameraSystem.AMCameraType.Main;

    [SerializeField] 
    [Required]
    private Transform m_referencePosition;

    private Camera m_camera;

    private readonly List<Renderer> m_renderersInBranch = new List<Renderer>();
    private readonly List<Canvas> m_canvasesInBranch = new List<Canvas>();

    private int m_currentSortingOrder;
    
    IEnumerator Start()
    {
        // Without a reference point Start ends early, so the lists stay empty and LateUpdate
        // changes nothing.
        if (m_referencePosition == null)
        {
            yield break;
        }

        yield return AM.Singleton<AM.CameraSystem.CameraManager>.WaitUntilInitialized();

        m_camera = AM.Singleton<CameraManager>.Instance.GetCamera(m_cameraType).CameraObject;

        // Branch members are collected only once, so renderers or canvases added later are not
        // sorted.
        m_renderersInBranch.AddRange(gameObject.DescendantsAndSelf()
            .Where(t => t.GetComponent<Renderer>() != null && t.GetComponent<Renderer>().sortingLayerName == "DynamicSortingOrder")
            .Select(t => t.GetComponent<Renderer>()));
        
        m_canvasesInBranch.AddRange(gameObject.DescendantsAndSelf()
            .Where(t => t.GetComponent<Canvas>() != null)
            .Select(t => t.GetComponent<Canvas>()));
    }

    private void LateUpdate()
    {
        if (m_camera != null && m_referencePosition != null)
        {
            // Example: a reference point at screen y 300 gives order -300, and one at y 100 gives
            // -100, which draws above it. Until the camera is found, the last value (initially 0)
            // is applied.
            m_currentSortingOrder = -(int)m_camera.WorldToScreenPoint(m_referencePosition.position).y;
        }

        foreach(var canvas in m_canvasesInBranch)
        {
            canvas.sortingOrder = m_currentSortingOrder;
        }

        foreach (var renderer in m_renderersInBranch)
        {
            renderer.sortingOrder = m_currentSortingOrder;
        }
    }
    
    /// <summary>
    /// Moves child sprite renderers to the dynamic sorting layer and creates the reference point.
    /// </summary>
    private void Reset()
    {
        var spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);

        // Each Reset adds another reference child, and the field points to the newest one.
        var referencePosition = new GameObject("SortingOrderReferencePoint");

        foreach (var sr in spriteRenderers)
        {
            sr.sortingLayerName = "DynamicSortingOrder";
        }

        referencePosition.transform.SetParent(gameObject.transform);
        referencePosition.transform.localPosition = Vector3.zero;
        referencePosition.transform.localRotation = Quaternion.identity;
        referencePosition.transform.localScale = Vector3.one;

        m_referencePosition = referencePosition.transform;
    }
}
