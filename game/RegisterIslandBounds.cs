using System;
using System.Linq;
using UnityEngine;
using AM;
using MetaModel;
using AM.MetaSystem;

[Obsolete("Temporary solution. Use VIL-2558 instead")]
public class RegisterIslandBounds : MonoBehaviour
{
    [SerializeField] BoxCollider m_collider;

    /// <summary>
    /// This method is used to inform the island bounds in which the camera is allowed to move.
    /// Prevents the camera from exposing outside of an island tile on maximum zoom.
    /// </summary>
    private void Start()
    {
        // If no MetaCamera exists yet at Start, the bounds are dropped and are never registered
        // later.
        var camera = AM.Singleton<MetaManager>.EarlyInstance.FindObjects<MetaCamera>().FirstOrDefault();

        if (camera == null)
        {
            return;
        }

        // m_collider must be assigned in the inspector, because a null collider throws here.
        camera.RegisterFirstIslandBounds(m_collider.bounds);
    }
}
