/*
 * Runs the piggy bank feature. Power gold gathered during play builds up in CollectedPowerGold and
 * is moved into the PowerGold resource, capped at the largest stage capacity. Stages whose
 * capacity is reached can be bought, which empties the bank. Initialization waits for the time,
 * meta and controller managers, then builds the pay table lookup, sorts stages by capacity, tracks
 * unlock conditions and starts a repeating timer; at the end of each cycle the stored power gold
 * is reset and a save is requested. If no MetaPiggyBank exists, initialization stops before the
 * base step.
 */
using AM;
using MetaModel;
using JetBrains.Annotations;
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using AM.MetaSystem;
using static PurchaseMessage;

public class PiggyBankController : Singleton<PiggyBankController>
{
    public MetaPiggyBank Object { get; private set; }
    public RepeatableTimer Timer { get; private set; }
    
    public bool OpenedByUser { get; set; }

    protected override IEnumerator OnInitialize()
    {
        yield return MetaTimeManager.WaitUntilInitialized();
        yield return MetaManager.WaitUntilInitialized();
        yield return MetaControllers.WaitUntilInitialized();
        
        // Only the first MetaPiggyBank found is used.
        Object = MetaManager.EarlyInstance.FindObjects<MetaPiggyBank>().FirstOrDefault();
        
        if (Object == null)
        {
            Debug.Log("PiggyBank could not be found.");
            yield break;
        }
        
        this.InitializePiggyBank();
        
        yield return base.OnInitialize();
    }

    protected override IEnumerator OnRestart(RestartMode mode)
    {
        yield break;
    }

    private void InitializePiggyBank()
    {
        foreach (var payTableElement in Object.PayTable)
        {
            // Dictionary.Add throws if two pay table entries share an orb type.
            Object.PayTableDictionary.Add(payTableElement.Type, payTableElement.PowerGold);
        }
        
        // Ascending order makes the last stage the maximum capacity and lets the stage lookups
        // scan from either end.
        Object.Stages = Object.Stages?.OrderBy(s => s.PowerGoldCapacity).ToList();

        if (Object.Stages != null)
        {
            Object.MaxCapacity = Object.Stages.Last().PowerGoldCapacity;
        }
        
        this.CheckConditionsAndSubscribe();

        this.SetTimer();
    }

    private void CheckConditionsAndSubscribe()
    {
        if (Object.Conditions == null)
        {
            return;
        }
        
        foreach (var condition in Object.Conditions)
        {
            condition.Initialize();
        }

        // Only conditions that are false now get a subscription; each one turning true rechecks
        // all conditions.
        var badConditions = Object.Conditions.Where(c => !c.IsTrue.Value).ToList();
        Object.ConditionsSatisfied = badConditions.Count == 0;
     
        foreach (var condition in badConditions)
        {
            condition.IsTrue
                .Where(x => x)
                .Subscribe(_ =>
                {
                    this.UpdateStatus();
                });
        }
    }
    
    private void UpdateStatus()
    {
        Object.ConditionsSatisfied = Object.Conditions.Count(c => !c.IsTrue.Value) == 0;
    }

    public void ResetCollectedPowerGold()
    {
        // The discarded amount is kept in LostPowerGold before the counter is cleared.
        Object.LostPowerGold = Object.CollectedPowerGold.Value;
        Object.CollectedPowerGold.Value = 0;
        Object.Overflow = 0;
    }

    public void Collect(M3_SpecialOrbType orbType)
    {
        // Throws KeyNotFoundException for orb types not in the pay table; Fish orbs count double
        // while the DoubleFlies booster is selected.
        int pgPerOrb = Object.PayTableDictionary[orbType];

        if (orbType == M3_SpecialOrbType.Fish && MetaControllers.Instance.Get<BoostersController>(MetaResourceType.DoubleFlies).GetObject().Selected)
        {
            pgPerOrb *= 2;
        }

        this.Collect(pgPerOrb);
    }

    public void Collect(int value)
    {
        Object.CollectedPowerGold.Value += value;
    }

