/*
 * Points a child context at the first content entry of the offer's first product. With no products
 * it is left unchanged; a product with no content sets it to null.
 */
using AM.MetaSystem;
using System.Linq;
using UnityEngine;

public class MetaExtraMovesProductContentView : MetaView<MetaExtraMovesAd>
{
	[SerializeField] private MetaContext m_productContentContext;

	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();
		var obj = GetObject();

		if(obj != null && m_productContentContext != null)
		{
			var desiredProduct = obj.Products.FirstOrDefault();
			if(desiredProduct != null)
			{
				var desiredContent = desiredProduct.Content.FirstOrDefault();
				m_productContentContext.SetObject(desiredContent);
			}
		}
	}
}
