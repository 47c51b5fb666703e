/*
 * Starts and stops the bound power-up's tip timers in response to interactions with any power-up.
 */
using AM.MetaSystem;
using MetaModel;
using UniRx;
using UnityEngine;

public class MetaPowerUpTipView : MetaView<MetaPowerUp>
{
    [SerializeField] protected Timer m_unlockedTipTimer;
    [SerializeField] protected Timer m_lockedTipTimer;

    protected override void OnInitialize()
    {
        base.OnInitialize();
        MetaPowerUp metaPowerUp = GetObject();
        if (metaPowerUp == null)
        {
            return;
        }

        PowerUpsController.OnAnyPowerUpInteract().Subscribe(HandleTip).AddTo(this);
    }

    public void HandleTip(MetaPowerUp interacted)
    {
        MetaPowerUp metaPowerUp = GetObject();
        if (metaPowerUp == null)
        {
            return;
        }

        // Only an interaction with this power-up can start a tip; any other interaction stops both
        // timers.
        if (metaPowerUp == interacted)
        {
            // A locked power-up restarts the locked tip from the beginning, stopping it first if
            // it is running.
            if (metaPowerUp.Locked && m_lockedTipTimer != null)
            {
                if (m_lockedTipTimer.TimerWorking)
                    m_lockedTipTimer.StopTimer();
                m_lockedTipTimer.StartTimer();
            }
            else if (metaPowerUp.Count > 0 && m_unlockedTipTimer != null)
            {
                if (metaPowerUp.Selected)
                    m_unlockedTipTimer.StartTimer();
                else
                    m_unlockedTipTimer.StopTimer();
            }
        }
        else
        {
            // Either timer may be unassigned, so each one is checked before it is stopped.
            if (m_lockedTipTimer != null)
                m_lockedTipTimer.StopTimer();
            if (m_unlockedTipTimer != null)
                m_unlockedTipTimer.StopTimer();
        }
    }
}
