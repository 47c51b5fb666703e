/*
 * Shows the prize for a completed quest group and plays out its coin reward. Once the window
 * opens, the context quest is finished and its prize products are split. Coins go to one container
 * and set a negative offset on the coin counter, NPC skins are skipped, and everything else goes
 * to a second container with separators between items. Tapping continue hides the coin icon, flies
 * the animated coins, animates the counter to its real value and closes after a delay.
 */
using System.Collections;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_QuestGroupPrize.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_QuestGroupPrize.unity")]
public class MetaWindow_QuestGroupPrize : LandaBexWindow
{
    [Header("Flow")]
    [SerializeField] private PlayableDirector m_timeline;
    [SerializeField] private Button m_tapToContinueButton;

    [SerializeField] protected float m_closeDelay = 0.7f;

    [Header("Prize")]
    [SerializeField] private MetaContainer m_coinPrizeContainer;
    [SerializeField] private MetaContainer m_otherPrizeContainer;
    [SerializeField] private GameObject m_separatorPrefab;

    [Header("Coins")]
    [SerializeField] private MetaResourceFakeView m_coinsView;
    [SerializeField] private GameObject m_animatedCoinsParent;
    [SerializeField] private AudioSample m_coinsSound;

    /// <summary>
    /// Virtual so a derived window can supply its own prize. Here it is the context quest group's
    /// prize, or null when the group or its prize is missing.
    /// </summary>
    protected virtual MetaProduct GetPrize()
    {
        var quest = GetQuest();
        if (quest == null || quest.Prize == null)
        {
            return null;
        }
        return quest.Prize;
    }

    private MetaQuestGroup GetQuest()
    {
        return (MetaQuestGroup)context;
    }

    protected override void Start()
    {
        base.Start();

        Helpers.AddListenerOnClick(m_tapToContinueButton, () => { StartCoroutine(StartClosingSequence()); });
    }

    public override IEnumerator WindowBeforeOpen()
    {
        yield return base.WindowBeforeOpen();
        yield return Singleton<MetaManager>.WaitUntilInitialized();
    }

    public override void OnWindowOpened()
    {
        // The quest is finished before its prizes are read and shown.
        FinishQuest();
        ShowPrizes();
    }

    protected void ShowPrizes()
    {
        if (m_timeline != null)
        {
            m_timeline.Play();
        }

        var prize = GetPrize();
        if (prize == null)
            return;

        foreach (var product in prize.Content)
        {
            if (product.ValueObject is MetaNPCSkin)
                continue;

            var resource = product.ValueObject as MetaResource;
            if (resource != null && resource.Type == MetaResourceType.Coins)
            {
                m_coinPrizeContainer.Add(product);
                // The coin prize becomes a negative AddedValue on the counter, which
                // AnimateToRealValue later plays out in the closing sequence.
                if (m_coinsView != null)
                    m_coinsView.AddedValue = -product.Value;
            }
            else
            {
                m_otherPrizeContainer.Add(product);
            }
        }

        // Interleaves separators: with three other prizes, the items take sibling indexes 0, 2 and
        // 4 and two separators take 1 and 3. No separator follows the last item.
        for (int i = 0; i < m_otherPrizeContainer.Contents.Count; ++i)
        {
            m_otherPrizeContainer.Contents[i].gameObject.transform.SetSiblingIndex(i * 2);
            if (i != m_otherPrizeContainer.Contents.Count - 1)
            {
                var sep = InstantiateSeparator();
                if (sep != null)
                    sep.gameObject.transform.SetSiblingIndex(i * 2 + 1);
            }
        }
    }

    private void FinishQuest()
    {
        var quest = GetQuest();
        if (quest)
            quest.Finish();
    }

    private GameObject InstantiateSeparator()
    {
        if ((m_separatorPrefab == null) || (m_otherPrizeContainer == null))
            return null;
        var separator = GameObject.Instantiate(m_separatorPrefab, m_otherPrizeContainer.transform);
        if (separator != null)
        {
            separator.transform.localPosition = Vector3.zero;
            separator.transform.localRotation = Quaternion.identity;
        }
        return separator;
    }

    protected virtual IEnumerator StartClosingSequence()
    {
        // Hide coin prize, because it'll be collected on new values panel
        
        if (m_coinPrizeContainer.Contents.Count > 0)
        {
            m_coinPrizeContainer.Contents[0].GetView<MetaGeneralRewardIconView>().HideIcon();
        }

        Helpers.SetActive(m_animatedCoinsParent, true);
        AudioManager.PlayOnce(m_coinsSound);

        // Waits for the animated coins to finish flying before the counter starts animating.
        var flyTo = m_animatedCoinsParent.GetComponentInChildren<FlyTo>();
        yield return new WaitForSeconds(flyTo.GetFlyTime());
        m_coinsView.AnimateToRealValue();

        // Pauses m_closeDelay seconds (0.7 by default) after the counter animation starts, then
        // closes.
        yield return new WaitForSeconds(m_closeDelay);
        CloseWindow();
    }
}
