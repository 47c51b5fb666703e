/*
 * Confirmation window for a lives refill. Before opening, it binds the product from a
 * RefillWindowContext to a MetaContext and chooses the description text by whether the refill came
 * from an ad reward. Once the window has opened, it plays a purchase sound.
 */
using AM;
using AM.AudioSystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_LivesRefilled.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_LivesRefilled.unity")]
public class MetaWindow_LivesRefilled : LandaBexWindow
{
    [SerializeField, Header("Lives refilled properties")]
    private AudioSample m_purchaseSound;
    
    [SerializeField]
    private MetaContext m_productContext;
    
    [SerializeField, Header("Default description")]
    private LocaleString m_defaultText;
    
    [SerializeField, Header("Ad reward description")]
    private LocaleString m_adRewardText;
    
    [SerializeField]
    private LocaleText m_descriptionText;
    
    /// <summary>
    /// Context that WindowBeforeOpen expects from GetContext; any other type skips the product
    /// binding and the text choice.
    /// </summary>
    public class RefillWindowContext
    {
        public readonly MetaProduct Product;
        public readonly bool IsAdReward;

        public RefillWindowContext(MetaProduct product, bool isAdReward)
        {
            Product = product;
            IsAdReward = isAdReward;
        }
    }
    
    public override System.Collections.IEnumerator WindowBeforeOpen()
    {
        var refillContext = GetContext() as RefillWindowContext;

        // With no usable context or an unset view reference, the coroutine ends before
        // base.WindowBeforeOpen runs, so the base pre-open step is skipped too.
        if (refillContext == null || m_productContext == null || m_descriptionText == null)
        {
            yield break;
        }
        
        // The product is handed to the MetaContext with false as its second argument, passed as
        // given.
        m_productContext.SetObject(refillContext.Product, false);
        m_descriptionText.key = refillContext.IsAdReward ? m_adRewardText : m_defaultText;
        
        yield return base.WindowBeforeOpen();
    }
    
    public override void OnWindowOpened()
    {
        AudioManager.PlayOnce(m_purchaseSound);
    }
}
