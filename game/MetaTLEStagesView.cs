/*
 * Shows or hides per-stage GameObject groups according to the event's first unclaimed reward.
 * Refresh computes that index and steps back one when m_showPrevState is set. It then activates
 * either only the current stage's groups or every stage up to it. It runs on each change when
 * m_updateOnChange is set; otherwise it runs once at initialise, unless m_showPrevState is set.
 */
using AM.MetaSystem;
using Utils;

public class MetaTLEStagesView : MetaView<MetaTLEWinLevels>
{
    [UnityEngine.Space(10)]
    [UnityEngine.SerializeField] protected UnityEngine.GameObject[] m_stage0;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject[] m_stage1;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject[] m_stage1Unavailable;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject[] m_stage2;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject[] m_stage2Unavailable;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject[] m_stage3;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject[] m_stage3Unavailable;
    [UnityEngine.SerializeField] protected bool m_activateOnlyOne = true;
    [UnityEngine.SerializeField] protected bool m_updateOnChange = true;

    protected int m_rewardToClaimIndex;

    protected bool m_showPrevState;

    protected override void OnInitialize()
    {
        if (!m_updateOnChange && !m_showPrevState)
        {
            Refresh();
        }
    }

    protected override void OnChanged()
    {
        if (m_updateOnChange)
        {
            Refresh();
        }
    }

    protected void Refresh()
    {
        var obj = GetObject();

        if (obj == null || obj.RewardsClaimed == null || obj.RewardsClaimed.Length < 3)
        {
            return;
        }

        // When every reward is claimed, the index is the array length; three claimed entries give
        // 3, which shows stage 3.
        m_rewardToClaimIndex = obj.RewardsClaimed.Length;

        for (var i = 0; i < obj.RewardsClaimed.Length; i++)
        {
            if (!obj.RewardsClaimed[i])
            {
                m_rewardToClaimIndex = i;
                break;
            }
        }

        if (m_showPrevState && m_rewardToClaimIndex > 0)
        {
            m_rewardToClaimIndex--;
        }

        if (m_activateOnlyOne)
        {
            // Only-one mode: for [true, false, false] the index is 1, so stage 1 shows, stage 1
            // unavailable hides, and the stage 2 and 3 unavailable groups show.
            m_stage0.SetActive(m_rewardToClaimIndex == 0);
            m_stage1.SetActive(m_rewardToClaimIndex == 1);
            m_stage2.SetActive(m_rewardToClaimIndex == 2);
            m_stage3.SetActive(m_rewardToClaimIndex == 3);

            m_stage1Unavailable.SetActive(m_rewardToClaimIndex != 1);
            m_stage2Unavailable.SetActive(m_rewardToClaimIndex != 2);
            m_stage3Unavailable.SetActive(m_rewardToClaimIndex != 3);
        }
        else
        {
            // Cumulative mode: the same index 1 shows stages 0 and 1, plus the unavailable groups
            // of stages 2 and 3.
            m_stage0.SetActive(m_rewardToClaimIndex >= 0);
            m_stage1.SetActive(m_rewardToClaimIndex >= 1);
            m_stage2.SetActive(m_rewardToClaimIndex >= 2);
            m_stage3.SetActive(m_rewardToClaimIndex >= 3);

            m_stage1Unavailable.SetActive(m_rewardToClaimIndex < 1);
            m_stage2Unavailable.SetActive(m_rewardToClaimIndex < 2);
            m_stage3Unavailable.SetActive(m_rewardToClaimIndex < 3);
        }
    }
}
