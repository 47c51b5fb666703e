/*
 * Base controller for power-ups such as boosters and tools. On initialization, a locked power-up
 * is tied to the finished flag of the level before its unlock level, and it unlocks when that
 * level finishes or if it has already finished. A single static subject, created by the first call
 * to OnAnyPowerUpInteract, carries interaction events from every subclass.
 */
using System;
using AM.MetaSystem;
using MetaModel;
using UniRx;
using UnityEngine;

public abstract class PowerUpsController : ResourceController
{
    /// <summary>
    /// Shared by all power-up controllers. Subclasses use ?. to publish, so events are dropped
    /// until someone has called OnAnyPowerUpInteract.
    /// </summary>
    protected static Subject<MetaPowerUp> m_onPowerUpInteract;

    public override void Initialize(MetaResource resource)
    {
        base.Initialize(resource);
        SetUnlockDependency();
    }

    public static IObservable<MetaPowerUp> OnAnyPowerUpInteract()
    {
        return m_onPowerUpInteract ?? (m_onPowerUpInteract = new Subject<MetaPowerUp>());
    }

    public MetaPowerUp GetObject()
    {
        return m_resource as MetaPowerUp;
    }

    private void SetUnlockDependency()
    {
        var powerUp = GetObject();
        // Unlocked power-ups register no dependency.
        if (powerUp == null || !powerUp.Locked)
            return;
        int levelIndex = powerUp.UnlockOnLevel - 2; // -1 for zero-indexing and -1 for dependent behavior
        // Example: UnlockOnLevel 5 gives index 3, so finishing the main path level at index 3
        // unlocks it. A value below 2 is reported as misconfigured.
        if (levelIndex >= 0)
        {
            var unlockLevel = MetaLevelPath.MainPath.Levels[levelIndex];
            MetaDispatcher.AddObjectPropertyDependency(unlockLevel, MetaProperties.Finished, Unlock);
            // Covers the case where the level was finished before this controller was created.
            if (unlockLevel.Finished && powerUp.Locked)
                Unlock();
        }
        else
            Debug.LogError($"Miss-configured power-up:{powerUp.name}");
    }

    private void Unlock()
    {
        var powerUp = GetObject();
        if (powerUp == null)
            return;
        
        powerUp.Locked = false;

        // The same index as in SetUnlockDependency, so the registered dependency is removed after
        // the first unlock.
        var levelIndex = powerUp.UnlockOnLevel - 2; // -1 for zero-indexing and -1 for dependent behavior
        if (levelIndex >= 0)
        {
            var unlockLevel = MetaLevelPath.MainPath.Levels[levelIndex];

            MetaDispatcher.RemObjectPropertyDependency(unlockLevel, MetaProperties.Finished, Unlock);
        }
    }

    public void Deselect()
    {
        var pu = GetObject();
        if (pu == null)
            return;

        pu.Selected = false;
    }

    /// <summary>
    /// Clears selection and the ever-used and ever-selected flags, so the power-up looks new.
    /// </summary>
    public void CheatSetNotUsed()
    {
        var pu = GetObject();
        if (pu == null)
            return;

        pu.Selected = false;
        pu.EverUsed = false;
        pu.EverSelected = false;
    }
}
