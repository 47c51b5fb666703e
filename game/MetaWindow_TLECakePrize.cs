/*
 * Shows the prize for one stage of a win-levels event, using the MetaTLEWinLevels passed as the
 * window context. WindowBeforeOpen wires the continue button and hides the objects meant for after
 * the animation. Once the window is open, ShowPrizes picks the stage reward and splits its
 * contents into a coin container and an other-prize container, with separators between the other
 * prizes. It then plays that stage's timeline and shows its reward box. Tapping continue flies the
 * coins in, animates the coin counter and closes after m_closeDelay.
 */
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using System.Collections.Generic;
using AM.AudioSystem;
using AM.LocaleSystem;
using DG.Tweening;
using MetaModel;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;

using UnityEngine.Playables;


[StaticPrefab("Assets/_Bundles/TLE/Cake/Prefabs/MetaWindow_TLECakePrize.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_TLECakePrize.unity")]
public class MetaWindow_TLECakePrize : LandaBexWindow
{
    [Header("Flow")]
    [SerializeField] private PlayableDirector[] m_timeline;
    [SerializeField] private GameObject[] m_rewardBoxes;
    [SerializeField] private Button m_tapToContinueButton;
    [SerializeField] private GameObject[] m_hideBeforeAnimation;

    [Header("Prize")]
    [SerializeField] private MetaContainer m_coinPrizeContainer;
    [SerializeField] private MetaContainer m_otherPrizeContainer;
    [SerializeField] private GameObject m_separatorPrefab;

    [Header("Coins")]
    [SerializeField] private MetaResourceFakeView m_coinsView;
    [SerializeField] private GameObject m_animatedCoinsParent;
    [SerializeField] private AudioSample m_coinsSound;

    [SerializeField] protected float m_closeDelay = 0.7f;

    private MetaTLEWinLevels m_tle;
    
    public override IEnumerator WindowBeforeOpen()
    {
        // Direct cast: the context must be a MetaTLEWinLevels, and ShowPrizes reads it without a
        // null check.
        m_tle = (MetaTLEWinLevels)context;
        Helpers.AddListenerOnClick(m_tapToContinueButton, () =>
        {
            StartCoroutine(StartClosingSequence());
        });

        // These stay hidden unless ShowPrizes finds a timeline and a reward box for the stage, in
        // which case it shows them again.
        Helpers.SetActive(m_hideBeforeAnimation, false);

        yield break;
    }

    public override void OnWindowOpened()
    {
        ShowPrizes();
    }
    
    private void ShowPrizes()
    {
        // With three rewards, a returned index of 2 becomes 1, the second reward, while a returned
        // 0 becomes 2, the last reward.
        int indexToClaim = m_tle.GetRewardToClaimIndex();
       
        if (indexToClaim == 0) // If we call the window before TLE is completed we have a race condition where 
        {                     // we might be off by one or index might be 0. In that case just use the last 
            indexToClaim = m_tle.RewardsClaimed.Length - 1;  // reward
        }
        else
        {
            indexToClaim--;
        }

        // StageRewards must have an entry at the chosen index; a null entry leaves the window with
        // no prizes and no animation.
        var prize = m_tle.StageRewards[indexToClaim];
        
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

            if (res != null && res.Type == MetaResourceType.Coins)
            {
                m_coinPrizeContainer.Add(productContent);
                if (m_coinsView != null)
                {
                    // The fake coin view receives the negated coin amount, and AnimateToRealValue
                    // plays it out in the closing sequence.
                    m_coinsView.AddedValue = -productContent.Value;
                }
            }
            else
            {
                m_otherPrizeContainer.Add(productContent);
            }
        }

        // Items take the even sibling indices and separators the odd ones. With three items, they
        // sit at 0, 2 and 4, with separators at 1 and 3.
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

        // The timeline and box play only when both arrays reach the chosen stage. Otherwise the
        // pre-animation objects stay hidden.
        if (m_timeline != null && m_timeline.Length > indexToClaim && m_rewardBoxes.Length > indexToClaim)
        {
            Helpers.SetActive(m_hideBeforeAnimation, true);
            m_timeline[indexToClaim].Play();
            Helpers.SetActive(m_rewardBoxes[indexToClaim], true);
        }
    }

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
    
    private IEnumerator StartClosingSequence()
    {
        // Each step checks its own reference, so a missing coin container, coins parent or coin
        // view only skips that step.
        if (m_coinPrizeContainer != null && m_coinPrizeContainer.Contents.Count > 0)
        {
            m_coinPrizeContainer.Contents[0].GetView<MetaGeneralRewardIconView>().HideIcon();
        }
        
        Helpers.SetActive(m_animatedCoinsParent, true);
        AudioManager.PlayOnce(m_coinsSound);

        if (m_animatedCoinsParent != null )
        {
            var coinFlying = m_animatedCoinsParent.GetComponentInChildren<FlyTo>();
            // Waits for the fly time of the first FlyTo under the coins parent, so the counter
            // starts once the coins arrive.
            yield return new WaitForSeconds(coinFlying.GetFlyTime());
        }

        if (m_coinsView != null)
        {
            m_coinsView.AnimateToRealValue();
        }
        
        // With the default delay, the window closes 0.7 seconds after the counter starts
        // animating.
        yield return new WaitForSeconds(m_closeDelay);
        CloseWindow();
    }
}
