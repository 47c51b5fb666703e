/*
 * Shows a lottery bonus prize taken from a LotteryBonusPrizeWindowContext. Coin contents go to the
 * coin container and everything else to the objects container. For coins, the coin view's
 * AddedValue is set to minus the amount. The claim button runs a closing sequence: it hides the
 * first coin icon, shows flying coins, waits for their flight, animates the coin view to its real
 * value, waits m_closeDelay and closes. The lottery window has already claimed the prize before
 * this window opens.
 */
using Utils;
using System.Collections;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class LotteryBonusPrizeWindowContext
{
    public MetaProduct Product;

    public LotteryBonusPrizeWindowContext(MetaProduct product)
    {
        Product = product;
    }
}

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_LotteryBonusPrize.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_LotteryBonusPrize.unity")]
public class MetaWindow_LotteryBonusPrize : LandaBexWindow
{
    [Header("Prize")]

    [SerializeField]
    private MetaContainer m_coinPrizeContainer;

    [SerializeField]
    private MetaContainer m_objectsContainer;

    [Header("Coins")]
    [SerializeField]
    private MetaResourceFakeView m_coinsView;
    [SerializeField]
    private GameObject m_animatedCoinsParent;
    [SerializeField]
    private AudioSample m_coinsSound;

    [Header("Flow")]
    [SerializeField]
    private PlayableDirector m_timeline;
    [SerializeField]
    protected float m_closeDelay = 0.7f;
    [SerializeField]
    private Button m_ClaimPrizeButton;

    protected override void Start()
    {
        base.Start();

        // The listener is attached before the context check, so the claim button works even
        // without a valid context.
        Helpers.AddListenerOnClick(m_ClaimPrizeButton, () => { StartCoroutine(StartClosingSequence()); });

        if (!(context is LotteryBonusPrizeWindowContext bonusPrizeContext))
        {
            return;
        }

        foreach (var content in bonusPrizeContext.Product.Content)
        {
            MetaContainer metaContainer;
            if (content.ValueObject is MetaResource metaResource && metaResource.Type == MetaResourceType.Coins)
            {
                metaContainer = m_coinPrizeContainer;

                if (m_coinsView != null)
                {
                    // The offset is negative because the prize was already granted, and
                    // AnimateToRealValue later closes the gap.
                    m_coinsView.AddedValue = -content.Value;
                }
            }
            else
            {
                metaContainer = m_objectsContainer;
            }
            metaContainer.Add(content);
        }
    }

    protected virtual IEnumerator StartClosingSequence()
    {
        // The coin container may be empty when the bonus holds no coins.
        if (m_coinPrizeContainer.Contents.Count > 0)
        {
            m_coinPrizeContainer.Contents[0].GetView<MetaGeneralRewardIconView>().HideIcon();
        }

        Helpers.SetActive(m_animatedCoinsParent, true);

        AudioManager.PlayOnce(m_coinsSound);
        var flyTo = m_animatedCoinsParent.GetComponentInChildren<FlyTo>();
        // Waits for the flight time from the first FlyTo under m_animatedCoinsParent before the
        // counter animates.
        yield return new WaitForSeconds(flyTo.GetFlyTime());

        m_coinsView.AnimateToRealValue();
        yield return new WaitForSeconds(m_closeDelay);

        CloseWindow();
    }
}
