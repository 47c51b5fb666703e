/*
 * Manages MetaProducer objects that, once their conditions hold, hand out a product and then spend
 * ProductionTime minutes producing before they can be used again. On start each producer gets a
 * listener on its Locked property and is checked against its conditions; unmet conditions are
 * watched until all hold. TryConsumeProduct buys the product, starts production and opens the
 * prize window. A main-thread micro coroutine then polls UTC time until production time has
 * passed, sets the producer back to Pending and publishes OnProductionFinished.
 */
using System;
using System.Collections;
using AM;
using AM.MetaSystem;
using JetBrains.Annotations;
using MetaModel;
using System.Linq;
using System.Collections.Generic;
using AM.Extensions;
using AM.WindowSystem;
using UnityEngine;
using UniRx;

public class ProducersController : Singleton<ProducersController>
{
    private MetaProducer[] m_producers;

    private Subject<MetaProducer> m_productionFinished;
    
    private Subject<MetaProducer> m_productConsumed;
    
    /// <summary>
    /// Subjects are created on first access; before that, the null-conditional OnNext calls emit
    /// nothing.
    /// </summary>
    public IObservable<MetaProducer> OnProductionFinished => m_productionFinished ?? (m_productionFinished = new Subject<MetaProducer>());
    
    public IObservable<MetaProducer> OnProductConsumed => m_productConsumed ?? (m_productConsumed = new Subject<MetaProducer>());
    
    /// <summary>
    /// Condition subscriptions for each producer still waiting on conditions, disposed once all
    /// hold.
    /// </summary>
    private Dictionary<MetaProducer, CompositeDisposable> m_disposables;
    
    public MetaProducer[] Producers => m_producers;

    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        yield return MetaManager.WaitUntilInitialized();

        m_producers = MetaManager.Instance.FindObjects<MetaProducer>();
        m_disposables = new Dictionary<MetaProducer, CompositeDisposable>();

        foreach (var producer in m_producers)
        {
            MetaDispatcher.AddObjectPropertyListener(producer, MetaProperties.Locked, () => OnPropertyChanged(producer));
            InitializeProducer(producer);
        }
    }

    private void InitializeProducer(MetaProducer producer)
    {
        foreach (var condition in producer.Conditions)
        {
            condition.Initialize();
        }
        
        var badConditions = producer.Conditions.Where(c => !c.IsTrue.Value).ToList();
        producer.ConditionsSatisfied = badConditions.Count == 0;
        
        if (producer.ConditionsSatisfied)
        {
            // A producer unlocked here returns without starting production.
            if (producer.Locked)
            {
                producer.Locked = false;
                return;
            }

            if (producer.ProductionMode == ProductionModeType.Producing)
            {
                // Resumes production left running; the stored ProductionStartTime keeps the
                // elapsed time.
                MainThreadDispatcher.StartUpdateMicroCoroutine(ProductionCoroutine(producer));
            }

            return;
        }

        var disposable = new CompositeDisposable();
        foreach (var condition in badConditions)
        {
            condition.IsTrue
                .Subscribe(_ =>
                {
                    this.UpdateStatus(producer);
                }).AddTo(disposable);
        }
        
        m_disposables.Add(producer, disposable);
    }

    private IEnumerator ProductionCoroutine(MetaProducer producer)
    {
        while (producer.ProductionMode == ProductionModeType.Producing)
        {
            var now = MetaTimeManager.Instance.utcNow;
            // A missing start time is set to now and one frame passes before the check.
            if (!producer.ProductionStartTime.HasValue)
            {
                producer.ProductionStartTime = now;
                yield return null;
            }

            var delta = now - producer.ProductionStartTime.Value;
            // Example: ProductionTime 30 and a start 31 minutes ago marks the product produced;
            // that sets Pending, which ends the loop.
            if (delta.TotalMinutes >= producer.ProductionTime)
            {
                this.SetProductProduced(producer);
            }
            else
            { 
                // Otherwise waits about half a second, yielding frames until the timer completes.
                var awaiter = Observable.Timer(TimeSpan.FromSeconds(0.5)).GetAwaiter();
                while (!awaiter.IsCompleted)
                    yield return null;
            }
        }
    }
    
    private void UpdateStatus(MetaProducer producer)
    {
        // Once every condition holds, the producer unlocks and its subscriptions are disposed.
        if (producer.Conditions.Count(c => !c.IsTrue.Value) == 0)
        {
            producer.ConditionsSatisfied = true;
            producer.Locked = false;
            
            m_disposables[producer].Dispose();
            m_disposables.Remove(producer);
        }
    }

    private void StartProduction(MetaProducer producer)
    {
        producer.ProductionMode = ProductionModeType.Producing;

        // An existing start time is kept, so elapsed production is not restarted.
        if (!producer.ProductionStartTime.HasValue)
        {
            producer.ProductionStartTime = MetaTimeManager.Instance.utcNow;    
        }

        MainThreadDispatcher.StartUpdateMicroCoroutine(ProductionCoroutine(producer));
    }
    
    private void CancelProduction(MetaProducer producer)
    {
        producer.ProductionMode = ProductionModeType.Pending;
        producer.ProductionStartTime = null;
    }

    public bool TryConsumeProduct(MetaProducer producer)
    {
        // Only an unlocked, Pending producer with both controllers ready can be consumed;
        // otherwise nothing changes.
        if (producer == null || 
            !ProductsController.Initialized ||
            !WindowManager.Initialized || 
            producer.Locked ||
            producer.ProductionMode != ProductionModeType.Pending)
        {
            return false;
        }

        ProductsController.Instance.Purchase(producer.Product);
        m_productConsumed?.OnNext(producer);

        StartProduction(producer);
        
        WindowManager.Instance.OpenWindow<MetaWindow_ShopPrize>(new ShopPrizeWindowContext(producer.Product, 1));
            
        return true;
    }

    private void SetProductProduced(MetaProducer producer)
    {
        producer.ProductionMode = ProductionModeType.Pending;
        producer.ProductionStartTime = null;
        m_productionFinished?.OnNext(producer);
    }

    private void OnPropertyChanged(MetaProducer producer)
    {
        // Locking cancels production and clears its start; unlocking sets Pending and emits
        // OnProductionFinished.
        if (producer.Locked)
        {
            CancelProduction(producer);
        }
        else
        {
            SetProductProduced(producer);
        }
    }
}
