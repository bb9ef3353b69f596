/*
 * Holds two static wrappers. Flurry calls the Android FlurryAgent Java class through
 * AndroidJavaClass. VendorID reads a vendor ID from native iOS code and gives an empty string on
 * other platforms.
 */
using UnityEngine;
using System.Runtime.InteropServices;


public static class Flurry
{
	private const bool UNITY_AMAZON = false;
	
	private static AndroidJavaClass flurryClass;
	private static AndroidJavaObject currentActivity = null;

	/// <summary>
	/// flurryClass is null until Initialize runs, so this and the other calls need Initialize
	/// first.
	/// </summary>
	public static void LogEvent(string eventMessage)
	{
		flurryClass.CallStatic("logEvent", eventMessage);
	}
	
	public static void SetUserID(string userID)
	{
		flurryClass.CallStatic("setUserId", userID);
	}
	
	/// <summary>
	/// Gets the current activity from UnityPlayer, opens a session with it and the app key, then
	/// sets the user ID to DataSecurity.DeviceID.
	/// </summary>
	public static void Initialize ()
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		
		flurryClass = new AndroidJavaClass("com.flurry.android.FlurryAgent");
		
		string flurryAppKey = "YOUR_FLURRY_API_KEY";
				
		flurryClass.CallStatic("onStartSession", currentActivity, flurryAppKey);
		SetUserID(DataSecurity.DeviceID);
	}
	
	public static void EndSession()
	{
		flurryClass.CallStatic("onEndSession", currentActivity);
	}
}


public static class VendorID
{
	
    #region iOS Methods
    [DllImport ("__Internal")]
    private static extern string _getVendorID(); 
    [DllImport ("__Internal")]
    private static extern string _fryVendorID();
 
    #endregion
    /// <summary>
    /// Only on iOS is the native _getVendorID called; elsewhere the result is an empty string.
    /// </summary>
    public static string GetVendorID()
    {
        switch (Application.platform)
        {
        case RuntimePlatform.IPhonePlayer:
        {
            return _getVendorID();
		}
		default:
		{
			return string.Empty;
		}
        }

    }
    public static void FryVendorID()
    {
        switch (Application.platform)
        {
        case RuntimePlatform.IPhonePlayer:
        {
            break;
		}
		default:
		{
			break;
		}
        }

    }
}
