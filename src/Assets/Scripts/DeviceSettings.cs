using UnityEngine;

// The device's own settings, read from the platform (the game's Android activity).
public static class DeviceSettings
{
	private static AndroidJavaClass s_activity;

	private static AndroidJavaClass Activity
	{
		get
		{
			if (s_activity == null)
			{
				s_activity = new AndroidJavaClass("com.unity3d.player.TrueColorActivity");
			}
			return s_activity;
		}
	}

	// The display language as a two letter code ("en", "ja", ...).
	public static string DisplayLanguage
	{
		get { return Activity.GetStatic<string>("mDisplayLanguage"); }
	}

	// The region of the number and date formats as a two letter code ("US", "GB", "KR", ...).
	public static string RegionFormat
	{
		get { return Activity.GetStatic<string>("mRegionFormat"); }
	}

	public static bool UseMetric
	{
		get { return Activity.GetStatic<bool>("mUseMetric"); }
	}

	public static bool CameraAvailable
	{
		get { return Activity.GetStatic<bool>("mCameraAvailable"); }
	}
}
