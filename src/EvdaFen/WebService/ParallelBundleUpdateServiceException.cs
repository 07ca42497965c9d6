/*
 * Exception type that only passes a caller-supplied message to System.Exception.
 */
namespace EvdaFen.WebService
{
    public class ParallelBundleUpdateServiceException : System.Exception
    {
        public ParallelBundleUpdateServiceException(string message)
            : base(message)
        {
        }
    }
}
