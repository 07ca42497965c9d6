/*
 * Enums for a JSON request's status as it proceeds and for which kind of request it is.
 */
namespace EvdaFen.Net.Protocol
{
    public enum JsonRequestStatus
    {
        Idle,
        Initializing,
        Connecting,
        Downloading,
        Success,
        Failure
    }

    public enum JsonRequestType
    {
        Header,
        Request,
        Protocol
    }
}
