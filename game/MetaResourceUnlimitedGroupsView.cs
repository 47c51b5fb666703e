/*
 * Switches the active and inactive groups by whether the renewable resource has unlimited energy
 * turned on.
 */
using UnityEngine;
using AM.MetaSystem;
using MetaModel;
using Utils;

public class MetaResourceUnlimitedGroupsView : MetaView<MetaRenewableResource>
{
	[SerializeField] private GameObject[] m_infiniteLivesActiveGroup;
	[SerializeField] private GameObject[] m_infiniteLivesInactiveGroup;
	[SerializeField] private GameObject[] m_infiniteLivesActiveTurnOffOnlyGroup;

	protected override void OnChanged()
	{
		base.OnChanged();

		var resource = GetObject();
		if (resource == null)
		{
			return;
		}
		
		Helpers.SetActive(m_infiniteLivesActiveGroup, resource.UnlimitedEnergy);
		Helpers.SetActive(m_infiniteLivesInactiveGroup, !resource.UnlimitedEnergy);

		// The turn-off-only group is only deactivated here, while unlimited energy is on, and is
		// otherwise left alone.
		if (resource.UnlimitedEnergy)
		{
			Helpers.SetActive(m_infiniteLivesActiveTurnOffOnlyGroup, false);
		}
	}
}
