/*
 * A window that offers the power-up suggested for the current match-3 level, in buy or use mode
 * depending on its count. Opening binds the refill bundle to the product context and listens for a
 * completed purchase of it, which selects the power-up and closes the window. The use button also
 * selects it, unless it is a tool.
 */
using System;
using System.Linq;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using AM;
using AM.MetaSystem;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Purchases/MetaWindow_SuggestBooster.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Purchases/MetaWindow_SuggestBooster.unity")]
public class MetaWindow_SuggestBooster : LandaBexWindow
{
	public enum Mode { BUY = 0, USE }

	[Header("Power up purchase properties")]
	[SerializeField] private MetaContext m_productContext;

	[SerializeField] private Button m_useButton;

	[SerializeField, Space(10)] private GameObject[] m_buyGroup;
	[SerializeField] private GameObject[] m_useGroup;

	[SerializeField] private GameObject[] m_boosterGroup;
	[SerializeField] private GameObject[] m_toolGroup;

	private IDisposable m_purchaseDisposable = default;

	MetaPowerUp SuggestedPowerUp {
		get
        {
			// M3_Board opens this window with its Match3LevelContext; its level's suggestion is read then.
			var fromContext = context as MetaPowerUp ?? (context as Match3LevelContext)?.metaLevel?.SuggestedPowerUp;
			// Lookup order is the context as a MetaPowerUp, then the context level's suggestion,
			// then MetaMatch3Level.CurrentLevel's suggestion; the result is null when none exists.
			return fromContext ?? (MetaMatch3Level.CurrentLevel != null ? MetaMatch3Level.CurrentLevel.SuggestedPowerUp : null);
        }
	}

    protected override void Start()
    {
        base.Start();

		if(m_useButton != null)
        {
			m_useButton.onClick.AddListener(() =>
			{
				var currentLevel = MetaMatch3Level.CurrentLevel;
				
				var powerUp = SuggestedPowerUp;
				
				// Tools are never auto-selected here, and the flag is set on the current level's
				// suggestion rather than on the power-up resolved above.
				if(powerUp != null && powerUp as MetaTool == null && currentLevel != null)
                {
					currentLevel.SuggestedPowerUp.Selected = true;
				}

				CloseWindow();
			});
        }
    }

    public override void OnWindowOpening()
    {
        base.OnWindowOpening();

        var powerUp = SuggestedPowerUp;
        if (powerUp == null)
            return;

		if(m_productContext != null)
        {
			m_productContext.SetObject(powerUp.RefillBundle);

			m_purchaseDisposable = Singleton<ProductsController>.Instance.OnPurchaseAsObservable()
					.Where(msg => msg.Product == powerUp.RefillBundle && msg.State == PurchaseMessage.PurchaseState.Performed)
					.Subscribe(_ =>
					{
						if (powerUp != null && powerUp as MetaTool == null)
						{
							powerUp.Selected = true;
						}

						// The subscription disposes itself after the first matching purchase, so
						// one purchase closes the window only once.
						m_purchaseDisposable?.Dispose();
						CloseWindow();
					});
		}

		Utils.Helpers.SetActive(m_boosterGroup, !(powerUp is MetaTool));
		Utils.Helpers.SetActive(m_toolGroup, powerUp is MetaTool);

		// A count of zero or below shows the buy group; any positive count shows the use group.
		if (powerUp.Count <= 0)
		{
			Utils.Helpers.SetActive(m_useGroup, false);
			Utils.Helpers.SetActive(m_buyGroup, true);
		}
		else
        {
			Utils.Helpers.SetActive(m_buyGroup, false);
			Utils.Helpers.SetActive(m_useGroup, true);
        }
	}
}
