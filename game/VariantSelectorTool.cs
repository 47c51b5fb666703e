/*
 * Inspector buttons replace this object's children with an instance of one prefab from m_variants.
 * The instance is placed at this object's position and parented to it, and the first
 * PlayableDirector in it or its descendants is played.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;
using Unity.Linq;

public class VariantSelectorTool : MonoBehaviour
{
    [SerializeField] private bool m_changeXRotation = true;
    [SerializeField] private List<GameObject> m_variants = new List<GameObject>();

    private PlayableDirector m_currentVariant;

    private void InstantiateVariant(int index)
    {
        // An empty slot leaves the current children untouched.
        if (m_variants[index] == null)
            return;
        foreach (GameObject child in gameObject.Children())
            Destroy(child);
        // With m_changeXRotation the X angle is forced to 90° and Y and Z are copied from the
        // prefab; otherwise its rotation is kept.
        Quaternion rot = m_changeXRotation? Quaternion.Euler( 90f, m_variants[index].transform.eulerAngles.y, m_variants[index].transform.eulerAngles.z )
            : m_variants[index].transform.rotation;
        GameObject variant = Instantiate(m_variants[index], transform.position, rot );
        variant.transform.SetParent(transform);
        m_currentVariant = variant.DescendantsAndSelf().OfComponent<PlayableDirector>().FirstOrDefault();
        if (m_currentVariant == null)
            return;
        m_currentVariant.Play();
    }

    [UsedImplicitly, Button("0")]
    private void Variant0() => InstantiateVariant(0);

    [UsedImplicitly, Button("1")]
    private void Variant1() => InstantiateVariant(1);

    [UsedImplicitly, Button("2")]
    private void Variant2() => InstantiateVariant(2);
}
