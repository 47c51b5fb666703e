/*
 * Shows a level path. It toggles GameObject groups by the path's type and lock state, and hands
 * the path's current level to the nested level view. The type groups and the level view are
 * refreshed when the shown object changes, and the finished and unfinished groups on any change.
 */
using AM.MetaSystem;
using UnityEngine;
using Utils;

public class MetaLevelPathView : MetaView<MetaLevelPath>
{
    [SerializeField] private MetaMatch3LevelView m_LevelView;

    [Space(10)]
    [SerializeField] private GameObject[] m_FinishedGroup;
    [SerializeField] private GameObject[] m_UnfinishedGroup;

    [Space(10)]
    [Header("Level Path Type:")]
    [SerializeField] private GameObject[] m_MainGroup;
    [SerializeField] private GameObject[] m_DragonGroup;
    [SerializeField] private GameObject[] m_ChallengeGroup;
    [SerializeField] private GameObject[] m_winterEventGroup;

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    protected override void OnObjectChanged()
    {
        var meta = GetObject();

        // The Main, Dragon and Challenge groups are hidden while the path is locked; the winter
        // event group depends only on the type.
        m_MainGroup.SetActive(!meta.Locked && meta.PathType == MetaLevelPathType.Main);
        m_DragonGroup.SetActive(!meta.Locked && meta.PathType == MetaLevelPathType.Dragon);
        m_ChallengeGroup.SetActive(!meta.Locked && meta.PathType == MetaLevelPathType.Challenge);
        m_winterEventGroup.SetActive(meta.PathType == MetaLevelPathType.WinterEvent);

        // CurrLevel is null once the path is finished, so the level view then receives null.
        m_LevelView.SetMetaViewObject(meta.CurrLevel);
    }

    protected override void OnChanged()
    {
        var meta = GetObject();

        m_FinishedGroup.SetActive(!meta.Locked && meta.IsFinished);
        m_UnfinishedGroup.SetActive(!meta.Locked && !meta.IsFinished);
    }
}
