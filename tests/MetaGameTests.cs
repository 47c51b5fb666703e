using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using AppicPlay;
using MetaModel;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The meta game as its start scene holds it for the quest, decoration, dragon, shop, daily reward, lottery and
	/// producer jobs: build scene 0 "Start" holds the 014 Meta prefab (its resources bucket on the game's data, the
	/// save reader and writer, and the controllers it carries: MetaControllers, ProductsController, ProducersController
	/// and the DailyRewardController meta component). Windows are opened through the WindowManager; the prefabs a job's
	/// windows need are assembled by the tests with their real components.
	/// </summary>
	public abstract class MetaGameTest : EngineTest
	{
		public const string MetaResourcesPath = "Assets/Resources/Meta";

		readonly string m_previousPing = Environment.GetEnvironmentVariable(InternetManager.PingAddressesProperty);

		protected MetaGameTest()
		{
			Billing.Reset();
			// The connection test pings this machine.
			Environment.SetEnvironmentVariable(InternetManager.PingAddressesProperty, "127.0.0.1");
			SceneManager.SetBuildScenes("Start");
			SceneManager.SetSceneBuilder("Start", BuildStartScene);
			EngineLoop.Reset();
		}

		public override void Dispose()
		{
			var exceptions = EngineLoop.ExceptionCount;
			var log = Log();
			SceneManager.SetSceneBuilder("Start", null);
			Billing.Reset();
			APSDK.PaymentsSucceed = false;
			base.Dispose();
			Resources.Clear();
			Environment.SetEnvironmentVariable(InternetManager.PingAddressesProperty, m_previousPing);
			if (m_adsHub)
			{
				APSDK.Reset();
				ClearAdsHandlers();
			}
			// The game's scripts and coroutines raised nothing along the way.
			Assert.True(exceptions == 0, exceptions + " exceptions" + log);
		}


		protected static void BuildStartScene()
		{
			var meta = new GameObject("Meta");
			meta.SetActive(false);
			Set(meta.AddComponent<MetaResourcesBucket>(), "{\"m_resourcesPath\": \"" + MetaResourcesPath + "\"}");
			meta.AddComponent<MetaLocalSaveReader>();
			meta.AddComponent<MetaLocalSaveWriter>();
			meta.AddComponent<Meta>();
			meta.SetActive(true);
			// Woken after the Meta they wait for (a controller waking first would make a Meta of its own).
			Child<DailyRewardController>(meta, "DailyRewardController");
			new GameObject("MetaControllers").AddComponent<MetaControllers>();
			new GameObject("ProductsController").AddComponent<ProductsController>();
			new GameObject("ProducersController").AddComponent<ProducersController>();
		}

		/// <summary>The meta data loaded, its controllers ready, and the window manager.</summary>
		protected static void StartMeta()
		{
			Assert.True(RunUntil(() => Meta.Initialized && MetaControllers.Initialized && ProductsController.Initialized
				&& ProducersController.Initialized && DailyRewardController.Initialized), Log());
			_ = WindowManager.EarlyInstance;
			Assert.True(RunUntil(() => WindowManager.Initialized));
		}

		/// <summary>A soft restart of the app: the start scene again, the meta data loaded from the save.</summary>
		protected static void Restart()
		{
			App.Restart("test", RestartMode.Soft);
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.None && Meta.Initialized && MetaControllers.Initialized
				&& ProductsController.Initialized && ProducersController.Initialized && DailyRewardController.Initialized), Log());
			_ = WindowManager.EarlyInstance;
			Assert.True(RunUntil(() => WindowManager.Initialized));
		}

		protected static T Find<T>(string metaID) where T : MetaObject
		{
			return Meta.Instance.FindObjects<T>().Single(o => o.MetaID == metaID);
		}

		protected static ResourceController Coins => MetaControllers.Instance.Coins;
		protected static ResourceController Flames => MetaControllers.Instance.Flames;

		protected static void Offset(TimeSpan offset)
		{
			MetaTimeManager.Instance.cheatOffset = offset;
			EngineLoop.Frame();
		}

		protected static T Open<T>(object context = null) where T : Window
		{
			var window = WindowManager.Instance.OpenWindow<T>(context);
			Assert.True(RunUntil(() => window.state == Window.State.Opened), Log());
			return window;
		}

		protected static T Opened<T>() where T : Window
		{
			Assert.True(RunUntil(() => WindowManager.Instance.GetOpenWindow<T>() != null && WindowManager.Instance.GetOpenWindow<T>().state == Window.State.Opened), typeof(T).Name + Log());
			return WindowManager.Instance.GetOpenWindow<T>();
		}

		protected static void Close(Window window)
		{
			WindowManager.Instance.CloseWindow(window);
			Assert.True(RunUntil(() => window.state == Window.State.Closed));
		}

		/// <summary>A player's tap on a button: fires only while it is active and interactable.</summary>
		protected static void Click(Button button)
		{
			button.OnPointerClick(null);
			EngineLoop.Frame();
		}

		protected static void RunSeconds(float seconds) { EngineLoop.RunFrames((int)Math.Ceiling(seconds / EngineLoop.FrameTime) + 1); }

		// ---- Prefabs (Unity's, not written): assembled with their real components.

		/// <summary>The prefab asset of window T, registered under its [StaticPrefab] path; its parts are added by the caller.</summary>
		protected static GameObject WindowPrefab<T>() where T : Window
		{
			var attribute = (StaticPrefabAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(StaticPrefabAttribute));
			return Resources.AddPrefab(ResourcesHelper.ToResourcePath(attribute.PrefabPath));
		}

		protected static T Child<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			return go.AddComponent<T>();
		}

		protected static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		/// <summary>A container whose views are made from the given prefabs (the first that accepts an object).</summary>
		protected static MetaContainer Container(GameObject parent, string name, params MetaContext[] prefabs)
		{
			var container = Child<MetaContainer>(parent, name);
			SetField(container, "m_prefabs", prefabs.Length > 0 ? prefabs : new[] { ContentPrefab() });
			return container;
		}

		/// <summary>The plain entry prefab of a list: a context showing any object.</summary>
		protected static MetaContext ContentPrefab()
		{
			var existing = Resources.Load<GameObject>("Tests/Content");
			if (existing) return existing.GetComponent<MetaContext>();
			return Resources.AddPrefab("Tests/Content").AddComponent<MetaContext>();
		}

		/// <summary>
		/// MetaWindow_Shop as its prefab holds it: the scrolled lists of bundles (with the free loot's producer), offers
		/// and coin packs (a product's view: its purchase button; a producer's: its button), the more-offers button and
		/// the scroll arrows.
		/// </summary>
		protected static void ShopPrefab()
		{
			var productView = Resources.AddPrefab("Tests/IAPProductView");
			var buy = Child<Button>(productView, "Buy");
			SetField(productView.AddComponent<MetaIAPProductPurchaseView>(), "m_purchaseButton", buy);
			var product = productView.GetComponent<MetaContext>();

			var prefab = WindowPrefab<MetaWindow_Shop>();
			var scroll = Child<ScrollRect>(prefab, "Scroll");
			var content = Child(scroll.gameObject, "Content");
			var bundles = Container(content, "Bundles", product, ProducerViewPrefab());
			var offers = Container(content, "Offers", ContentPrefab());
			var coins = Container(content, "Coins", product);
			var more = Child<Button>(prefab, "MoreOffers");
			var leftArrow = Child<Image>(prefab, "LeftArrow");
			var rightArrow = Child<Image>(prefab, "RightArrow");
			var left = Child<Button>(prefab, "Left");
			var right = Child<Button>(prefab, "Right");
			var shop = prefab.AddComponent<MetaWindow_Shop>();
			SetField(shop, "m_scrollRect", scroll);
			SetField(shop, "m_scrollContent", content.GetComponent<RectTransform>());
			SetField(shop, "m_metaBundlesContainer", bundles);
			SetField(shop, "m_metaOfferContainer", offers);
			SetField(shop, "m_metaCoinsContainer", coins);
			SetField(shop, "m_moreOffersButton", more);
			SetField(shop, "m_leftScrollArrow", leftArrow);
			SetField(shop, "m_rightScrollArrow", rightArrow);
			SetField(shop, "m_leftArrowButton", left);
			SetField(shop, "m_rightArrowButton", right);
			SetField(shop, "m_purchaseDisableButtons", new Button[0]);
		}

		static MetaContext ProducerViewPrefab()
		{
			var producerView = Resources.AddPrefab("Tests/ProducerView");
			var take = Child<Button>(producerView, "Take");
			SetField(producerView.AddComponent<MetaProducerView>(), "m_interactionButton", take);
			return producerView.GetComponent<MetaContext>();
		}

		/// <summary>MetaWindow_ShopPrize as its prefab holds it: the container of the prize's content.</summary>
		protected static void ShopPrizePrefab()
		{
			var prefab = WindowPrefab<MetaWindow_ShopPrize>();
			var objects = Container(prefab, "Objects");
			SetField(prefab.AddComponent<MetaWindow_ShopPrize>(), "m_objectsContainer", objects);
		}

		/// <summary>The ad SDK's hub as the start scene holds it; the SDK keeps only this hub's handlers.</summary>
		protected void AdsHub()
		{
			ClearAdsHandlers();
			m_adsHub = true;
			var config = ScriptableObject.CreateInstance<AppicConfig>();
			config.appInfo = "test";
			var go = new GameObject("AppicHub");
			go.SetActive(false);
			SetField(go.AddComponent<AppicHub>(), "appicConfig", config);
			go.SetActive(true);
			Assert.True(RunUntil(() => AppicHub.IsRewardVideoAvailable()));
		}

		bool m_adsHub;

		/// <summary>The SDK keeps no handlers of hubs gone with earlier worlds (each would hand on every ad event).</summary>
		static void ClearAdsHandlers()
		{
			foreach (var e in typeof(APSDK).GetEvents(BindingFlags.Public | BindingFlags.Static))
				typeof(APSDK).GetField(e.Name, BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
		}

		protected static void Set(UnityEngine.Object target, string json) { JsonUtility.FromJsonOverwrite(json, target); }

		protected static void SetField(object target, string name, object value) { FieldOf(target, name).SetValue(target, value); }

		protected static T GetField<T>(object target, string name) { return (T)FieldOf(target, name).GetValue(target); }

		static readonly List<string> s_log = new List<string>();
		static MetaGameTest() { Application.logMessageReceived += (m, st, t) => { if (t != LogType.Log) lock (s_log) s_log.Add(t + ": " + m); }; }
		protected static string Log() { lock (s_log) return "\n" + string.Join("\n", s_log.Skip(Math.Max(0, s_log.Count - 30))); }
	}
}
