/*
 * Gives the bound power-up a scale punch each time it is interacted with, using DOTween.
 */
using AM.MetaSystem;
using DG.Tweening;
using MetaModel;
using UniRx;
using UnityEngine;

public class MetaPowerUpInteractAnimatedView : MetaView<MetaPowerUp>
{
    [SerializeField] float m_duration = .75f;
    [SerializeField] Vector3 m_punch = new Vector3(.1f, .1f, 0f);
    [SerializeField] protected Transform m_bounceAnimRoot;

    protected override void OnInitialize()
    {
        base.OnInitialize();
        MetaPowerUp metaPowerUp = GetObject();
        if (metaPowerUp == null)
        {
            return;
        }

        // Interactions with other power-ups are filtered out.
        PowerUpsController.OnAnyPowerUpInteract().Where((pu) => pu == metaPowerUp).Subscribe(HandleAnimation)
            .AddTo(this);
    }

    private void HandleAnimation(MetaPowerUp obj)
    {
        // Any running tween is killed and the scale is reset to one, so repeated taps restart the
        // punch from normal size instead of stacking.
        m_bounceAnimRoot.DOKill(false);
        m_bounceAnimRoot.localScale = Vector3.one;
        // The punch vibrates 10 times over m_duration.
        m_bounceAnimRoot.DOPunchScale(m_punch, m_duration, 10);
    }
}
