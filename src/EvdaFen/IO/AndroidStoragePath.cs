using System;
using System.IO;

namespace EvdaFen.IO
{
/// <summary>
/// Android implementation on paths to initialize/create folders and set file paths.
/// </summary>
internal class AndroidStoragePath : StoragePath
{
	// ================================
	#region Android Folder Member Variables
	// ================================
	/// <summary>
	/// A value indicating the android data path.
	/// </summary>
	private string _AndroidDataPath = string.Empty;
	#endregion
	#region Folder Member Variables
	// ================================
	/// <summary>
	/// Folder to place the StreamingAssets files.
	/// </summary>
	private const string StreamingAssets = "StreamingAssets";
	/// <summary>
	/// Folder to place the Cache files.
	/// </summary>
	private const string Cache = "Caches";
	/// <summary>
	/// Folder to place the Temp files.
	/// </summary>
	private const string Temp = "Temp";
	/// <summary>
	/// Where to place the StreamingAssets files.
	/// </summary>
	private string _StreamingAssetsPath;
	/// <summary>
	/// Where to place the Temp files.
	/// </summary>
	private string _TemporaryPath;	
	/// <summary>
	/// Where to place the Cache files.
	/// </summary>
	private string _CachePath;
	/// <summary>
	/// Where to place user files.
	/// </summary>
	private string _UserDocumentPath;
	/// <summary>
	/// Where to place secure files.
	/// </summary>
	private string _SecureDocumentPath;
	/// <summary>
	/// Where to the app path for the device.
	/// </summary>
	private string _ApplicationPath;
	/// <summary>
	/// Where to the app streaming assets path for the device.
	/// </summary>
	private string _ApplicationStreamingAssetsPath;
	#endregion
	#region Android Folder Overrides
	// ================================
	/// <summary>
	/// Where to place the StreamingAssets files.
	/// </summary>
	public override string StreamingAssetsPath
	{
		get
		{
			if(string.IsNullOrEmpty(_StreamingAssetsPath))
			{
				// Each lazy path is built once from SecureDocumentPath and cached; an empty result
				// is rebuilt on the next read.
				return _StreamingAssetsPath = System.IO.Path.Combine(this.SecureDocumentPath, StreamingAssets);
			}
			else
			{
				return _StreamingAssetsPath;
			}
		}
	}
	/// <summary>
	/// Where to place the Temp files.
	/// </summary>
	public override string TemporaryPath
	{
		get
		{
			if(string.IsNullOrEmpty(_TemporaryPath))
			{
				return _TemporaryPath = System.IO.Path.Combine(this.SecureDocumentPath, Temp);
			}
			else
			{
				return _TemporaryPath;
			}
		}
	}
	/// <summary>
	/// Where to place the Cache files.
	/// </summary>
	public override string CachePath
	{
		get
		{
			if(string.IsNullOrEmpty(_CachePath))
			{
				return _CachePath = System.IO.Path.Combine(this.SecureDocumentPath, Cache);
			}
			else
			{
				return _CachePath;
			}
		}
	}
	/// <summary>
	/// Where to place non-secure user files.
	/// </summary>
	public override string UserDocumentPath
	{
		get
		{
			if(string.IsNullOrEmpty(_UserDocumentPath))
			{
				// User files live in a visible folder under the data path, while secure files use
				// the dot-prefixed folder name.
				return _UserDocumentPath = System.IO.Path.Combine(AndroidDataPath, ApplicationDetails.FolderName);
			}
			else
			{
				return _UserDocumentPath;
			}
		}
	}
	/// <summary>
	/// Where to place secure files.
	/// </summary>
	public override string SecureDocumentPath
	{
		get
		{
			if(string.IsNullOrEmpty(_SecureDocumentPath))
			{
				return _SecureDocumentPath = AndroidApplicationDataPath;
			}
			else
			{
				return _SecureDocumentPath;
			}
		}
	}
	/// <summary>
	/// Path of the device application package.
	/// </summary>
	protected override string ApplicationPath
	{
		get
		{
			if(string.IsNullOrEmpty(_ApplicationPath))
			{
				return _ApplicationPath = AndroidApplicationPath;
			}
			else
			{
				return _ApplicationPath;
			}
		}
	}
	/// <summary>
	/// Path of the streaming assets inside the device application package.
	/// </summary>
	public override string ApplicationStreamingAssetsPath
	{
		get
		{
			if(string.IsNullOrEmpty(_ApplicationStreamingAssetsPath))
			{
				return _ApplicationStreamingAssetsPath = AndroidApplicationStreamingAssetsPath;
			}
			else
			{
				return _ApplicationStreamingAssetsPath;
			}
		}
	}
	#endregion
	// ================================
	#region Android Class Member Variables
	// ================================
	protected const string _NOMEDIA_FILENAME = ".nomedia";
	#endregion
	// ================================
	#region Android Class Methods
	// ================================
	// --------------------------------
	#region Android Folder Initialization Methods
	// --------------------------------
	/// <summary>
	/// Contructor for Android file system path computation.
	/// </summary>
	public AndroidStoragePath(ApplicationDetails applicationDetails) :base(applicationDetails)
	{
	}

	/// <summary>
	/// Check if a path is marked as NoMedia
	/// </summary>
	/// <returns><c>true</c>, if directory is explicitly marked as NoMedia, <c>false</c> otherwise.</returns>
	/// <param name="path">Folder path.</param>
	public bool IsPathNoMedia(string path)
	{
		// A folder counts as no-media only when the folder exists and holds a ".nomedia" file.
		return Directory.Exists(path) && File.Exists(Path.Combine(path, _NOMEDIA_FILENAME));
	}

