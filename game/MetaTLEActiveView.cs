using UnityEngine;
using AM.MetaSystem;

using Utils;

using MetaModel;

public class MetaTLEActiveView : MetaView<MetaTLE>
{
    [SerializeField] GameObject[] m_active;
    [SerializeField] GameObject[] m_inActive;

    protected override void OnChanged()
    {
        var tle = GetObject();
        if(tle == null)
            return;

        var active = tle.Active;

        // Active shows only when the event is active and not in OffReady status.
        m_active.SetActive(active && tle.CurrentStatus != MetaTLE.Status.OffReady);
        // OffReady shows the inactive group, even if the event is still active.
        m_inActive.SetActive(!active || tle.CurrentStatus == MetaTLE.Status.OffReady);
    }
}
