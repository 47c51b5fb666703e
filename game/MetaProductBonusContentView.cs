/*
 * Spawns the bonus prefab of a product modification under a spawn transform. When a product is set
 * and no prefab is held yet, it picks the first modifier matching two conditions. The modifier
 * must equal the configured one and report its modification active. It then loads that
 * modification's prefab asynchronously, aligns it with the spawn transform and hands the
 * modification to the prefab's MetaContext. Resetting the object releases the instance and
 * destroys every child of the spawn transform.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Sirenix.OdinInspector;
using Unity.Linq;
using UniRx;
using UniRx.Async;

using Utils;
using AM.MetaSystem;

using MetaModel;

public class MetaProductBonusContentView : MetaView<MetaProduct>
{
    [SerializeField] Transform m_prefabSpawnTransform;

    /// <summary>
    /// Inspector validation shows an error unless the referenced meta object implements
    /// IProductsModifier.
    /// </summary>
    [ValidateInput(nameof(ValidateModifier), null, InfoMessageType.Error)]
    [SerializeField] LazyMetaObject m_productsModifier;

    LazyUtils.AutoLazyPrefabInstance m_prefabInstance;

    [UsedImplicitly]
    bool ValidateModifier(LazyMetaObject lazyObj)
    {
        if(lazyObj == null || lazyObj.MetaObject == null)
            return false;

        return lazyObj.MetaObject is IProductsModifier;
    }

    protected override async void OnObjectChanged()
    {
        if(m_prefabSpawnTransform == null || m_productsModifier == null)
            return;

        var product = GetObject();
        if(product == null)
            return;

        if(m_prefabInstance == null && product.Modifiers != null && product.Modifiers.Count > 0)
        {
            var modification = product.Modifiers.FirstOrDefault(b => b.ProductsModifier.Equals(this.m_productsModifier.MetaObject as IProductsModifier) && b.ProductsModifier.IsModificationActive());

            if(modification == null || modification.LazyPrefab == null)
                return;

            var instance = new LazyUtils.AutoLazyPrefabInstance(modification.LazyPrefab, m_prefabSpawnTransform);
            m_prefabInstance = instance;
            await instance; //wait for it to load

            // After the await, the field is compared with the local instance. If a reset (which
            // nulls the field) or a newer load happened while loading, this continuation stops
            // before touching a stale instance.
            if(m_prefabInstance != instance)
                return;

            m_prefabInstance.Instance.transform.SetParent(m_prefabSpawnTransform);
            m_prefabInstance.Instance.transform.localScale = m_prefabSpawnTransform.localScale;
            m_prefabInstance.Instance.transform.rotation = m_prefabSpawnTransform.rotation;

            SetObject(modification);
        }
    }

    void SetObject(MetaProductModification mod)
    {
        if(m_prefabInstance?.Instance != null)
            m_prefabInstance.Instance.GetComponent<MetaContext>().SetObject(mod);
    }

    protected override void OnObjectReset()
    {
        base.OnObjectReset();

        CleanUp();
    }

    void CleanUp()
    {
        if(m_prefabInstance != null)
        {
            m_prefabInstance.Release();
            m_prefabInstance = null;
        }

        if(m_prefabSpawnTransform == null)
            return;

        foreach(var child in m_prefabSpawnTransform.gameObject.Children())
            GameObject.Destroy(child);
    }
}
