/*
 * Runs the meta game and the backend against an in-process PlayFab server, and checks sign-in,
 * cloud upload, account unlinking and how a sync settles a local save against a cloud one.
 * BackendTestBase resets the server, billing, resources and engine for each test and registers a
 * builder for the Sync scene. It also gives helpers that play the player's part: starting the meta
 * and backend, signing in, changing coins, editing the cloud metadata as another device would, and
 * clicking window buttons. Most helpers block through RunUntil, so each test reads as a row of
 * awaited states.
 */
using System;
using System.Linq;
using System.Reflection;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using UniRx;
using UniRx.Async;
using PlayFab;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The meta game as the Sync scene holds it (the Meta manager with its data bucket, save readers and writer) and the
	/// backend object as its prefab holds it (PlayfabAuthService, PlayfabCloudSaveService, then Backend).
	/// </summary>
	public abstract class BackendTestBase : EngineTest
	{
		/// <summary>
		/// Sync is made the only build scene with its builder before EngineLoop.Reset, so the reset
		/// loop builds the scene from these.
		/// </summary>
		protected BackendTestBase()
		{
			PlayFabServer.Reset();
			Billing.Reset();
			Resources.Clear();
			SceneManager.SetBuildScenes("Sync");
			SceneManager.SetSceneBuilder("Sync", BuildSyncScene);
			AddWindowPrefabs();
			EngineLoop.Reset();
		}

		const string WindowsPath = "Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/";

		/// <summary>The backend windows' prefabs, each with its buttons.</summary>
		static void AddWindowPrefabs()
		{
			WindowPrefab<MetaWindow_BackendSaveConflictResolution>("m_useLocalButton", "m_useOnlineButton");
			WindowPrefab<MetaWindow_BackendCloudSaveConfirmation>("m_confirmButton");
			WindowPrefab<MetaWindow_BackendRestartNotice>("m_continueButton");
			WindowPrefab<MetaWindow_BackendSaveSyncDisabled>();
		}

		static void WindowPrefab<T>(params string[] buttons) where T : Component
		{
			// Each named child gets a Button, and the window's private field of the same name is
			// pointed at it; names and children share indexes.
			var prefab = Resources.AddPrefab(WindowsPath + typeof(T).Name);
			var children = buttons.Select(name =>
			{
				var child = new GameObject(name);
				child.transform.SetParent(prefab.transform, false);
				return child;
			}).ToArray();
			var window = prefab.AddComponent<T>();
			for (int i = 0; i < buttons.Length; i++)
				typeof(T).GetField(buttons[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window, children[i].AddComponent<UnityEngine.UI.Button>());
		}

		/// <summary>Clicks a button of the open window of type T.</summary>
		protected static void Click<T>(string button) where T : Window
		{
			// A window that is found but has not reached Opened is not clicked yet.
			Assert.True(RunUntil(() => WindowManager.Initialized && WindowManager.Instance.GetOpenWindow<T>()?.state == Window.State.Opened));
			var window = WindowManager.Instance.GetOpenWindow<T>();
			((UnityEngine.UI.Button)typeof(T).GetField(button, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window)).onClick.Invoke();
		}

		/// <summary>The meta scene's screens: the map screen first, as the player sees it when the meta is idle.</summary>
		static void AddScreens()
		{
			var map = new GameObject("CanvasScreenMap");
			// The map stays inactive until the manager's prefab list is set, so nothing starts
			// with an empty list.
			map.SetActive(false);
			map.AddComponent<Canvas>();
			map.AddComponent<CanvasScreenHUDConfig>();
			map.AddComponent<CanvasScreenMap>();
			var go = new GameObject("Screens");
			go.SetActive(false);
			var manager = go.AddComponent<CanvasScreenManager>();
			// The prefab list is a private field of the generic base
			// ScreenManager<CanvasScreenManager>, so it is looked up on that type rather than on
			// the derived manager.
			typeof(AM.ScreenSystem.ScreenManager<CanvasScreenManager>).GetField("m_ScreenPrefabs", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(manager, new AM.ScreenSystem.Screen[] { map.GetComponent<CanvasScreenMap>() });
			go.SetActive(true);
		}

		/// <summary>Another install on this device: a fresh data folder, the game started anew; the server keeps its players.</summary>
		protected void NewInstall()
		{
			var path = System.IO.Path.Combine(DataPath, "second");
			System.IO.Directory.CreateDirectory(path);
			// Points the engine's data folder at the new path, so Reload and the reset start with
			// no prefs or saves from the first install.
			Environment.SetEnvironmentVariable("UNITY_DATA_PATH", path);
			PlayerPrefs.Reload();
			EngineLoop.Reset();
		}

		protected static void BuildSyncScene()
		{
			var go = new GameObject("Meta");
			// Kept inactive until the buckets, the converter, the readers, the writer and Meta are
			// all added in this order, so none of them starts without the others.
			go.SetActive(false);
			JsonUtility.FromJsonOverwrite("{\"m_resourcesPath\": \"Assets/Resources/Meta/Base\"}", go.AddComponent<MetaResourcesBucket>());
			JsonUtility.FromJsonOverwrite("{\"m_resourcesPath\": \"Assets/Resources/Meta/Services\"}", go.AddComponent<MetaResourcesBucket>());
			JsonUtility.FromJsonOverwrite("{\"m_resourcesPath\": \"Assets/Resources/Meta/Game\"}", go.AddComponent<MetaResourcesBucket>());
			go.AddComponent<MetaLegacyObjectsSaveConverter>();
			go.AddComponent<MetaLocalSaveReader>();
			go.AddComponent<MetaLegacySaveReader>();
			go.AddComponent<MetaLocalSaveWriter>();
			go.AddComponent<Meta>();
			go.SetActive(true);
			// These reads are kept only for their side effect of creating the singletons now.
			_ = SceneLoader.EarlyInstance;
			_ = MetaControllers.EarlyInstance;
			_ = ProductsController.EarlyInstance;
			AddScreens();
		}

		protected static Backend StartBackend()
		{
			var go = new GameObject("Backend");
			// Components are added in the order the prefab holds them.
			go.AddComponent<PlayfabAuthService>();
			go.AddComponent<PlayfabCloudSaveService>();
			go.AddComponent<Backend>();
			Assert.True(RunUntil(() => Backend.Initialized));
			return Backend.Instance;
		}

		protected static PlayfabAuthService Auth => (PlayfabAuthService)Backend.Instance.Auth;
		protected static PlayfabCloudSaveService CloudSave => (PlayfabCloudSaveService)Backend.Instance.CloudSave;

		/// <summary>Signs in with the device id and waits until the first sync has uploaded or found the cloud save.</summary>
		protected static void SignInAndSync()
		{
			Backend.Instance.RequestAuthentication(BackendAuthenticationProviders.DeviceId).Forget();
			// The wait also needs at least one successful sync and no sync still running, so
			// callers start from a synced cloud save.
			Assert.True(RunUntil(() => Auth.IsAuthenticated() && CloudSave.SyncSuccessCount > 0 && !Backend.Instance.IsSyncing));
		}

		protected static BackendSave.Metadata CloudMeta()
		{
			return BackendSave.Metadata.FromJSON(PlayFabServer.GetUserData(Auth.PlayfabID)["Save.Current.Metadata"]);
		}

		/// <summary>Another device of the player uploads: the cloud save's metadata as it wrote them.</summary>
		protected static void UploadFromAnotherDevice(Action<BackendSave.Metadata> edit)
		{
			var meta = CloudMeta();
			// As a device uploads it: the Base64 of its hash file's bytes, the text of a save's hash (64 hex characters).
			meta.file.hash = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(MetaLocalSaveWriter.CalculateHash(new System.IO.MemoryStream(Guid.NewGuid().ToByteArray()))));
			// An upload time a minute from now makes the cloud save newer than the local one.
			meta.timeData.uploadTime = MetaTimeManager.Instance.utcNow.AddMinutes(1).Ticks;
			edit(meta);
			bool done = false;
			PlayFabClientAPI.UpdateUserData(new PlayFab.ClientModels.UpdateUserDataRequest { Data = new System.Collections.Generic.Dictionary<string, string> { { "Save.Current.Metadata", meta.ToJSON() } } },
				r => done = true, e => throw new Exception(e.GenerateErrorReport()));
			Assert.True(RunUntil(() => done));
		}

		/// <summary>The player changes coins on this device, and the game saves.</summary>
		protected static void SetCoins(int count)
		{
			MetaControllers.Instance.Coins.GetObject().Count = count;
			Meta.Instance.RequestSave();
			// One frame lets the requested save be written to disk.
			EngineLoop.RunFrames(1);
		}

		/// <summary>The player's coins change (the game syncs on that), and the sync that follows has run.</summary>
		protected static void SetCoinsAndSync(int count)
		{
			// Attempts are counted rather than successes, so a failing sync still ends the wait.
			int attempts = CloudSave.SyncAttemptCount;
			SetCoins(count);
			Assert.True(RunUntil(() => CloudSave.SyncAttemptCount > attempts && !Backend.Instance.IsSyncing));
		}

		/// <summary>The player confirms the restart notice, the game restarts into the downloaded save.</summary>
		protected static void ContinueToRestart()
		{
			Click<MetaWindow_BackendRestartNotice>("m_continueButton");
			// A hard restart must begin and then finish with MetaControllers back before the
			// caller reads the restarted game.
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.Hard));
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.None && MetaControllers.Initialized));
		}

		protected static void StartMeta()
		{
			Assert.True(RunUntil(() => Meta.Initialized && MetaControllers.Initialized && ProductsController.Initialized));
		}

		public override void Dispose()
		{
			// The builder is cleared before the base disposal, and the server and billing are
			// reset after it.
			SceneManager.SetSceneBuilder("Sync", null);
			base.Dispose();
			PlayFabServer.Reset();
			Billing.Reset();
		}
	}

	public class BackendTests : BackendTestBase
	{
		[Fact]
		public void SignIn_UploadsTheLocalSave_AndANewInstallRestartsIntoIt()
		{
			StartMeta();
			var backend = StartBackend();
			// The meta starts with 500 coins, so adding 23 makes the 523 the upload should carry.
			MetaControllers.Instance.Coins.Add(23);
			Meta.Instance.RequestSave();
			EngineLoop.RunFrames(1);
			backend.RequestAuthentication(BackendAuthenticationProviders.DeviceId).Forget();
			var auth = (PlayfabAuthService)backend.Auth;
			Assert.True(RunUntil(() => auth.IsAuthenticated() && PlayFabServer.GetUserData(auth.PlayfabID)?.Count > 0 && !backend.IsSyncing));
			var data = PlayFabServer.GetUserData(auth.PlayfabID);
			var meta = BackendSave.Metadata.FromJSON(data["Save.Current.Metadata"]);
			Assert.Equal(523, meta.progress.coins);
			// The save's Base64 text is split over chunkCount keys, which are joined in index
			// order before decoding.
			var uploaded = Convert.FromBase64String(string.Concat(Enumerable.Range(0, meta.file.chunkCount).Select(i => data["Save.Current.EncodedData[" + i + "]"])));
			// The upload is the local save file byte for byte.
			Assert.Equal(System.IO.File.ReadAllBytes(MetaLocalSaveWriter.SaveFileCurrentPath), uploaded);

			NewInstall();
			StartMeta();
			// The fresh install has only the starting 500 until it takes the cloud save.
			Assert.Equal(500, MetaControllers.Instance.Coins.Count());
			backend = StartBackend();
			backend.RequestAuthentication(BackendAuthenticationProviders.DeviceId).Forget();
			Click<MetaWindow_BackendSaveConflictResolution>("m_useOnlineButton");
			Click<MetaWindow_BackendCloudSaveConfirmation>("m_confirmButton");
			ContinueToRestart();
			Assert.Equal(523, MetaControllers.Instance.Coins.Count());
		}

		[Fact]
		public void AutoLogin_SignsInToTheRememberedAccount_AndMakesNoAccountWithoutOne()
		{
			StartMeta();
			var backend = StartBackend();
			var auto = backend.Auth.Authenticate(BackendAuthenticationProviders.AutoLogin);
			// Without a remembered account, auto login returns false and leaves the backend not
			// authenticating.
			Assert.True(RunUntil(() => auto.GetAwaiter().IsCompleted));
			Assert.False(auto.Result);
			Assert.False(backend.IsAuthenticating);

			SignInAndSync();
			var account = Auth.PlayfabID;
			// After a soft restart the backend is started anew, and auto login finds the account
			// signed in before.
			App.Restart("test", RestartMode.Soft);
			Assert.True(RunUntil(() => App.RestartMode == RestartMode.None && MetaControllers.Initialized));
			backend = StartBackend();
			backend.RequestAuthentication(BackendAuthenticationProviders.AutoLogin).Forget();
			Assert.True(RunUntil(() => Auth.IsAuthenticated()));
			Assert.Equal(account, Auth.PlayfabID);
		}

		[Fact]
		public void FailedUnlink_EndsAuthenticating_SoALaterUnlinkGoesThrough()
		{
			StartMeta();
			var backend = StartBackend();
			SignInAndSync();
			// Unlinking the device id the player signed in with returns false.
			Assert.False(RunTask(backend.Auth.UnlinkAccount(BackendAuthenticationProviders.DeviceId)));

			// Resetting the server drops its sessions and players, so this unlink fails and must
			// still end the authenticating state.
			PlayFabServer.Reset();
			Assert.False(RunTask(backend.Auth.UnlinkAccount(BackendAuthenticationProviders.Facebook)));
			Assert.False(backend.IsSynchronizing());

			// The SDK's session comes back (the device's account made anew); the service's own sign-in still holds.
			var relogged = false;
			// The SDK's session is restored by signing in with the device id again, which creates
			// a new account on the reset server.
			PlayFabClientAPI.LoginWithCustomID(new PlayFab.ClientModels.LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier, CreateAccount = true }, r => relogged = true, null);
			Assert.True(RunUntil(() => relogged));
			var unlinked = 0;
			backend.OnAccountUnlink.Subscribe(_ => unlinked++);
			// This time the unlink goes through: OnAccountUnlink fires once, the service is signed
			// out and no persistent sync is counted.
			Assert.True(RunTask(backend.Auth.UnlinkAccount(BackendAuthenticationProviders.Facebook)));
			Assert.Equal(1, unlinked);
			Assert.False(Auth.IsAuthenticated());
			Assert.Equal(0, CloudSave.PersistentSyncSuccessCount);
		}

		/// <summary>
		/// Waits for the task on the engine loop, then reads its result.
		/// </summary>
		static bool RunTask(UniTask<bool> task)
		{
			Assert.True(RunUntil(() => task.GetAwaiter().IsCompleted));
			return task.Result;
		}
	}

	/// <summary>ResolveSaveConflict's rules, in their order, as a sync meets them.</summary>
	public class BackendConflictTests : BackendTestBase
	{
		public BackendConflictTests()
		{
			// Every test starts signed in, with 123 coins saved and synced to the cloud.
			StartMeta();
			StartBackend();
			SetCoins(123);
			SignInAndSync();
		}

		[Fact]
		public void LocalProgress_IsUploaded_WhileTheCloudHoldsTheLastSyncedSave()
		{
			SetCoinsAndSync(40);
			Assert.Equal(40, CloudMeta().progress.coins);
			// Two successes: the sync at sign-in and this one.
			Assert.Equal(2, CloudSave.PersistentSyncSuccessCount);
		}

		[Fact]
		public void AnotherDevicesProgress_IsDownloadedAfterANotice()
		{
			// Only the metadata claims 500 coins; the stored chunks still hold the 123-coin save,
			// which is what the download restores.
			UploadFromAnotherDevice(meta => meta.progress.coins = 500);
			SetCoins(40);
			ContinueToRestart();
			Assert.Equal(123, MetaControllers.Instance.Coins.Count());
		}

		[Fact]
		public void AnotherDevicesProgress_WithFewerPurchases_IsLeftToThePlayer()
		{
			// This device has made one purchase.
			MetaModel.MetaPreferences.Instance.IAPPurchaseCount = 1;
			UploadFromAnotherDevice(meta => meta.progress.level = 7);
			SetCoins(40);
			// Keeping the local save and confirming uploads it, so the cloud ends with 40.
			Click<MetaWindow_BackendSaveConflictResolution>("m_useLocalButton");
			Click<MetaWindow_BackendCloudSaveConfirmation>("m_confirmButton");
			Assert.True(RunUntil(() => !Backend.Instance.IsSyncing));
			Assert.Equal(40, CloudMeta().progress.coins);
		}

		[Fact]
		public void ForcedOverwrite_IsDownloaded_EvenWhenThisDeviceIsAhead()
		{
			MetaModel.MetaPreferences.Instance.IAPPurchaseCount = 3;
			UploadFromAnotherDevice(meta =>
			{
				// An upload time of zero would lose to this device, but the forced flag still
				// makes the sync download.
				meta.timeData.uploadTime = 0;
				meta.development.isForcedOverwrite = true;
			});
			SetCoins(900);
			ContinueToRestart();
			Assert.Equal(123, MetaControllers.Instance.Coins.Count());
		}

		[Fact]
		public void CloudSaveFromANewerVersion_DisablesSync_AndShowsTheNotice()
		{
			var version = Environment.GetEnvironmentVariable("UNITY_APP_VERSION");
			try
			{
				Environment.SetEnvironmentVariable("UNITY_APP_VERSION", "1.2.0300");
				var synced = CloudMeta();
				UploadFromAnotherDevice(meta =>
				{
					meta.player.appVersion = "1.2.0399";
					// The hash and upload time are copied from the synced save so that only the
					// app version differs from it.
					meta.file.hash = synced.file.hash;
					meta.timeData.uploadTime = synced.timeData.uploadTime;
				});
				SetCoinsAndSync(40);
				// With 1.2.0399 in the cloud the sync still uploads.
				Assert.Equal(40, CloudMeta().progress.coins);

				synced = CloudMeta();
				UploadFromAnotherDevice(meta =>
				{
					meta.player.appVersion = "1.2.0412";
					meta.file.hash = synced.file.hash;
					meta.timeData.uploadTime = synced.timeData.uploadTime;
				});
				SetCoinsAndSync(41);
				// With 1.2.0412 in the cloud the notice opens, TryToSync refuses, the cloud keeps
				// 40 and no restart begins.
				Assert.True(RunUntil(() => WindowManager.Instance.GetOpenWindow<MetaWindow_BackendSaveSyncDisabled>() != null));
				Assert.False(CloudSave.TryToSync("test"));
				Assert.Equal(40, CloudMeta().progress.coins);
				Assert.Equal(RestartMode.None, App.RestartMode);
			}
			finally
			{
				// Restores the version variable for later tests, even after a failed assert.
				Environment.SetEnvironmentVariable("UNITY_APP_VERSION", version);
			}
		}
	}
}
