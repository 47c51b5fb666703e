/*
 * An information window that, besides the base message and button text, lists product contents in
 * a container. The products travel in ObjectInformationWindowContext, and Start adds each one to
 * the container after the base setup.
 */
using AM;
using AM.BundleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Window = AM.WindowSystem.Window;

/// <summary>
/// Window context that adds an array of product contents to the base information and button text.
/// </summary>
public class ObjectInformationWindowContext : SimpleInformationWindowContext
{
    public readonly MetaProductContent[] Products;
    public ObjectInformationWindowContext(string information, string buttonText, MetaProductContent[] products)
        : base(information, buttonText)
    {
        Products = products;
    }
}


[StaticPrefab("Assets/_Prefabs/MetaWindows/MetaWindow_ObjectInformation.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/MetaWindow_ObjectInformation.unity")]
public class MetaWindow_ObjectInformation : MetaWindow_SimpleInformation
{
    #region Object information settings

    [Header("Object information properties")]
    [SerializeField] private MetaContainer m_objectsContainer;

    #endregion

    #region Public decalarations

    protected override void Start()
    {
        base.Start();
        
        // With any other context type, only the base information window setup runs and the
        // container stays empty.
        if (!(context is ObjectInformationWindowContext))
            return;
        
        var information = (ObjectInformationWindowContext) context;
        foreach (var product in information.Products)
        {
            m_objectsContainer.Add(product);
        }
    }
    
    #endregion
}
