using System;
using UnityEngine;

/// <summary>
/// Vungle video ads. This platform has no Vungle network: initialising finishes at once, a load
/// finds no ad, and no ad is ever played (so the finish callback never runs).
/// </summary>
public class VungleService
{
    private Action _adFinished;

    public string AppId { get; private set; }
    public string[] PlacementIds { get; private set; }
    public bool IsAdReady { get; private set; }
    public bool IsPaused { get; private set; }

    public void Init(string appId, string[] placementIds, Action initialized)
    {
        AppId = appId;
        PlacementIds = placementIds;
        Debug.Log("Vungle: no Vungle network on this platform");
        if (initialized != null)
            initialized();
    }

    public void OnAdFinish(Action adFinished)
    {
        _adFinished = adFinished;
    }

    public void LoadAd()
    {
        IsAdReady = false;
    }

    public void OnPause()
    {
        IsPaused = true;
    }

    public void OnResume()
    {
        IsPaused = false;
    }
}
