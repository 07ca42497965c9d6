/*
 * Enums for per-item progress, per-file extraction, the overall update process and the error
 * category of bundle updates.
 */
namespace EvdaFen.WebService
{
    public enum ProgressState
    {
        Idle,
        Queued,
        Downloading,
        Extracting,
        Moving,
        Complete,
        Error
    }

    public enum BundleFileExtractionState
    {
        Idle,
        Queued,
        Extracting,
        Extracted,
        Moving,
        Moved,
        Complete,
        Error
    }

    public enum BundleUpdateProgressState
    {
        Idle,
        Checking,
        Verifying,
        Processing,
        Downloading,
        Extracting,
        UpdateComplete,
        CheckComplete,
        SetupComplete,
        Error
    }

    /// <summary>
    /// None is explicitly 0, so an unset error type reads as no error; the others follow as 1 to 3.
    /// </summary>
    public enum BundleErrorType
    {
        None = 0,
        InternetConnection,
        NotEnoughDiskSpace,
        Unknown
    }
}
