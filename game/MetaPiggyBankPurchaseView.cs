using AM.AudioSystem;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// View that allow to call purchase to piggy bank controller if something is selected
/// </summary>
public class MetaPiggyBankPurchaseView : MetaView<MetaPiggyBank>
{
    /// <summary>
    /// Button to start purchase
    /// </summary>
    [SerializeField] 
    private Button m_purchaseButton = default;

    /// <summary>
    /// Purchase part sfx sample
    /// </summary>
    [SerializeField] 
    private AudioSample m_purchaseSound = default;

    /// <summary>
    /// Currency cost text
    /// </summary>
    [SerializeField]
    protected TextMeshProUGUI m_priceCurrencyText = default;

    /// <summary>
    /// Cost text
    /// </summary>
    [SerializeField]
    protected TextMeshProUGUI m_priceText = default;

    /// <summary>
    /// Currency cost text
    /// </summary>
    [SerializeField]
    protected TextMeshProUGUI m_inactivePriceCurrencyText = default;

    /// <summary>
    /// Cost text
    /// </summary>
    [SerializeField]
    protected TextMeshProUGUI m_inactivePriceText = default;

    /// <inheritdoc />
    protected override void OnInitialize()
    {
        Utils.Helpers.AddListenerOnClick(m_purchaseButton, Purchase);
    }

    /// <inheritdoc />
    protected override void OnChanged()
    {
        var metaPiggyBank = GetObject();
        if (metaPiggyBank == null || !PiggyBankController.Initialized)
        {
            return;
        }

        var piggyBankController = PiggyBankController.Instance;

        var currentStage = piggyBankController.GetCurrentUnlockedStage();
        var stageToUnlock = piggyBankController.GetStageToUnlock();

        // Prices are shown only for an unlocked bank, using the current stage or else the next
        // stage to unlock. Otherwise the texts keep their previous values.
        if (!metaPiggyBank.Locked)
        {
            var desiredStage = (currentStage != null) ? currentStage : stageToUnlock;
            if (desiredStage != null)
            {
                Utils.Helpers.SetText(m_priceCurrencyText, desiredStage.PriceCurrencyText);
                Utils.Helpers.SetText(m_priceText, desiredStage.PriceText);
            }
        }
    }

    /// <summary>
    /// Makes the purchase
    /// </summary>
    private void Purchase()
    {
        var piggyBank = GetObject();

        if (piggyBank == null)
        {
            return;            
        }

        // Plays the sound before asking the controller, whether or not the purchase then succeeds.
        AudioManager.PlayOnce(m_purchaseSound);
        PiggyBankController.Instance.TryPurchase();
    }
}
