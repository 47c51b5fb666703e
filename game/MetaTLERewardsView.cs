/*
 * On object change, assigns each stage reward to the MetaContext at the same index; rewards beyond
 * the end of the array are skipped.
 */
using AM.MetaSystem;

public class MetaTLERewardsView : MetaView<MetaTLEWinLevels>
{
	[UnityEngine.SerializeField] private MetaContext[] m_productContext;

	
	protected override void OnObjectChanged()
	{
		var obj = GetObject();

		if (obj == null || m_productContext == null)
		{
			return;
		}
		
		for (var i = 0; i < obj.StageRewards.Length; i++)
		{
			if (m_productContext.Length > i)
			{
				m_productContext[i].SetObject(obj.StageRewards[i]);
			}
		}
	}
}
