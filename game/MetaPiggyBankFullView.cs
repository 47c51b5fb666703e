using AM.MetaSystem;
using MetaModel;
using UniRx;
using UnityEngine;

/// <summary>
/// View that shows whether is full or not
/// </summary>
public class MetaPiggyBankFullView : MetaView<MetaPiggyBank>
{
    /// <summary>
    /// Active when the bank is full
    /// </summary>
    [SerializeField] 
    private GameObject[] m_bankFullGroup = default;

    /// <summary>
    /// Active when the bank is not full
    /// </summary>
    [SerializeField] 
    private GameObject[] m_bankNotFullGroup = default;

    /// <inheritdoc />
    protected override void OnInitialize()
    {
        base.OnInitialize();

        // Refreshes on every timer tick so the full state follows the bank over time. The
        // subscription is tied to this view's lifetime.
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
        // Skips the refresh until the meta controllers are ready.
        if (metaPiggyBank == null || !MetaControllers.Initialized)
        {
            return;
        }

        Utils.Helpers.SetActive(m_bankFullGroup, metaPiggyBank.IsFull);
        Utils.Helpers.SetActive(m_bankNotFullGroup, !metaPiggyBank.IsFull);
    }
}
