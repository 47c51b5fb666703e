using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Panel view that implements logic that enabled buying from producers from the welcome back UI.
/// </summary>
public class MetaProducerView : MetaView<MetaProducer>
{
    /// <summary>
    /// Button to interact with the producer.
    /// </summary>
    [SerializeField]
    private Button m_interactionButton = default;

    protected override void OnInitialize()
    {
        Helpers.AddListenerOnClick(m_interactionButton, OnInteract);
    }

    /// <summary>
    /// React to a button interaction.
    /// </summary>
    private void OnInteract()
    {
        MetaProducer producer = GetObject();
        if (producer == null || !ProducersController.Initialized)
        {
            return;
        }

        // Returns early when the controller is not ready, so taps then do nothing.
        ProducersController.Instance.TryConsumeProduct(producer);
    }
}
