/*
 * Fills the shop prize window with purchased content and plays a purchase sound when it opens. A
 * ShopPrizeWindowContext supplies a product whose counts are scaled by RewardMultiplier and whose
 * modifiers add bonus content to a second container. A ShopProductContentWindowContext supplies
 * content entries with per-entry multipliers. The main container shrinks when it holds more than
 * six entries.
 */
using System.Linq;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_ShopPrize.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_ShopPrize.unity")]
public class MetaWindow_ShopPrize : LandaBexWindow
{
	[Header("Shop prize properties")]
	[SerializeField]
	private AudioSample m_purchaseSound;

	[SerializeField]
	private MetaContainer m_objectsContainer;
	
	[SerializeField]
	private MetaContainer m_bonusObjectsContainer;

	public override void OnWindowOpened()
	{
		AudioManager.PlayOnce(m_purchaseSound);
	}

	protected override void Start()
	{
		base.Start();

		if (context is ShopPrizeWindowContext ctx)
		{
			if (ctx.RewardMultiplier != 1)
			{
				// Each content entry is rebuilt as a link whose Count is its value times the
				// multiplier, e.g. 5 at multiplier 3 becomes 15.
				var links = ctx.Product.Content.Select(c => MetaLinkHelpers.CreateSingleMetaLink(c, MetaProperties.Count, (c.Value * ctx.RewardMultiplier))).ToList();
				
				m_objectsContainer.Add( links, false );
			}
			else
			{
				m_objectsContainer.Add(ctx.Product.Content);
			}

			if (m_objectsContainer.Contents.Count > 6)
			{
				// Shrinks uniformly by a tenth per entry above six: 8 entries give a scale of 0.8
				// on x and y, with z set to 0.
				m_objectsContainer.transform.localScale = new Vector3(1 - (m_objectsContainer.Contents.Count - 6) / 10f, 1 - (m_objectsContainer.Contents.Count - 6) / 10f);
			}
			
			if (ctx.Product.Modifiers != null && m_bonusObjectsContainer != null)
			{
				m_bonusObjectsContainer.Add(ctx.Product.Modifiers.SelectMany(m => m.BonusProductContents).ToList());
			}
			
		}

		if (context is ShopProductContentWindowContext ctx2)
		{
			// Multipliers are applied only when their array matches the content one for one;
			// otherwise the content is added unchanged.
			if (ctx2.Multipliers != null && ctx2.Multipliers.Length == ctx2.ProductContent.Length)
			{
				var links = new System.Collections.Generic.List<MetaLink>();
				for(int i = 0; i < ctx2.ProductContent.Length; ++i)
				{
					Debug.Log(ctx2.ProductContent[i]);
					Debug.Log(ctx2.Multipliers[i]);
					// Entries that are null or have a multiplier of zero or less are left out.
					if (ctx2.ProductContent[i] != null && ctx2.Multipliers[i] > 0)
						links.Add(MetaLinkHelpers.CreateSingleMetaLink(ctx2.ProductContent[i], MetaProperties.Count, (ctx2.ProductContent[i].Value * ctx2.Multipliers[i])));
				}
				m_objectsContainer.Add( links, false );
			}
			else
			{
				m_objectsContainer.Add(ctx2.ProductContent);
			}

		}
		
		if (m_objectsContainer?.Contents?.Count > 6)
			{
				m_objectsContainer.transform.localScale = new Vector3(1 - (m_objectsContainer.Contents.Count - 6) / 10f, 1 - (m_objectsContainer.Contents.Count - 6) / 10f);
			}
	}
}
