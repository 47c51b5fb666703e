/*
 * Supplies a product from an ordered list, clamping the position to the last entry. The count is
 * fixed at 0, so the first entry is returned.
 */
using UnityEngine;

using AM.MetaSystem;

public class MetaExtraMovesProductProvider : MetaContextObjectProvider
{
	[SerializeField]
	private LazyMetaObject[] m_productListInLostInSeriesOrder;

	public override MetaObject MetaObject
	{
		get
		{
			int powerGoldGenerationSavedTimesCount = 0;

			return m_productListInLostInSeriesOrder[
				powerGoldGenerationSavedTimesCount < m_productListInLostInSeriesOrder.Length ?
				powerGoldGenerationSavedTimesCount : m_productListInLostInSeriesOrder.Length - 1
			].MetaObject;	
		}
	}
}
