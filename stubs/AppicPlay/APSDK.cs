// Stand-in for the AppicPlay SDK's AppicPlay.APSDK (ads and payments), not rebuilt: a plain SDK whose calls answer
// through its events on later frames of the frame loop, one step a frame. After init: a rewarded video is always ready
// and plays to its end (presented, completed, then closed through its skip event, the only close it has); a splash shows
// and is dismissed; an interstitial is ready once loaded and is used up by showing it; banners are kept by slot. A
// payment is unpaid (PayFailed) unless a test's own call sets PaymentsSucceed; checkOrder answers from the orders paid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AppicPlay
{
	public static class APSDK
	{
		public enum BANNER_SIZE
		{
		}

		public static event Action<string> splashPresentSuccess;
		public static event Action<string, string> splashPresentFail;
		public static event Action<string> splashADClick;
		public static event Action<string> splashADDismiss;
		public static event Action<string> interstitialADLoadSuccess;
		public static event Action<string, string> interstitialADLoadFail;
		public static event Action<string> interstitialADClick;
		public static event Action<string> interstitialADPresent;
		public static event Action<string, string> interstitialShowFail;
		public static event Action<string> interstitialADDismiss;
		public static event Action rewardVideoADPresentSuccess;
		public static event Action<string> rewardVideoADPresentFail;
		public static event Action rewardVideoADPresentComplete;
		public static event Action rewardVideoADPresentSkip;
		public static event Action<string> bannerLoadComplete;
		public static event Action<string, string> bannerLoadFailed;
		public static event Action<string> bannerPresentScreen;
		public static event Action<string> bannerPresentScreenDismissed;
		public static event Action<string, string> PaySuccess;
		public static event Action<string, string, int, string> PayFailed;
		public static event Action<string> CheckOrderFailed;
		public static event Action<string> CheckResultOrderCompleted;
		public static event Action<string> CheckResultOrderNotCompleted;
		public static event Action<string> CheckResultOrderCompletedAndHasAlreadyCheckedBefore;

		const string kNotInitialized = "SDK not initialized";
		const int kPaymentDeclined = 1;

		static bool s_initialized;
		static bool s_videoPlaying;
		static readonly HashSet<string> s_loadedInterstitials = new HashSet<string>();
		static readonly Dictionary<string, bool> s_banners = new Dictionary<string, bool>();
		// order id -> paid, and the paid orders a check has already reported completed
		static readonly Dictionary<string, bool> s_orders = new Dictionary<string, bool>();
		static readonly HashSet<string> s_checked = new HashSet<string>();

		/// <summary>Stand-in only: whether the store takes payment. False (unpaid: every payment fails) until a test sets it.</summary>
		public static bool PaymentsSucceed { get; set; }

		/// <summary>Stand-in only: back to a fresh SDK (not initialized, nothing loaded or playing, no orders, unpaid).
		/// Its events keep their subscribers.</summary>
		public static void Reset()
		{
			s_initialized = false;
			s_videoPlaying = false;
			s_loadedInterstitials.Clear();
			s_banners.Clear();
			s_orders.Clear();
			s_checked.Clear();
			PaymentsSucceed = false;
		}

		public static void init(string appInfo)
		{
			s_initialized = true;
			Debug.Log("[APSDK] init " + appInfo);
		}

		public static bool isRewardVideoADAvaliable() { return s_initialized && !s_videoPlaying; }

		public static void showRewardVideoAD()
		{
			if (!isRewardVideoADAvaliable()) { Later(() => rewardVideoADPresentFail?.Invoke(s_initialized ? "A video is playing" : kNotInitialized)); return; }
			s_videoPlaying = true;
			Later(() => rewardVideoADPresentSuccess?.Invoke(),
				() => rewardVideoADPresentComplete?.Invoke(),
				() => { s_videoPlaying = false; rewardVideoADPresentSkip?.Invoke(); });
		}

		public static void showSplash(string slotId)
		{
			if (!s_initialized) { Later(() => splashPresentFail?.Invoke(slotId, kNotInitialized)); return; }
			Later(() => splashPresentSuccess?.Invoke(slotId), () => splashADDismiss?.Invoke(slotId));
		}

		public static bool isInterstitialAvaliable(string slotId) { return slotId != null && s_loadedInterstitials.Contains(slotId); }

		public static void loadInterstitial(string slotId)
		{
			if (!s_initialized || string.IsNullOrWhiteSpace(slotId)) { Later(() => interstitialADLoadFail?.Invoke(slotId, s_initialized ? "No slot id" : kNotInitialized)); return; }
			Later(() => { s_loadedInterstitials.Add(slotId); interstitialADLoadSuccess?.Invoke(slotId); });
		}

		public static void showInterstitial(string slotId)
		{
			if (!isInterstitialAvaliable(slotId)) { Later(() => interstitialShowFail?.Invoke(slotId, "Not loaded")); return; }
			s_loadedInterstitials.Remove(slotId);
			Later(() => interstitialADPresent?.Invoke(slotId), () => interstitialADDismiss?.Invoke(slotId));
		}

		public static void loadAndPresentBanner(string slotId, BANNER_SIZE bannerSize, int x, int y)
		{
			if (!s_initialized || string.IsNullOrWhiteSpace(slotId)) { Later(() => bannerLoadFailed?.Invoke(slotId, s_initialized ? "No slot id" : kNotInitialized)); return; }
			Later(() => { s_banners[slotId] = true; bannerLoadComplete?.Invoke(slotId); }, () => bannerPresentScreen?.Invoke(slotId));
		}

		public static void showBanner(string slotId) { if (slotId != null && s_banners.ContainsKey(slotId)) s_banners[slotId] = true; }
		public static void hideBanner(string slotId) { if (slotId != null && s_banners.ContainsKey(slotId)) s_banners[slotId] = false; }

		public static void removeAndDestroyBanner(string slotId)
		{
			if (slotId == null || !s_banners.Remove(slotId)) return;
			Later(() => bannerPresentScreenDismissed?.Invoke(slotId));
		}

		public static void startWebViewActivity(string url) { Debug.Log("[APSDK] web view " + url); }
		public static void startWebViewActivity(string url, string title) { Debug.Log("[APSDK] web view " + title + ": " + url); }

		public static void pay(string iapId, string orderId)
		{
			bool paid = s_initialized && PaymentsSucceed;
			s_orders[orderId ?? ""] = paid;
			Later(() =>
			{
				if (paid) PaySuccess?.Invoke(iapId, orderId);
				else PayFailed?.Invoke(iapId, orderId, kPaymentDeclined, s_initialized ? "Payment declined" : kNotInitialized);
			});
		}

		public static void checkOrder(string orderId)
		{
			Later(() =>
			{
				if (orderId == null || !s_orders.TryGetValue(orderId, out var paid)) CheckOrderFailed?.Invoke(orderId);
				else if (!paid) CheckResultOrderNotCompleted?.Invoke(orderId);
				else if (!s_checked.Add(orderId)) CheckResultOrderCompletedAndHasAlreadyCheckedBefore?.Invoke(orderId);
				else CheckResultOrderCompleted?.Invoke(orderId);
			});
		}

		// Runs the steps on the following frames, one a frame.
		static void Later(params Action[] steps) { Step(steps, 0); }
		static void Step(Action[] steps, int i)
		{
			if (i >= steps.Length) return;
			EngineLoop.Post(() => { steps[i](); Step(steps, i + 1); });
		}
	}
}
