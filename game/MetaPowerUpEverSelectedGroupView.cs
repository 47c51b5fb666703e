/*
 * Shows one group of objects if the power-up has ever been selected and the other group if it has
 * not, refreshed whenever the power-up changes.
 */
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using Utils;

public class MetaPowerUpEverSelectedGroupView : MetaView<MetaPowerUp>
{
    [SerializeField] GameObject[] m_everSelected;
    [SerializeField] GameObject[] m_neverSelected;

    protected override void OnChanged()
    {
        base.OnChanged();
        MetaPowerUp powerUp = GetObject();
        if (powerUp == null)
        {
            return;
        }

        // The two groups are always set to opposite states.
        m_everSelected.SetActive(powerUp.EverSelected);
        m_neverSelected.SetActive(!powerUp.EverSelected);
    }
}