    public void ApplyCollectedPowerGold()
    {
        var currentStage = this.GetCurrentUnlockedStage();
        var currentStage_Order = currentStage?.Order;
        
        Object.LastClaimedPowerGold = MetaControllers.Instance.PowerGold.Count();
        
        // Example: capacity 100, 80 already held and 30 collected adds 20 and sets Overflow to 10;
        // with 15 collected, 15 is added and Overflow is 0.
        if (Object.LastClaimedPowerGold + Object.CollectedPowerGold.Value > Object.MaxCapacity)
        {
            MetaControllers.Instance.PowerGold.Add(Object.MaxCapacity - Object.LastClaimedPowerGold);
            Object.Overflow = Object.LastClaimedPowerGold + Object.CollectedPowerGold.Value - Object.MaxCapacity;
        }
        else
        {
            MetaControllers.Instance.PowerGold.Add(Object.CollectedPowerGold.Value);
            Object.Overflow = 0;
        }

        Object.LostPowerGold = 0;
        
        // The progress bar animates only when something was collected.
        if (Object.CollectedPowerGold.Value > 0)
        {
            Object.AnimateProgressBar = true;
        }
    }

    [CanBeNull]
    public MetaPiggyBankStage GetCurrentUnlockedStage()
    {
        int currentCapacity = MetaControllers.Instance.PowerGold.Count();

        // Scans from the highest capacity down: with stages 50, 100 and 200 and 120 power gold,
        // the 100 stage is returned; below 50, null.
        for (int i = Object.Stages.Count - 1; i >= 0; i--)
        {
            var stage = Object.Stages[i];
            
            if (currentCapacity >= stage.PowerGoldCapacity)
            {
                return stage;
            }
        }

        return null;
    }
    
    [CanBeNull]
    public MetaPiggyBankStage GetStageToUnlock()
    {
        int currentCapacity = MetaControllers.Instance.PowerGold.Count();

        // First stage not yet reached: with 120 power gold, the 200 stage; null once every stage
        // is reached.
        foreach (var stage in Object.Stages)
        {
            if (currentCapacity < stage.PowerGoldCapacity)
            {
                return stage;
            }
        }

        return null;
    }
    
    private void SetTimer()
    {
        Timer = new RepeatableTimer
        {
            CycleDuration = Object.Duration,
            Interval = 1,
            Repeatable = true
        };

        // Saved bounds are restored only when both start and finish are present.
        if (Object.StartTime.HasValue)
        {
            if (Object.FinishTime.HasValue)
            {
                Timer.StartTime = Object.StartTime.Value;
                Timer.FinishTime = Object.FinishTime.Value;
            }
        }

        Timer.OnCycleCompleted()
            .Subscribe(_ =>
        {
            this.ResetProgress();
        }).AddTo(this);

        Timer.Start();
    }

    private void ResetProgress()
    {
        // Stores the new cycle bounds so a restart resumes the same cycle.
        Object.StartTime = Timer.StartTime;
        Object.FinishTime = Timer.FinishTime;
        MetaControllers.Instance.PowerGold.Reset();
        MetaManager.RequestSaveIfHasInstance();
    }

    
    public float GetNormProgress()
    {
        // Fraction of the highest stage's capacity, e.g. 50 of 200 gives 0.25.
        return MetaControllers.Instance.PowerGold.Count() / (float) Object.Stages.Last().PowerGoldCapacity;
    }
    
    public float GetPrevNormProgress()
    {
        return Object.LastClaimedPowerGold / (float) Object.Stages.Last().PowerGoldCapacity;
    }
    
    private void Claim()
    {
        MetaControllers.Instance.PowerGold.Reset();
        Object.LostPowerGold = 0;
        Object.CollectedPowerGold.Value = 0;
        Object.Overflow = 0;
        Timer.ForceReset();
    }

    public void TryPurchase()
    {
        var stage = this.GetCurrentUnlockedStage();

        if (stage == null)
        {
            return;
        }
        
        // Only the first success triggers the claim; other purchase states are ignored.
        ProductsController.Instance.PurchaseAsObservable(stage)
        .Where(state => state == PurchaseState.Succeeded)
        .Take(1)
        .Subscribe(state => 
        {
            this.HandlePurchaseResult(stage);
        });
    }
    
    private void HandlePurchaseResult(MetaPiggyBankStage stage)
    {
        this.Claim();
    }
    
    public List<MetaProduct> GetIAPs()
    {
        return Object.Stages.Select(iap => (MetaProduct)iap).ToList();
    }

    public bool IsStageUnlocked(MetaPiggyBankStage stage)
    {
        int currentCapacity = MetaControllers.Instance.PowerGold.Count();

        return stage.PowerGoldCapacity <= currentCapacity;
    }

    public void OnWindowOpened()
    {
        Object.DisplayCount++;
    }
}
