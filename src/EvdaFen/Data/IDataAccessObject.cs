namespace EvdaFen.Data
{
    /// <summary>
    /// Marks a row object that the shared connection or unit of work creates, saves and removes
    /// (see IDataAccessObjectExtensionMethods).
    /// </summary>
    public interface IDataAccessObject
    {
    }
}
