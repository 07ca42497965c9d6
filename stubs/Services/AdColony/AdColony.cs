// Stand-in for the AdColony SDK's callback delegate types (the game's IAdColonyService declares its events with them).
namespace AdColony
{
    public delegate void VideoStartedDelegate();
    public delegate void VideoFinishedDelegate(bool adShown);
    public delegate void V4VCResultDelegate(bool success, string name, int amount);
    public delegate void AdAvailabilityChangeDelegate(bool available, string zoneId);
}
