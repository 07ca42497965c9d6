/*
 * Android helpers: the static constructor caches the current activity, its window and its decor
 * view once, and HideNavigationUI uses the view to set system UI visibility flags on API level 19
 * and above. Off Android the cached objects stay null, and both methods return before touching
 * Java.
 */
using System;
using UnityEngine;

public class UnityPlayerAndroid
{
    [Flags] private enum SystemUIFlag { HideNavigation = 2, FullScreen = 4, LayoutStable = 256, LayoutHideNavigation = 512, LayoutFullScreen = 1024, Immersive = 2048, ImmersiveSticky = 4096 }
    
    static int sdkVersion = -1;
    static AndroidJavaObject _activity;
    static AndroidJavaObject _window;
    static AndroidJavaObject _view;
    
    
    static UnityPlayerAndroid()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            _activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            _window = _activity.Call<AndroidJavaObject>("getWindow");
            _view   = _window.Call<AndroidJavaObject>("getDecorView");
        }
    }
    

    public static void HideNavigationUI()
    {       
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        
        if (GetSdkVersion() < 19)
        {
            return;
        }
        

        // Android views must be touched on the UI thread, so the call is posted through
        // runOnUiThread and may run after this method returns.
        _activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                    if (_view != null)
                    {
                        Debug.Log("setSystemUiVisibility");
                        _view.Call("setSystemUiVisibility", 0x1806);
                    }
            })
        );
    }
    
    
    public static int GetSdkVersion()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return -1;
        }
        
        if (sdkVersion == -1)
        {
            var os = SystemInfo.operatingSystem;
            var apiIndex = os.IndexOf("API-");
            
            // Takes the two characters after the first "API-" in the OS string, so "... API-28
            // ..." gives 28, and caches the number in sdkVersion.
            sdkVersion = int.Parse(os.Substring(apiIndex + 4, 2));
        }
        
        return sdkVersion;
    }
}
