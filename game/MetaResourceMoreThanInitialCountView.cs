/*
 * Activates its group while the resource's count is above its initial count, for example 6 of 5.
 */
using UnityEngine;
using AM.MetaSystem;
using MetaModel;
using Utils;

public class MetaResourceMoreThanInitialCountView : MetaView<MetaResource>
{
	[SerializeField] public GameObject[] m_moreThanInitialGroup;

	protected override void OnChanged()
	{
		base.OnChanged();

		var resource = GetObject();
		Helpers.SetActive(m_moreThanInitialGroup, resource.Count > resource.InitialCount);
	}
}
