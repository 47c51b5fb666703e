using AM.MetaSystem;
using MetaModel;
using UniRx;
using UnityEngine;

/// <summary>
/// View that shows whether the purchase is available or not
/// </summary>
public class MetaPiggyBankPurchaseAvailableView : MetaView<MetaPiggyBank>
{
    /// <summary>
    /// Active when the purchase is available
    /// </summary>
    [SerializeField] 
    private GameObject[] m_purchaseAvailableGroup = default;

    /// <summary>
    /// Active when the purchase is not available
    /// </summary>
    [SerializeField] 
    private GameObject[] m_purchaseNotAvailableGroup = default;

    /// <inheritdoc />
    protected override void OnInitialize()
    {
        base.OnInitialize();

        if (PiggyBankController.Initialized)
        {
            PiggyBankController.Instance.Timer?
                .AsObservable()
                .Subscribe(_ => OnChanged())
                .AddTo(this);
        }
    }

    /// <inheritdoc />
    protected override void OnChanged()
    {
        var metaPiggyBank = GetObject();
        if (metaPiggyBank == null || !PiggyBankController.Initialized)
        {
            return;
        }

        // Purchase counts as available only while a stage is currently unlocked.
        var isPurchaseAvailable = PiggyBankController.Instance.GetCurrentUnlockedStage() != null;

        // The two groups are exact complements, so exactly one is active.
        Utils.Helpers.SetActive(m_purchaseAvailableGroup, isPurchaseAvailable && metaPiggyBank.Locked == false);
        Utils.Helpers.SetActive(m_purchaseNotAvailableGroup, isPurchaseAvailable == false || metaPiggyBank.Locked == true);
    }
}
