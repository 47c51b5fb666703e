using System;
using System.Collections.Generic;
using DigitalRubyShared;
using MetaModel;
using AM.MetaSystem;
using AM.WindowSystem;
using Spine;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Map view that can be attached to a producer.
/// </summary>
public class MetaProducerMapView : MetaView<MetaProducer>
{
    /// <summary>
    /// Simple event to be hooked up in unity for when a product is consumed.
    /// Feel free to hook any other event set if needed.
    /// </summary>
    public UnityEngine.Events.UnityEvent OnProductConsumed = new UnityEngine.Events.UnityEvent();
    
    /// <summary>
    /// Simple event to be hooked up in unity for when the production reaches 100%
    /// Feel free to hook any other event set if needed.
    /// </summary>
    public UnityEngine.Events.UnityEvent OnProductionFinished = new UnityEngine.Events.UnityEvent();
    
    /// <summary>
    /// Colliders of the elements that should trigger an interaction
    /// whenever they are pressed.
    /// </summary>
    [SerializeField]
    private List<Collider> m_interactionColliders = new List<Collider>();

    /// <summary>
    /// Optional image that fills itself as the producer produces
    /// (only works in idle mode)
    /// </summary>
    [SerializeField] 
    private Image m_productionProgress = default;

    /// <summary>
    /// The recognizers that were created from the collider list
    /// </summary>
    private readonly List<TapGestureRecognizer> m_recognizers = new List<TapGestureRecognizer>();
    
    /// <summary>
    /// We need to delay this until the map UI controller is available, which might not be during initialization
    /// </summary>
    private bool m_recognizersCreated = false;

    /// <summary>
    /// A single tap on the collider's object ends the gesture and opens the shop.
    /// </summary>
    private TapGestureRecognizer CreateGestureRecognizerForCollider(Collider collider)
    {
        if (collider == null)
        {
            return null;
        }

        TapGestureRecognizer recognizer = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1,
            PlatformSpecificView = collider.gameObject
        };
            
        recognizer.StateUpdated += delegate (GestureRecognizer g)
        {
            if (g.State == GestureRecognizerState.Ended)
            {
                OnInteract();
            }
        };

        return recognizer;
    }

    private void CreateRecognizersIfNeeded()
    {
        if (m_recognizersCreated)
        {
            return;
        }

        // Set before the loop so later OnChanged calls never add duplicate recognizers.
        m_recognizersCreated = true;

        foreach (var interactionCollider in m_interactionColliders)
        {
            if (interactionCollider == null)
            {
                continue;
            }

            var recognizer = CreateGestureRecognizerForCollider(interactionCollider);
            if (recognizer != null)
            {
                FingersScript.Instance.AddGesture(recognizer);
                m_recognizers.Add(recognizer);
            }
        }
    }

    /// <summary>
    /// Clears the flag so a reused view can register again. Removal is skipped if the gesture
    /// system is already gone, but the list is still emptied.
    /// </summary>
    protected override void OnFinalize()
    {
        base.OnFinalize();
        
        m_recognizersCreated = false;
        
        if (FingersScript.HasInstance)
        {
            foreach (TapGestureRecognizer recognizer in m_recognizers)
            {
                FingersScript.Instance.RemoveGesture(recognizer);
            }
        }
        
        m_recognizers.Clear();
    }

    /// <summary>
    /// Reacts to an interaction with the controller.
    /// </summary>
    private void OnInteract()
    {
        if(GetObject() == null || !WindowManager.Initialized)
            return;

        // Opens the shop focused on free loot and blocks map interaction while it is open.
        WindowManager.Instance.OpenWindow<MetaWindow_Shop>(new ShopWindowContext()
        {
            FocusOnFreeLoot = true                
        }, showOver: true);
    }

    /// <summary>
    /// Keeps track of progress in real time.
    /// </summary>
    private void Update()
    {
        MetaProducer prod = GetObject();
        if (prod == null)
        {
            return;
        }

        // The fill is only driven in Idle mode; in other modes it keeps its last value.
        if (prod.ProductionMode == ProductionModeType.Producing)
        {
            Helpers.SetImageFill(m_productionProgress, prod.ProductionProgress);
        }
    }

    protected override void OnObjectChanged()
    {
        MetaProducer prod = GetObject();
        if (prod == null || !ProducersController.Initialized)
        {
            return;
        }

        // Subscriptions filter the controller streams by this producer and are disposed with this
        // component, not per object change, so each new object adds more.
        ProducersController.Instance.OnProductionFinished
            .Where(obj => obj == prod)
            .Subscribe(_ => OnProductionFinished?.Invoke())
            .AddTo(this);
        ProducersController.Instance.OnProductConsumed
            .Where(obj => obj == prod)
            .Subscribe(_ => OnProductConsumed?.Invoke())
            .AddTo(this);
    }


    /// <summary>
    /// Attaches the view if unlocked to active logic if possible.
    /// </summary>
    protected override void OnChanged()
    {
        base.OnChanged();

        MetaProducer producer = GetObject();

        if (producer == null)
        {
            return;
        }

        // Taps become active only once the producer is unlocked, and stay registered until
        // OnFinalize.
        if (!producer.Locked)
        {
            CreateRecognizersIfNeeded();
        }
    }
}
