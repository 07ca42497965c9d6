/*
 * Cancelled and Failed are negative, at -1 and -2; the other states run from 0 to 4.
 */
namespace EvdaFen.Net.FileDownloader
{
    public enum States
    {
        Idle = 0,
        Start = 1,
        Connecting = 2,
        Downloading = 3,
        Complete = 4,
        Cancelled = -1,
        Failed = -2,
    }
}
