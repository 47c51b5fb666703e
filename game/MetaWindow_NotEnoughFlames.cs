/*
 * Offers a way forward when flames run short. The explore button closes every open window, then
 * opens the content-finished notice if the main level path is finished, or otherwise the level
 * explore window for its current level.
 */
using UnityEngine;
using UnityEngine.UI;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using LandaBex;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_NotEnoughFlames.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_NotEnoughFlames.unity")]
public class MetaWindow_NotEnoughFlames : LandaBexWindow
{
    [Header("Not enough flames properties")]
    [SerializeField] private Button m_levelExploreButton;

    public override void OnWindowOpened()
    {
        m_levelExploreButton?.onClick.AddListener(OnExploreClick);
    }

    void OnExploreClick()
    {
        WindowManager.Instance.CloseAllWindows(true);
        if (MetaLevelPath.MainPath.IsFinished)
        {
            WindowManager.Instance.OpenWindow<MetaWindow_ContentFinishedInformation>();
        }
        else
        {
            WindowManager.Instance.OpenWindow<MetaWindow_LevelExplore>(MetaLevelPath.MainPath.CurrLevel);
        }
    }

}
