/*
 * Hides its parent object at night and restores it by day, remembering the parent's own active
 * state from when night began.
 */
using System;
using AM.MetaSystem;
using UniRx;
using Utils;

public class MetaBackgroundActiveView : MetaView
{
    private bool m_wasParentActive;
    private IDisposable m_disposable;

    protected override void OnInitialize()
    {
        if (!MetaBackgroundController.Instantiated)
        {
            return;
        }
        m_disposable = MetaBackgroundController.EarlyInstance.OnBackgroundChanged.Subscribe(OnBackgroundChanged).AddTo(this);
    }

    public override bool AcceptsObject(MetaObject value)
    {
        return true;
    }

    private void OnBackgroundChanged(MetaBackgroundController.Skies sky)
    {
        if (sky == MetaBackgroundController.Skies.Night)
        {
            var parent = transform.parent;
            m_wasParentActive = parent.gameObject.activeSelf;
            parent.SetActiveGameObject(false);
        }
        else
        {
            // A switch to Day with no earlier Night restores the default false, which hides the
            // parent.
            transform.parent.SetActiveGameObject(m_wasParentActive);
        }
    }

    public void Refresh()
    {
        // The old subscription is dropped before subscribing again, so the handler doesn't run
        // twice.
        m_disposable?.Dispose();
        OnInitialize();
    }
}
