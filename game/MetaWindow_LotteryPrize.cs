/*
 * Shows the base prize won on the lottery wheel. The context carries the prize's content entries,
 * and Start adds each one to the objects container. The purchase sound plays when the window
 * opens.
 */
using AM;
using AM.AudioSystem;
using AM.WindowSystem;
using MetaModel;
using AM.MetaSystem;
using UnityEngine;

public class LotteryPrizeWindowContext
{
    public readonly MetaProductContent[] Products;

    public LotteryPrizeWindowContext(MetaProductContent[] products)
    {
        // The array is stored as given. The lottery window passes the prize's own Content array.
        Products = products;
    }
}

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_LotteryPrize.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_LotteryPrize.unity")]
public class MetaWindow_LotteryPrize : LandaBexWindow
{
    [Header("Lottery prize properties")]

    [SerializeField]
    private AudioSample m_purchaseSound;

    [SerializeField]
    private MetaContainer m_objectsContainer;

    public override void OnWindowOpened()
    {
        AudioManager.PlayOnce(m_purchaseSound);
    }

    protected override void Start()
    {
        base.Start();
        // Without a LotteryPrizeWindowContext the container stays empty.
        if (!(context is LotteryPrizeWindowContext lotteryPrizeContext))
        {
            return;
        }

        foreach (var content in lotteryPrizeContext.Products)
        {
            m_objectsContainer.Add(content);
        }
    }
}
