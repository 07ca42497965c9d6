using UnityEngine;

/// <summary>
/// AppLovin ads. This platform has no AppLovin network, so no ad is ever ready.
/// </summary>
public class AppLovinService
{
    public AppLovinService(bool verboseLogging)
    {
        VerboseLogging = verboseLogging;
        Debug.Log("AppLovin: no AppLovin network on this platform");
    }

    public bool VerboseLogging { get; private set; }
}
