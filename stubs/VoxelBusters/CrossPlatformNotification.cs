// Stand-in for VoxelBusters Cross Platform Native Plugins' CrossPlatformNotification and eNotificationRepeatInterval:
// a local notification as the game fills it in.
using System;
using System.Collections;

namespace VoxelBusters.NativePlugins
{
	public enum eNotificationRepeatInterval
	{
		NONE
	}

	public class CrossPlatformNotification
	{
		public string AlertBody { get; set; }
		public DateTime FireDate { get; set; }
		public eNotificationRepeatInterval RepeatInterval { get; set; }
		public IDictionary UserInfo { get; set; }
		public iOSSpecificProperties iOSProperties { get; set; }
		public AndroidSpecificProperties AndroidProperties { get; set; }

		public class iOSSpecificProperties
		{
		}

		public class AndroidSpecificProperties
		{
			public string ContentTitle { get; set; }
			public string TickerText { get; set; }
			public string Tag { get; set; }
			public string LargeIcon { get; set; }
		}
	}
}
