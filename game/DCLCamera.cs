/*
 * Tracks the camera's view volume for streaming objects. Update watches the transform, and when it
 * moves it marks the cached frustum planes dirty and pushes an event through OnCameraMoved.
 * Intersects and IntersectsBuffer rebuild the planes on demand before testing a box against either
 * the view or a buffer zone around it. The camera also counts quests in the Working state through
 * a MetaDispatcher dependency, and callers combine that count with the open-window check to hold
 * off unloading.
 */
using AM.MetaSystem;
using MetaModel;
using System;
using System.Collections;
using UniRx;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class DCLCamera : AM.SceneSingleton<DCLCamera>
{
    /// <summary>
    /// Derived from m_cameraPlanes in UpdatePlanesIfNeeded, so it is only valid after that method
    /// has run with m_dirty set.
    /// </summary>
    private readonly Plane[] m_bufferPlanes = new Plane[6];
    private readonly Plane[] m_cameraPlanes = new Plane[6];

    [SerializeField]
    private Camera m_camera;

    [SerializeField]
    private float m_bufferSize = 100;

    /// <summary>
    /// Starts true so the first intersection test computes the planes even before the camera has
    /// moved.
    /// </summary>
    private bool m_dirty = true;

    private int m_workingQuestCount;

    public static bool HasWorkingQuests => Instantiated && EarlyInstance.m_workingQuestCount > 0;

    public static bool HasWindowsOpen => AM.Singleton<AM.WindowSystem.WindowManager>.Initialized && AM.Singleton<AM.WindowSystem.WindowManager>.Instance.GetTopWindow() != null;

    public Subject<Unit> OnCameraMoved { get; private set; }

    protected override IEnumerator OnInitialize()
    {
        if (m_camera == null)
        {
            m_camera = GetComponent<Camera>();
        }
        OnCameraMoved = new Subject<Unit>();
        // Forcing hasChanged makes the first Update mark the planes dirty and fire OnCameraMoved
        // once, so subscribers evaluate the starting position.
        transform.hasChanged = true;
        // Registered here and removed in OnFinalize; the two calls must keep the same type,
        // property and handler to stay paired.
        MetaDispatcher.AddTypePropertyDependency(typeof(MetaQuest), MetaProperties.QuestState, OnQuestStateChanged);
        yield break;
    }

    protected override void OnFinalize()
    {
        MetaDispatcher.RemTypePropertyDependency(typeof(MetaQuest), MetaProperties.QuestState, OnQuestStateChanged);
        OnCameraMoved.OnCompleted();
        base.OnFinalize();
    }

    private void Update()
    {
        // Unity sets hasChanged on any transform change but never clears it, so it is reset here
        // to detect the next move.
        if (!transform.hasChanged) { return; }
        transform.hasChanged = false;
        m_dirty = true;

        OnCameraMoved?.OnNext(Unit.Default);
    }

    public bool Intersects(Bounds bounds)
    {
        UpdatePlanesIfNeeded();
        return GeometryUtility.TestPlanesAABB(m_cameraPlanes, bounds);
    }

    public bool IntersectsBuffer(Bounds bounds)
    {
        UpdatePlanesIfNeeded();
        return GeometryUtility.TestPlanesAABB(m_bufferPlanes, bounds);
    }

    private void UpdatePlanesIfNeeded()
    {
        if (!m_dirty) return;

        var projection = m_camera.projectionMatrix;
        var transform = m_camera.worldToCameraMatrix;
        GeometryUtility.CalculateFrustumPlanes(projection * transform, m_cameraPlanes);

        // CalculateFrustumPlanes orders the planes left, right, bottom, top, near, far, so indices
        // 0 to 3 are the side planes, each shifted by m_bufferSize along its own normal.
        for (var i = 0; i < 4; ++i)
        {
            var plane = m_cameraPlanes[i];
            m_bufferPlanes[i] = Plane.Translate(plane, plane.normal * m_bufferSize);
        }

        m_dirty = false;
    }

    private void OnQuestStateChanged()
    {
        // Entering Working adds one and leaving it subtracts one, clamped at zero. For example, a
        // quest going into Working makes the count 1, and the same quest leaving Working brings it
        // back to 0.
        if (MetaDispatcher.DependencyValueAfter.Equals(MetaQuest.QuestState.Working))
            m_workingQuestCount++;
        else if (MetaDispatcher.DependencyValueBefore.Equals(MetaQuest.QuestState.Working))
            m_workingQuestCount = Mathf.Max(0, m_workingQuestCount - 1);
    }

    private void OnDrawGizmosSelected()
    {
        if (null == m_camera || !m_camera.orthographic) return;

        Gizmos.color = Color.red;
        var originalMatrix = Gizmos.matrix;
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        if (m_camera.orthographic)
        {
            // The box depth is far minus near, centred halfway between them, and every axis grows
            // by twice m_bufferSize. For example, orthographicSize 5, aspect 2 and buffer 100 give
            // a width of 220 and a height of 210.
            var nearZ = m_camera.farClipPlane - m_camera.nearClipPlane;
            var midZ = (m_camera.farClipPlane + m_camera.nearClipPlane) * 0.5f;
            Gizmos.DrawWireCube(
                new Vector3(0, 0, midZ),
                new Vector3(m_camera.orthographicSize * 2f * m_camera.aspect, m_camera.orthographicSize * 2f, nearZ) + Vector3.one * m_bufferSize * 2
            );
        }
        else
        {
            Gizmos.DrawFrustum(
                Vector3.zero,
                m_camera.fieldOfView,
                m_camera.farClipPlane,
                m_camera.nearClipPlane,
                m_camera.aspect
            );
        }
        // Restores the matrix so later gizmos are not drawn in this camera's local space.
        Gizmos.matrix = originalMatrix;
    }
}
