namespace SelbeTia.Models.DB
{
	/// <summary>
	/// Marks a row object of the SelbeTia database, created, saved and removed through
	/// IDataAccessObjectExtensionMethods.
	/// </summary>
	public interface IDataAccessObject
	{
	}
}
