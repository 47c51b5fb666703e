/*
 * Debug button that starts the bound level through Explore with no cost, so no resource is charged
 * before play begins.
 */
using AM.MetaSystem;
using UnityEngine;
using UnityEngine.UI;

public class MetaMatch3LevelDebugExploreView : MetaView<MetaMatch3Level>
{
    [SerializeField] private Button m_exploreButton;
    
    protected override void OnInitialize()
    {
        base.OnInitialize();
        
        m_exploreButton?.onClick.AddListener(()=>OnExplore());
    }
    
    protected void OnExplore()
    {
        var metaLevel = GetObject();

        if (metaLevel == null)
        {
            return;
        }
        
        metaLevel.Explore(null);
    }
}
