/*
 * A helper that drives the MetaCameraController for the winter event. It stores three camera
 * profiles and, when constructed, takes the first MetaCamera from Meta, so construction needs Meta
 * to be available. It can confine camera movement to a decoration's position or to the first
 * islands' bounds, focus on a decoration (awaitable, with zoom and move running together), focus
 * on the island without waiting, and zoom out using the island zoom-out profile.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UniRx.Async;
using UnityEngine;
using MetaModel;

public class MetaTLEWinterEventCameraHelper
{
    private readonly MetaCamera m_camera;

    private readonly MetaCameraController m_cameraController;

    private readonly MetaCameraProfile m_decorationCameraProfile;

    private readonly MetaCameraProfile m_islandCameraProfile;

    private readonly MetaCameraProfile.CameraZoomProfile m_islandZoomOutCameraProfile;

    public MetaTLEWinterEventCameraHelper(MetaCameraProfile decorationCameraProfile,
        MetaCameraProfile islandCameraProfile, MetaCameraProfile.CameraZoomProfile islandZoomOutCameraProfile)
    {
        m_camera = Meta.EarlyInstance.FindObjects<MetaCamera>().FirstOrDefault();
        m_cameraController = MetaCameraController.Instance;
        m_decorationCameraProfile = decorationCameraProfile;
        m_islandCameraProfile = islandCameraProfile;
        m_islandZoomOutCameraProfile = islandZoomOutCameraProfile;
    }

    /// <summary>
    /// With a decoration, the bounds have zero size and are centered on that decoration's view
    /// position, so the camera is pinned to one point. Without one, the first islands' bounds are
    /// used. Passing false lifts any restriction.
    /// </summary>
    public void SetRestrictMovement(bool enable, MetaDecorationWithVariants decoration = null)
    {
        if (enable)
        {
            var bounds = decoration != null
                ? new Bounds(m_camera.DecorationsView[decoration], Vector3.zero)
                : m_camera.FirstIslandsBounds;
            m_cameraController.RestrictMovement(bounds);
        }
        else
        {
            m_cameraController.StopRestrictingMovement();
        }
    }

    public async UniTask FocusOnDecoration(MetaDecorationWithVariants decoration)
    {
        var decorationPosition = m_camera.DecorationsView[decoration];

        // Completes only after both the zoom and the move have finished.
        await UniTask.WhenAll(
                m_cameraController.ZoomTo(m_decorationCameraProfile.ZoomProfile),
                m_cameraController.MoveTo(decorationPosition, m_decorationCameraProfile.MoveProfile)
            );
    }

    /// <summary>
    /// Both tweens start with Forget, so this returns immediately and callers cannot await the
    /// camera reaching the island.
    /// </summary>
    public void FocusOnIsland()
    {
        m_cameraController.ZoomTo(m_islandCameraProfile.ZoomProfile).Forget();
        m_cameraController.MoveTo(m_camera.FirstIslandsBounds.center, m_islandCameraProfile.MoveProfile).Forget();
    }

    public async UniTask ZoomOutIsland()
    {
        await m_cameraController.ZoomTo(m_islandZoomOutCameraProfile);
    }
}
