using System.IO;
using UnityEngine;

/// <summary>
/// Paths of the application's own files.
/// </summary>
public static class FileUtils
{
	/// <summary>
	/// The absolute path of a file given relative to the application's data folder.
	/// </summary>
	public static string AppDirAbsolutePath(string relativePath)
	{
		return Path.Combine(Application.persistentDataPath, relativePath);
	}
}