	/// <summary>
	/// Mark a folder as NoMedia
	/// </summary>
	/// <param name="path">Folder path to process.</param>
	public void SetPathAsNoMedia(string path, bool noMedia = true)
	{
		if(Directory.Exists(path))
		{
			if(noMedia)
			{
				if(!IsPathNoMedia(path))
				{
					// The file is created empty; only its presence matters.
					using(FileStream stream = new FileStream(Path.Combine(path, _NOMEDIA_FILENAME), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
					{
						// do nothing
					}
				}
			}
			else
			{
                // File.Delete does nothing if the marker is already absent.
                File.Delete(Path.Combine(path, _NOMEDIA_FILENAME));
			}
		}
	}
	
	/// <summary>
	/// Create new storage folders if they don't exist already.
	/// </summary>
	public override void SetupFolders()
	{
		// Private paths.
		CreateFolders(new string[]{
			AndroidDataPath
		});
		
		// User paths;
		CreateFolders(new string[]{
			UserDocumentPath, 
			SecureDocumentPath, 
			StreamingAssetsPath,
			TemporaryPath,
			CachePath
		});
	}
	#endregion
	#region Private Methods
	// --------------------------------

	/// <summary>
	/// The path to the android apk where it is stored.
	/// </summary>
	protected string AndroidApkPath
	{
		get
		{
			// These two properties return the same thing for the android platform.
			return UnityEngine.Application.dataPath;
		}
	}

	/// <summary>
	/// The android path to the application container.
	/// </summary>
	protected string AndroidApplicationPath
	{
		get
		{
			// See http://stackoverflow.com/questions/2805976/android-directory-path-for-storing
			// "APK is stored usually at > /data/app/<PackageName>.apk and the files are normally in /data/data/<PackageName>/files. 
			// The receiver wouldn't even know where the database was ... if the package name isn't amazon and that is the db name in common."
			string target = AndroidApkPath.Replace( ".apk", "/files" );
			return target;
		}
	}
	
	/// <summary>
	/// The path to the internal data path.
	/// </summary>
	protected string AndroidInternalDataPath
	{
		get
		{
			return UnityEngine.Application.persistentDataPath;
		}
	}
	
	/// <summary>
	/// The path to the external data path.
	/// </summary>
	protected string AndroidExternalDataPath
	{
		get
		{
			// Gives "/mnt/sdcard/data".
			return StoragePath.PathCombine( AndroidSdCardPath, "data" );
		}
	}
	
	/// <summary>
	/// The sdcard path.
	/// </summary>
	public string AndroidSdCardPath
	{
		get
		{
			return "/mnt/sdcard";
		}
	}
	
	/// <summary>
	/// The base data path on system that are readable and writable by the program.
	/// </summary>
	public string AndroidDataPath
	{
		get
		{
			// Computed once. If the secure folder already exists in internal storage, that storage
			// is kept so existing data stays reachable; otherwise external storage is tried.
			if(string.IsNullOrEmpty(_AndroidDataPath))
			{
				string temp = null;
				if ( Directory.Exists( Path.Combine( AndroidInternalDataPath, AndroidSecureFolderName ) ) )
				{
					temp = AndroidInternalDataPath;
				}
				else
				{
					try
                    {
                        if( !Directory.Exists( AndroidExternalDataPath ) )
                        {
                            Directory.CreateDirectory( AndroidExternalDataPath );
                        }
                        temp = AndroidExternalDataPath;
                        // A throwaway write proves the external folder is writable; any failure
                        // falls back to internal storage.
                        TextWriter tw = new StreamWriter( temp + "/fake.txt" );
                        tw.WriteLine( "Blahs!!!" );
                        tw.Close();

                        File.Delete( temp + "/fake.txt" );
					}
					catch(Exception e)
					{
						temp = AndroidInternalDataPath;
						UnityEngine.Debug.LogException( e );
					}
				}
				_AndroidDataPath = temp;
			}
			
			return _AndroidDataPath;
		}
	}
	
	/// <summary>
	/// Folder name of secure document folder.
	/// </summary>
	protected string AndroidSecureFolderName
	{
		get
		{
			// The leading dot hides the secure folder in directory listings, e.g. "Game" becomes
			// ".Game".
			return "." + ApplicationDetails.FolderName;
		}
	}

	/// <summary>
	/// Path to the secure application folder.
	/// </summary>
	protected string AndroidApplicationDataPath
	{
		get
		{
			return System.IO.Path.Combine(AndroidDataPath, AndroidSecureFolderName);
		}
	}

	/// <summary>
	/// Path to the streaming assets inside the APK.
	/// </summary>
	protected string AndroidApplicationStreamingAssetsPath
	{
		get
		{
			// This is a jar: URL for readers that open APK contents, not a filesystem path.
			return "jar:file://" + UnityEngine.Application.dataPath + "!/assets/";
		}
	}

	/// <summary>
	/// Path to the Android StreamingAssetsCachePath; this path is used to save down the position
	/// </summary>
	public string StreamingAssetsCachePath
	{
		get 
		{
			return System.IO.Path.Combine(this.CachePath, StreamingAssets);
		}
	}
	#endregion
	#endregion
}
}
