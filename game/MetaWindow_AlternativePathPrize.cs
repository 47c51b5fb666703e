/*
 * Shows a quest-group prize window and, when a dragon parent is assigned, loads a dragon preview
 * wearing the prize skin. The context is either a MetaLevelPath, whose prize and predefined dragon
 * are used, or a SingleSkinContext, whose skin product is used to find a dragon through
 * MetaManager. ShowDragon stores the dragon in m_dragon. After closing, StartClosingSequence reads
 * it to open the dragon presentation for a path, or to select the skin when AutoSelect is set.
 */
using System.Collections;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using LazyUtils;
using MetaModel;
using UnityEngine;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_AlternativePathPrize.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_AlternativePathPrize.unity")]
public class MetaWindow_AlternativePathPrize : MetaWindow_QuestGroupPrize
{
	public struct SingleSkinContext
	{
		public readonly MetaProduct DragonSkin;	
		public readonly bool AutoSelect;

		public SingleSkinContext(MetaProduct dragonSkin, bool autoSelect)
		{
			DragonSkin = dragonSkin;
			AutoSelect = autoSelect;
		}
	}
	
	[Header("Skin")]
	[SerializeField]
	private GameObject m_dragonParent;

	private AutoLazyPrefabInstance m_dragonInstance;
	private MetaNPCDragon m_dragon;
	
	public override void OnWindowOpened()
	{
		ShowPrizes();
		// Without a parent the dragon is never loaded, so m_dragon stays null and closing does
		// nothing beyond closing the window.
		if (!m_dragonParent)
		{
			return;
		}

		StartCoroutine(ShowDragon());

	}

	public override void OnWindowClosing()
	{
		m_dragonInstance?.Release();
	}

	private IEnumerator ShowDragon()
	{
		MetaNPCSkin skin = null;

		if (context is MetaLevelPath path)
		{
			skin = GetSkinFrom(path.Prize);
			// The predefined dragon is kept even if no skin is found, so closing still opens the
			// presentation for this path.
			m_dragon = (MetaNPCDragon)path.PredefinedDragon;
		}
		else if (context is SingleSkinContext skinContext)
		{
			skin = GetSkinFrom(skinContext.DragonSkin);
			if (Singleton<MetaManager>.Initialized)
			{
				// Picks the first dragon whose skin list contains the skin; the lookup is skipped
				// while MetaManager is not initialized.
				m_dragon = Singleton<MetaManager>.Instance.FindObjects<MetaNPCDragon>().FirstOrDefault(d => d.Skins.Contains(skin));
			}	
		}
		
		if (m_dragon == null || skin == null)
		{
			yield break;
		}

		yield return m_dragonInstance = new AutoLazyPrefabInstance(m_dragon.PreviewPrefab, m_dragonParent.transform);

		var dragonPreview = m_dragonInstance.Instance.GetComponent<MetaNPCSkinPreviewView>();
		if (dragonPreview == null)
		{
			yield break;
		}

		// Automatic refresh is turned off and one frame passes before the skin is set explicitly.
		dragonPreview.AutoRefresh = false;
		yield return null;
		dragonPreview.SetSkin(skin);
	}

	private MetaNPCSkin GetSkinFrom(MetaProduct product)
	{
		if (product == null)
		{
			return null;
		}

		// The skin is the first content entry whose value object is a MetaNPCSkin; the result is
		// null if the product has none.
		var skinContent = product.Content.FirstOrDefault(p => p.ValueObject is MetaNPCSkin);
		if (skinContent == null)
		{
			return null;
		}

		return skinContent.ValueObject as MetaNPCSkin;
	}

	protected override MetaProduct GetPrize()
	{
		// Only a level path yields a prize; any other context, including SingleSkinContext, gives
		// null.
		if (context is MetaLevelPath path)
		{
			if (path == null || path.Prize == null)
			{
				return null;
			}
			
			return path.Prize;
		}
		else
		{
			return null;
		}
	}

	protected override IEnumerator StartClosingSequence()
	{
		yield return new WaitForSeconds(m_closeDelay);
		
		CloseWindow();
		
		if (m_dragon == null)
		{
			yield break;
		}
		
		if (context is MetaLevelPath)
		{				
			Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_DragonPresentation>(new NPCSkinSelectionContext(m_dragon, false));
		}
		else if (context is SingleSkinContext skinContext && skinContext.AutoSelect)
		{
			m_dragon.SelectedSkin = GetSkinFrom(skinContext.DragonSkin);
		}
	}
}
