using MetaModel;
using AM.MetaSystem;
using UnityEngine;
using Utils;


/// <summary>
/// MetaView that changes depending on whether the producer has a consumable product inside or not.
/// </summary>
public class MetaProducerActiveGroupView : MetaView<MetaProducer>
{
    /// <summary>
    /// Group that will be active if the producer has products already in it, or has not been started yet.
    /// </summary>
    [SerializeField]
    private GameObject[] m_productionActiveGroup = null;

    /// <summary>
    /// Group that will be active if the producer is waiting for the minimum amount of opens.
    /// </summary>
    [SerializeField]
    private GameObject[] m_productionInactiveGroup = null;

    /// <inheritdoc />
    protected override void OnChanged()
    {
        base.OnChanged();

        MetaProducer producer = GetObject();

        if (producer == null)
        {
            return;
        }

        // Both groups stay hidden while conditions are unmet or in any mode other than Pending and
        // Idle.
        Helpers.SetActive(m_productionInactiveGroup, (producer.ProductionMode == ProductionModeType.Pending) && producer.ConditionsSatisfied);
        Helpers.SetActive(m_productionActiveGroup, (producer.ProductionMode == ProductionModeType.Producing) && producer.ConditionsSatisfied);
    }
}
