/*
 * Shows m_gameObjects only when the product matches both configured conditions, EverPurchased and
 * Locked. For example, with m_everPurchased true and m_locked false they show for a purchased,
 * unlocked product and hide in every other case.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using AM.MetaSystem;

using Utils;

using MetaModel;

public class MetaProductStateView : MetaView<MetaProduct>
{
    [SerializeField, BoxGroup("Condition")] bool m_everPurchased;
    [SerializeField, BoxGroup("Condition")] bool m_locked = false;
    [Space, SerializeField] GameObject[] m_gameObjects;

    protected override void OnChanged()
    {
        var product = GetObject();
        if(product == null)
            return;

        m_gameObjects.SetActive(m_everPurchased == product.EverPurchased && m_locked == product.Locked);
    }
}
