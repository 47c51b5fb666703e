using UnityEngine;

/// <summary>
/// This class removes the GameObject it is attached to during runtime.
/// </summary>
public class DebugGameObject : MonoBehaviour
{
    void Awake()
    {
        _ = Debug.isDebugBuild;

        // The whole GameObject is destroyed in every build, debug builds included.
        Destroy(this.gameObject);
    }
}
