/*
 * Toggles three object groups from a level path's state. While the path is locked every group is
 * hidden. Otherwise the active group shows, plus exactly one of the complete or incomplete groups,
 * chosen by IsFinished.
 */
using UnityEngine;
using AM.MetaSystem;
using Utils;

public class MetaAlternativePathStateView : MetaView<MetaLevelPath>
{
    [SerializeField] GameObject[] m_pathCompleteGroup;
    [SerializeField] GameObject[] m_pathIncompleteGroup;
    [SerializeField] GameObject[] m_pathActiveGroup;

    protected override void OnChanged()
    {
        var path = GetObject();
        if(path == null)
            return;

        m_pathActiveGroup.SetActive(!path.Locked);
        m_pathCompleteGroup.SetActive(!path.Locked && path.IsFinished);
        m_pathIncompleteGroup.SetActive(!path.Locked && !path.IsFinished);
    }
}
