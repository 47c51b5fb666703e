/*
 * Displays one piggy bank stage: its required power gold, and which of its locked, unlocked and
 * claim-unable groups are visible, based on the controller's unlock state. It accepts only stage
 * objects or no object. It redraws on ordinary changes and also on every completed cycle of the
 * controller's repeating timer.
 */
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UniRx;
using UnityEngine;
using Utils;

/// <summary>
/// Meta piggy bank stage view.
/// </summary>
public class MetaPiggyBankStageView : MetaView
{
    #region Meta
    
    [SerializeField]
    private TextMeshProUGUI m_requiredPowerGold;
    
    [SerializeField]
    private GameObject[] m_unlockedGroup;    
    
    [SerializeField]
    private GameObject[] m_lockedGroup;
    
    [SerializeField]
    private GameObject[] m_claimUnable;

    #endregion

    //------------------------------------------------------------------------//
    // OVERRIDE                                                               //
    //------------------------------------------------------------------------//
    public override bool AcceptsObject(MetaObject value)
    {
        return value == null || value is MetaPiggyBankStage;
    }

    /// <summary>
    /// Hides the base GetObject with a typed cast. A call made through a base-typed reference still
    /// gets the untyped version, and a non-stage object gives null here.
    /// </summary>
    public new MetaPiggyBankStage GetObject()
    {
        return base.GetObject() as MetaPiggyBankStage;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        // Without both managers there is no timer to follow, so redraws come only from ordinary
        // change notifications.
        if (!MetaManager.Initialized || !PiggyBankController.Initialized)
        {
            return;
        }
        RepeatableTimer timer = PiggyBankController.Instance.Timer;
        if (timer == null)
        {
            return;
        }
        timer.OnCycleCompleted().Subscribe(_ => { OnChanged(); }).AddTo(this);
    }
    
    protected override void OnChanged()
    {
        base.OnChanged();
        MetaPiggyBankStage metaObject = GetObject();
        if (metaObject == null)
        {
            return;
        }
        MetaPiggyBankStage stage = PiggyBankController.Instance.GetCurrentUnlockedStage();
        Helpers.SetText(m_requiredPowerGold, metaObject.PowerGoldCapacity.ToString());
        bool isUnlocked = PiggyBankController.Instance.IsStageUnlocked(metaObject);
        // When there is a current stage, a stage that is unlocked but is not the current one hides
        // both the claim-unable and unlocked groups. Otherwise the unlocked group follows the
        // unlock state, and the claim-unable group is left as it was.
        if (stage != null)
        {
            if (isUnlocked && stage != metaObject)
            {
                Helpers.SetActive(m_claimUnable, false);
                Helpers.SetActive(m_unlockedGroup, false);
            }
            else
            {
                Helpers.SetActive(m_unlockedGroup, isUnlocked);
            }
        }
        else
        {
            Helpers.SetActive(m_unlockedGroup, isUnlocked);
        }
        // The locked group is always the opposite of the unlock state, whatever the current stage
        // is.
        Helpers.SetActive(m_lockedGroup, !isUnlocked);
    }
}
