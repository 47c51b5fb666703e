/*
 * Shows the assisting dragon's portrait and name; the portrait is set only when the dragon has a
 * selected skin, and each UI field may be absent.
 */
using AM.LazySystem;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UnityEngine;

public class MetaDragonExploreView : MonoBehaviour
{
    [SerializeField] private LazyImage m_dragonImage;
    [SerializeField] private TextMeshProUGUI m_dragonName;

    public void UpdateAssistingDragon(MetaNPCDragon assistingDragon)
    {
        if (assistingDragon.SelectedSkin != null && m_dragonImage != null)
        {
            m_dragonImage.sprite = assistingDragon.SelectedSkin.PortraitIcon;
        }
        if (m_dragonName != null)
        {
            m_dragonName.text = assistingDragon.ObjectName;
        }
    }
}
