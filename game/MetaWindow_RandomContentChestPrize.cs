/*
 * Shows the prize from opening a random-content chest. Before opening, it waits for the meta and
 * product systems, takes the chest and start position from a RandomContentChestPrizeWindowContext,
 * and shows the chest in the lootbox view. On opening, it draws a prize through GetPrize and hands
 * it to ProductsController. ShowPrizes puts coin rewards in one container and other rewards in
 * another, then plays the timeline. A tap on the continue button runs the coin fly-in and close
 * sequence.
 */
using System.Collections;
using System.Linq;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_RandomContentChestPrize.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_RandomContentChestPrize.unity")]
public class MetaWindow_RandomContentChestPrize : LandaBexWindow
{
    [Header("Flow")]
    [SerializeField] private PlayableDirector m_timeline;
    [SerializeField] private Button m_tapToContinueButton;

    [Header("Prize")]
    [SerializeField] private MetaContainer m_coinPrizeContainer;
    [SerializeField] private MetaContainer m_otherPrizeContainer;
    [SerializeField] private GameObject m_separatorPrefab;
	
    [Header("Coins")]
    [SerializeField] private MetaResourceFakeView m_coinsView;
    [SerializeField] private GameObject m_animatedCoinsParent;
    [SerializeField] private AudioSample m_coinsSound;

    [Header("Lootbox")]
    [SerializeField] private MetaRandomContentChestInfoView m_lootboxView;
    [SerializeField] private RectTransform m_lootboxStartPosition;

    [Header("Bonus product")]
    [SerializeField] private MetaContainer m_bonusObjectsContainer;
    
    /// <summary>
    /// Chest to open, set only from the context's Lootbox. When the context has none, it keeps its
    /// earlier value, and GetPrize relies on it being assigned.
    /// </summary>
    private MetaRandomContentChest m_chest;
    
    /// <summary>
    /// Seconds to wait after the coin counter starts animating and before the window closes.
    /// </summary>
    [SerializeField] protected float m_closeDelay = 0.7f;

    /// <summary>
    /// Virtual so a derived window can supply the prize another way; this version calls OpenChest
    /// on m_chest.
    /// </summary>
    protected virtual MetaProduct GetPrize()
    {
        return m_chest.OpenChest();
    }
    
    protected override void Start()
    {
        base.Start();
        Helpers.AddListenerOnClick(m_tapToContinueButton, () =>
        {
            StartCoroutine(StartClosingSequence());
        });
    }

    public override IEnumerator WindowBeforeOpen()
    {
        yield return base.WindowBeforeOpen();
        
        // The context handling and the prize lookup below depend on the meta model and the product
        // controller, so both are awaited before the context is read.
        yield return Singleton<MetaManager>.WaitUntilInitialized();
        
        yield return  Singleton<ProductsController>.WaitUntilInitialized();
        
        var ctx = context as RandomContentChestPrizeWindowContext;
        if (ctx != null)
        {
            if (ctx.Lootbox != null)
            {
                m_chest = ctx.Lootbox;
            }
            if (ctx.StartPos != null)
            {
                // Moves the lootbox start marker to the world position of the transform given by
                // the caller.
                m_lootboxStartPosition.position = ctx.StartPos.position;
            }
        }
        
        if(m_chest && m_lootboxView)
            m_lootboxView.SetObject(m_chest);
    }
     
    public override void OnWindowOpening()
    {
        base.OnWindowOpening();
        // The prize is drawn here, once for each opening, and a null result skips the purchase
        // call.
        var prize = GetPrize();
        if (prize)
        {
            ProductsController.Instance.PurchaseAsObservable(prize);
        }
        
    }

    protected void ShowPrizes(MetaProduct prize)
    {
        if (prize == null)
        {
            return;
        }
        
        foreach (var productContent in prize.Content)
        {
            var res = productContent.ValueObject as MetaResource;

            // Hack to prevent a NPC from showing here
            if (productContent.ValueObject is MetaNPCSkin)
            {
                continue;
            }

            // Coin rewards go to their own container and also feed the fake coin view. Every other
            // reward that is not an NPC skin goes to the other-prize container.
            if (res != null && res.Type == MetaResourceType.Coins)
            {
                m_coinPrizeContainer.Add(productContent);
                if (m_coinsView != null)
                {
                    // The fake view receives the negated coin amount, and AnimateToRealValue later
                    // plays it out in the closing sequence.
                    m_coinsView.AddedValue =- productContent.Value;
                }
            }
            else
            {
                m_otherPrizeContainer.Add(productContent);
            }
        }

        // Interleaves separators between the other prizes. With three items, the items take
        // sibling indices 0, 2 and 4, and the two separators take 1 and 3, with none after the
        // last item.
        for (int i = 0; i < m_otherPrizeContainer.Contents.Count; i++)
        {
            m_otherPrizeContainer.Contents[i].gameObject.transform.SetSiblingIndex(i * 2);
            
            if (i != m_otherPrizeContainer.Contents.Count - 1)
            {
                var separator = InstantiateSeparator();
                if (separator != null)
                {
                    separator.gameObject.transform.SetSiblingIndex(i * 2 + 1);
                }
            }
        }

        if (prize.Modifiers != null && m_bonusObjectsContainer != null)
        {
            // Flattens the bonus contents of every modifier into one list for the bonus container.
            m_bonusObjectsContainer.Add(prize.Modifiers.SelectMany(m => m.BonusProductContents).ToList());
        }

        if (m_timeline != null)
        {
            m_timeline.Play();
        }
    }

    /// <summary>
    /// Returns null when the prefab or the container is unassigned. Otherwise the separator is
    /// parented to the other-prize container, with its local position and rotation reset.
    /// </summary>
    private GameObject InstantiateSeparator()
    {
        if (m_separatorPrefab == null || m_otherPrizeContainer == null)
        {
            return null;
        }
        
        var newSeparator = Instantiate(m_separatorPrefab, m_otherPrizeContainer.transform);
        if (newSeparator != null)
        {
            newSeparator.transform.localPosition = Vector3.zero;
            newSeparator.transform.localRotation = Quaternion.identity;
        }

        return newSeparator;
    }
    
    protected virtual IEnumerator StartClosingSequence()
    {
        // Hides the icon of the first coin reward before the animated coins are shown.
        if (m_coinPrizeContainer.Contents.Count > 0)
        {
            m_coinPrizeContainer.Contents[0].GetView<MetaGeneralRewardIconView>().HideIcon();
        }

        Helpers.SetActive(m_animatedCoinsParent, true);
        AudioManager.PlayOnce(m_coinsSound);

        var coinFlying = m_animatedCoinsParent.GetComponentInChildren<FlyTo>();
        // Waits for the fly time of the first FlyTo under m_animatedCoinsParent, so the counter
        // starts only after the coins land. That parent must be assigned and must hold a FlyTo.
        yield return new WaitForSeconds(coinFlying.GetFlyTime());
        
        m_coinsView.AnimateToRealValue();
        
        yield return new WaitForSeconds(m_closeDelay);
        // With the default delay, the window closes 0.7 seconds after the counter starts
        // animating.
        CloseWindow();
    }
    public void TimelineEventLootboxOpen()
    {
        m_lootboxView.PlayAnimation(m_lootboxView.OpenAnimation, false);
    }
}
