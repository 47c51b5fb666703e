/*
 * Forwards button clicks to the controller registered for the resource's type, and passes a fake
 * added value when a MetaResourceFakeView sits on the same object.
 */
using UnityEngine;
using AM.MetaSystem;
using MetaModel;
using UnityEngine.UI;
using UniRx;

public class MetaResourceInteractView : MetaView<MetaResource>
{
    [SerializeField] private Button m_button;

    protected override void OnInitialize()
    {
        m_button.OnClickAsObservable().Subscribe(OnButtonClicked).AddTo(this);
    }

    protected virtual void NotifyInteraction()
    {
        var res = GetObject();
        // Clicks are ignored until a resource is bound and the controllers are initialized.
        if (res == null || !MetaControllers.Initialized)
            return;

        var resFakeView = GetComponent<MetaResourceFakeView>();
        MetaControllers.Instance.Get(res.Type).OnInteract(resFakeView?.AddedValue);
    }

    private void OnButtonClicked(Unit _)
    {
        NotifyInteraction();
    }
}
