/*
 * Names two HTTP request methods, GET and POST; Get is 0, the default.
 */
namespace EvdaFen.Net
{
    public enum HttpRequestMethod
    {
        Get,
        Post
    }
}
