/*
 * Implements the AdColony ad interface with no ad network behind it. Init only records the app id
 * and zone ids and logs a line. Availability queries return false or zero and show calls return
 * false. Only the custom id is actually stored and read back.
 */
using UnityEngine;

namespace EvdaFen.Services.Adcolony
{
    /// <summary>
    /// AdColony video ads. This platform has no AdColony network: no zone has a video or a
    /// reward, and showing one fails.
    /// </summary>
    public class AdColonyService : IAdColonyService
    {
        /// <summary>
        /// VideoStarted, VideoFinished and AdAvailabilityChanged are never raised here; only
        /// V4VCResult is.
        /// </summary>
        public event AdColony.VideoStartedDelegate VideoStarted;
        public event AdColony.VideoFinishedDelegate VideoFinished;
        public event AdColony.V4VCResultDelegate V4VCResult;
        public event AdColony.AdAvailabilityChangeDelegate AdAvailabilityChanged;

        private string _customId = string.Empty;

        public string AppId { get; private set; }
        public string[] ZoneIds { get; private set; }

        public void Init(string appVersion, string appId, params string[] zoneIds)
        {
            AppId = appId;
            ZoneIds = zoneIds;
            Debug.Log("AdColony: no AdColony network on this platform");
        }

        public void SetCustomID(string customId) { _customId = customId; }
        public string GetCustomID() { return _customId; }
        public bool IsVideoAvailable(string zoneId) { return false; }
        public bool IsV4VCAvailable(string zoneId) { return false; }
        /// <summary>
        /// The device id comes from EvdaFen.SystemInfo, not from an ad network.
        /// </summary>
        public string GetDeviceID() { return EvdaFen.SystemInfo.DeviceUniqueIdentifier; }
        public int GetV4VCAmount(string zoneId) { return 0; }
        public string GetV4VCName(string zoneId) { return string.Empty; }
        public bool ShowVideoAd(string zoneId) { return false; }
        public bool ShowV4VC(bool popupResult, string zoneId) { return false; }

        public void OfferV4VC(bool popupResult, string zoneId)
        {
            // Reports a declined reward at once: success false, the empty name from GetV4VCName,
            // and amount 0. With no subscriber, nothing happens.
            if (V4VCResult != null) V4VCResult(false, GetV4VCName(zoneId), 0);
        }

        /// <summary>
        /// Every zone reports the same status whatever its id.
        /// </summary>
        public string StatusForZone(string zoneId) { return "unknown"; }
    }
}
