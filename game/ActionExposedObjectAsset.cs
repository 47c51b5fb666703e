/*
 * Asset, created from the ActionSystem/ExposedObject menu, that holds one serialized exposed
 * GameObject reference and exposes it read-only.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ActionSystem/ExposedObject")]
public class ActionExposedObjectAsset : ScriptableObject
{
    [SerializeField]
    private ExposedReference<GameObject> m_exposedObject;
    
    public ExposedReference<GameObject> ExposedObject => m_exposedObject;
}
