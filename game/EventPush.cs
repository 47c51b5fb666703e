/*
 * Logs an event key and, on Android only, passes it to the current activity's pushEvent method
 * through the Unity player class.
 */
using UnityEngine;

public class EventPush
{
	private static AndroidJavaClass unityPlayer;
	
	public static void PushEvent(string key)
	{
	Debug.Log("event:"+key);
        if (Application.platform == RuntimePlatform.Android)
        {
            getCurrentActivity().Call("pushEvent", new object[1] { key });
        }
	}
	
	public static void PushEventAdjust(string token)
	{
	}
	
	private static AndroidJavaClass getUnityPlayer()
	{
		// The Java class handle is created on first use and then reused for every later event.
		if (unityPlayer == null)
		{
			unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");					
		}
		return unityPlayer;
	}

	private static AndroidJavaObject getCurrentActivity()
	{
		return getUnityPlayer().GetStatic<AndroidJavaObject>("currentActivity");
	}
}
