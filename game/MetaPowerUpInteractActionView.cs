/*
 * Fires one of two UnityEvents whenever any power-up is interacted with, chosen by whether that
 * power-up is now selected.
 */
using AM.MetaSystem;
using MetaModel;
using UniRx;
using UnityEngine;
using UnityEngine.Events;

public class MetaPowerUpInteractActionView : MetaView
{
    [SerializeField] UnityEvent m_onSelected;
    [SerializeField] UnityEvent m_onDeselected;
    public override bool AcceptsObject(MetaObject value)
    {
        return true;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        // If the controllers are not ready, no subscription is made and the events never fire.
        if (!MetaControllers.Initialized)
        {
            return;
        }

        PowerUpsController.OnAnyPowerUpInteract().Subscribe(OnInteract).AddTo(this);
    }

    private void OnInteract(MetaPowerUp powerUp)
    {
        // The check reads the interacted power-up, not any object bound to this view.
        if (powerUp.Selected)
        {
            m_onSelected.Invoke();
        }
        else
        {
            m_onDeselected.Invoke();
        }
    }
}
