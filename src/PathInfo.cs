public class PathInfo
{
    public enum PathType
    {
        File,
        Directory,
    }

    public PathInfo(string path)
    {
        FullPath = path;

        // Only backslash is treated as a separator, so a path using forward slashes comes back
        // whole as the file name.
        string[] names = path.Split('\\');

        // Only file name (no '\\'), directory otherwise.
        FileNameWithExt = names[names.Length - 1];
        string[] fileparts = FileNameWithExt.Split('.');

        // A name with any dot counts as a file, so "a.b" is a file and "folder" is a directory
        // even if it exists on disk as something else.
        Type = (fileparts.Length) > 1 ? PathType.File : PathType.Directory;

        // Text before the first dot, so "scene.backup.xml" gives "scene".
        FileNameNoExt = fileparts[0];

        // Return if we don't have anything.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        // Remove the file name to get the pure directory path.
        Directory = path.Substring(0, path.Length - FileNameWithExt.Length);

        // Text after the last dot, lowercased, so "Shop.XML" gives "xml"; a directory gets its
        // whole last segment here.
        Extension = fileparts[fileparts.Length - 1].ToLower();
    }

    /// <summary>
    /// Get or set the current load path.
    /// If the given path is treated as a directory (no extension), its parent is stored.
    /// Otherwise the path is stored directly.
    /// </summary>
    public static string LOAD_PATH
    {
        get
        {
            return UnityEngine.PlayerPrefs.GetString("LOAD_PATH");
        }
        set
        {
            // Get only the directory path
            PathInfo filePath = new PathInfo(value);
            if (filePath.Type == PathType.Directory)
            {
                // A directory-typed value is replaced by its parent, so setting "C:\a\b" stores
                // "C:\a".
                value = filePath.StepBack(1);
            }

            UnityEngine.Debug.Log("Load path set to: " + value);
            UnityEngine.PlayerPrefs.SetString("LOAD_PATH", value);
        }
    }

    /// <summary>
    /// Get or set the direct path of the last save.
    /// If the given path is treated as a directory (no extension), its parent is stored.
    /// Otherwise the path is stored directly.
    /// </summary>
    public static string SAVE_PATH
    {
        get
        {
            string savePath = UnityEngine.PlayerPrefs.GetString("SAVE_PATH");
            // Falls back to the load path while no save path has been stored, so a first save
            // lands in the load folder.
            return !string.IsNullOrEmpty(savePath) ? savePath : LOAD_PATH;
        }
        set
        {
            // Get only the directory path
            PathInfo filePath = new PathInfo(value);
            if (filePath.Type == PathType.Directory)
            {
                value = filePath.StepBack(1);
            }

            UnityEngine.Debug.Log("Save path set to: " + value);
            UnityEngine.PlayerPrefs.SetString("SAVE_PATH", value);
        }
    }

    /// <summary>
    /// Full path of the given path.
    /// </summary>
    public string FullPath { get; private set; }

    /// <summary>
    /// File name with its ext.
    /// </summary>
    public string FileNameWithExt { get; private set; }

    /// <summary>
    /// File name without its ext.
    /// </summary>
    public string FileNameNoExt { get; private set; }

    /// <summary>
    /// Directory part of the path.
    /// </summary>
    public string Directory { get; private set; }

    /// <summary>
    /// Extension of the file.
    /// </summary>
    public string Extension { get; private set; }

    /// <summary>
    /// Is this a file or directory?
    /// </summary>
    public PathType Type { get; private set; }

    /// <summary>
    /// Step back the given path.
    /// </summary>
    /// <param name="step">Step back how many times.</param>
    /// <returns>Parent directory path.</returns>
    public string StepBack(int step = 1)
    {
        string path = FullPath;
        for (int i = 0; i < step; i++)
        {
            // Throws when a parent is needed past the root, since GetParent then returns null.
            path = System.IO.Directory.GetParent(path).FullName;
        }

        return path;
    }
}
