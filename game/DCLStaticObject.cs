/*
 * A streaming object whose bounds are a box stored in local space and mapped into the world on
 * each GetBounds call. The bounds can be set from world-space values or fitted to the child
 * SpriteRenderers. When selected, the object draws the box in a colour that matches its state.
 */
using AM.Extensions;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Unity.Linq;
using UnityEngine;

public abstract class DCLStaticObject : DCLObject
{
    public static readonly Color LoadedGizmoColor = Color.green;
    public static readonly Color PreloadGizmoColor = Color.yellow;
    public static readonly Color UnloadedGizmoColor = Color.red;

    [Header("Bounds")]
    [SerializeField] private Vector3 m_center = Vector3.zero;
    [SerializeField] private Vector3 m_size = Vector3.one * 300;

    public override Bounds GetBounds()
    {
        // The centre goes through the full transform, while the size is only scaled per axis by
        // lossyScale, so rotation is ignored. For example, the default 300 cube with lossyScale
        // (2,1,1) gives 600×300×300.
        var t = transform;
        var worldCenter = t.TransformPoint(m_center);
        var worldSize = Vector3.Scale(m_size, t.lossyScale);
        return new Bounds(worldCenter, worldSize);
    }

    private void OnDrawGizmosSelected()
    {
        var bounds = GetBounds();
        if (Application.isPlaying)
        {
            // In play mode the colour follows State; Undefined falls to the default branch and
            // throws.
            switch (State)
            {
                case DCLObjectState.Loaded:
                    Gizmos.color = LoadedGizmoColor;
                    break;
                case DCLObjectState.Buffer:
                    Gizmos.color = PreloadGizmoColor;
                    break;
                case DCLObjectState.Unloaded:
                    Gizmos.color = UnloadedGizmoColor;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        else
        {
            Gizmos.color = UnloadedGizmoColor;
        }
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }

    [Button("Recalculate bounds")]
    public void SetBoundsBasedOnChildRenderers()
    {
        Bounds? bounds = null;
        gameObject.DescendantsAndSelf()
            .OfComponent<SpriteRenderer>()
            .ForEach(r =>
            {
                // Renderers without a sprite are skipped, and the union starts from the first
                // sprite's bounds.
                if (r.sprite == null) { return; }
                if (bounds == null)
                {
                    bounds = r.bounds;
                }
                else
                {
                    // Bounds is a struct, so it is copied, grown with Encapsulate and written
                    // back.
                    var b = bounds.Value;
                    b.Encapsulate(r.bounds);
                    bounds = b;
                }
            });

        // If no sprite is found, the stored bounds stay as they were.
        if (bounds == null) { return; }
        SetBounds(bounds.Value);
    }

    public void SetBounds(Bounds worldBounds)
    {
        // Using the inverse transform means GetBounds returns this same world centre.
        m_center = transform.InverseTransformPoint(worldBounds.center);
        // Size is stored in local units because GetBounds scales it by lossyScale.
        var scale = transform.lossyScale;
        m_size = new Vector3(worldBounds.size.x / scale.x, worldBounds.size.y / scale.y, worldBounds.size.z / scale.z);
    }
}
