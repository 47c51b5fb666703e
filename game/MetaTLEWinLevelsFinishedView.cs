/*
 * Toggles two groups of objects by whether the event's first level path is finished. When the
 * event is inactive both groups are hidden. When there is no path, both are left as they were.
 */
using AM.MetaSystem;
using UnityEngine;
using System.Linq;
using Utils;

public class MetaTLEWinLevelsFinishedView : MetaView<MetaTLEWinterEvent>
{
    [SerializeField]
    private GameObject[] m_finished;

    [SerializeField]
    private GameObject[] m_notFinished;

    protected override void OnChanged()
    {
        MetaTLEWinterEvent tle = GetObject<MetaTLEWinterEvent>();
        if (tle == null)
            return;

        if (!tle.Active)
        {
            m_finished.SetActive(false);
            m_notFinished.SetActive(false);
            return;
        }
        
        var levelPath = tle.Path.FirstOrDefault();
        if (levelPath == null)
            return;
        
        m_finished.SetActive(levelPath.IsFinished);
        m_notFinished.SetActive(!levelPath.IsFinished);
    }
}
