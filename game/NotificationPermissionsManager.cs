/*
 * Singleton that holds the in-game notification setting in PlayerPrefs and checks the Android
 * system setting through the platform helper. It exposes a loading flag for scene loading. Its
 * initialization waits for the meta, time and locale systems, then starts every
 * NotificationPermissionCheckpoint meta object; those checkpoints set the loading flag and consult
 * AreNotificationsEnabled.
 */
using System.Collections;
using AM;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.SceneSystem;
using AM.WindowSystem;
using UnityEngine;
using Platform = AM.Android.Platform;

public sealed class NotificationPermissionsManager : Singleton<NotificationPermissionsManager>, ISceneLoadingElement
{
    #region Constants

    private const string kNotificationsEnabled = "LANDABEX_NOTIFICATION_MANAGER_ENABLED_NOTIFICATIONS";
    private const string kNotificationsAsked = "LANDABEX_NOTIFICATION_MANAGER_ASKED";
    /// <summary>
    /// With the key absent, the in-game setting reads as enabled.
    /// </summary>
    private const int kNotificationsEnabledDefaultValue = 1;

    #endregion

    #region Fields

    private bool m_isLoading;

    #endregion

    #region Properties
    public bool AreNotificationsEnabledInGame
    {
        // Any stored value above zero counts as enabled; the setter stores 1 or 0 and saves
        // PlayerPrefs at once.
        get { return PlayerPrefs.GetInt(kNotificationsEnabled, kNotificationsEnabledDefaultValue) > 0; }
        set
        {
            PlayerPrefs.SetInt(kNotificationsEnabled, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public bool AskedForPermissions
    {
        get
        {
            return true;
        }
        private set 
        {
            if (value)
                PlayerPrefs.SetInt(kNotificationsAsked, 1);
            else
                PlayerPrefs.DeleteKey(kNotificationsAsked);
            PlayerPrefs.Save();
        }
    }

    public bool IsLoading()
    {
        return m_isLoading;
    }

    /// <summary>
    /// Static so that checkpoints can call it without holding an instance; it does nothing before
    /// the singleton exists.
    /// </summary>
    public static void SetLoading(bool active)
    {
        if (!NotificationPermissionsManager.Instantiated)
            return;
        NotificationPermissionsManager.EarlyInstance.m_isLoading = active;
    } 

    public bool AreNotificationsEnabled()
    {
        // Both switches must be on: the player's in-game toggle and the OS permission.
        return AreNotificationsEnabledInGame &&
                AreNotificationsEnabledInSystem();
    }
    #endregion

    #region Initialization

    protected override IEnumerator OnInitialize()
    {
        //Wait until MetaManager is initialized -> to properly load saved values!
        while (AM.Singleton<MetaManager>.Instantiated == false)
            yield return null;

        yield return MetaManager.WaitUntilInitialized();

        // The loading flag stays raised while waiting for the time manager and locale system.
        SetLoading(true);

        yield return MetaTimeManager.WaitUntilInitialized();

        while (AM.Singleton<AM.LocaleSystem.LocaleSystem>.Initialized == false)
            yield return null;

        SetLoading(false);

        //Initialize all checkpoints (they will wait for events.)
        NotificationPermissionCheckpoint[] checkpoints = Meta.Instance.FindObjects<NotificationPermissionCheckpoint>();
        
        // All checkpoints share one try, so an exception stops the remaining ones. It is logged,
        // and base initialization still runs.
        try
        {
            foreach (var checkpoint in checkpoints)
                checkpoint.Initialize();
        }
        catch (System.Exception e)
        {
            DevelopmentBase<Development>.LogError("Uncaught exception during notification permission checkpoint initialization.");
            Debug.LogException(e);
        }
        
        yield return base.OnInitialize();
    }
    public bool AreNotificationsEnabledInSystem()
    {
        return Platform.AreNotificationsEnabled();
    }
    public void OpenSettings()
    {
        Platform.OpenSettings();
    }

    public void RegisterForNotifications()
    {
        // Records the request before asking the native plugin to register badge and alert
        // notification types.
        AskedForPermissions = true;
        NPBinding.NotificationService.RegisterNotificationTypes(VoxelBusters.NativePlugins.NotificationType.Badge | VoxelBusters.NativePlugins.NotificationType.Alert);
    }

    public VoxelBusters.NativePlugins.NotificationType RegisteredTypes()
    {
        return NPBinding.NotificationService.EnabledNotificationTypes();
    }
    #endregion
}
