// Stand-in for VoxelBusters Cross Platform Native Plugins' NPBinding: the entry to the native services the game calls
// (local notifications, native dialogs).
using VoxelBusters.NativePlugins;

public static class NPBinding
{
	static readonly NotificationService s_notificationService = new NotificationService();
	static readonly NativeUI s_ui = new NativeUI();

	public static NotificationService NotificationService { get { return s_notificationService; } }
	public static NativeUI UI { get { return s_ui; } }
}
