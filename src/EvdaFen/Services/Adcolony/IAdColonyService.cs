/*
 * Wraps an ad video service. It is initialized with an app version, an app id and zones, and then
 * checks availability, reads reward amounts, and shows videos or reward videos per zone. Events
 * report start, finish, reward result and availability changes.
 */
namespace EvdaFen.Services.Adcolony
{
    public interface IAdColonyService
    {
        event AdColony.VideoStartedDelegate VideoStarted;
        event AdColony.VideoFinishedDelegate VideoFinished;
        event AdColony.V4VCResultDelegate V4VCResult;
        event AdColony.AdAvailabilityChangeDelegate AdAvailabilityChanged;

        /// <summary>
        /// zoneIds is params, so zones can be listed inline or passed as an array.
        /// </summary>
        void Init(string appVersion, string appId, params string[] zoneIds);
        void SetCustomID(string customId);
        string GetCustomID();
        bool IsVideoAvailable(string zoneId);
        bool IsV4VCAvailable(string zoneId);
        string GetDeviceID();
        int GetV4VCAmount(string zoneId);
        string GetV4VCName(string zoneId);
        bool ShowVideoAd(string zoneId);
        bool ShowV4VC(bool popupResult, string zoneId);
        void OfferV4VC(bool popupResult, string zoneId);
        string StatusForZone(string zoneId);
    }
}
