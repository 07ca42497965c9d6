using UnityEngine;

namespace EvdaFen.Services.Tapjoy
{
    /// <summary>
    /// The Tapjoy offer wall. This platform has no Tapjoy network, so the service never connects.
    /// </summary>
    public class TapjoyService
    {
        public string AppId { get; private set; }
        public bool IsConnected { get; private set; }

        public void Connect(string appId)
        {
            AppId = appId;
            IsConnected = false;
            Debug.Log("Tapjoy: no Tapjoy network on this platform");
        }
    }
}
