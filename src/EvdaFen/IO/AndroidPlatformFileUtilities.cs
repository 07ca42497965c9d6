using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ionic.Zip;
using System.Threading;

namespace EvdaFen.IO
{
	/// <summary>
	/// Android file utilities that treat the installed APK as a zip archive, reading bundled files
	/// from its "assets/" folder and calling the Java plugin for package-level work.
	/// </summary>
	internal class AndroidPlatformFileUtilities : PlatformFileUtilities
	{
		/// <summary>
		/// A reference to the Android Java plugin.
		/// </summary>
		private AndroidJavaObject _plugin;
		protected AndroidJavaObject Plugin
		{
			get { return _plugin; }
			set { _plugin = value; }
		}
		
		/// <summary>
		/// A dictionary containing the thread ids and their respectively APK zip file references.
		/// </summary>
		private Dictionary<int, ZipFile> apkThreadDictionary = new Dictionary<int, ZipFile>();

		/// <summary>
		/// A list of the jar files found within the APK.
		/// </summary>
		private Dictionary<string, DateTime> jarFileNames = null;
		
		/// <summary>
		/// Thread lock object for the jar files dictionary.
		/// </summary>
		private object JarFilesDictSync = new object();

		/// <summary>
		/// Read from the APK to find any jar files that are in the assets folder.
		/// </summary>
		private Dictionary<string, DateTime> GetJarFileNames()
		{
			// The lock makes the first caller build the name table once; later callers get the
			// same dictionary.
			lock (JarFilesDictSync)
			{
				// The dictionary is assigned before the read, so if opening the APK fails the
				// empty table is kept and never rebuilt.
				if (jarFileNames == null)
				{
					// ====================================
					// Read the jar file names from the APK.
					// ====================================
					jarFileNames = new Dictionary<string,DateTime>();
					
					// Open a jar file using the device APK path.
					string sourcePath = GetApplicationSourcePath();
					
					try
					{
						using( ZipFile zFile = new ZipFile( sourcePath ) )
						{
							// Iterate through the known file entry names.
							foreach( ZipEntry entry in zFile.Entries )
							{
								// Check if the entry is not a directory and if it is in the assets folder but not in the Java library folders.
								if( !entry.IsDirectory && entry.FileName.StartsWith( "assets" ) && !entry.FileName.StartsWith( "assets/libs" ) && !entry.FileName.StartsWith( "assets/bin" ) )
								{
									// === Up for extraction ===
									string[] parts = entry.FileName.Split(new char[]{'/'});
									// Strips the leading "assets" segment, so "assets/data/a.txt"
									// becomes the key "data/a.txt".
									string str = string.Empty;
									for(int i = 1; i < parts.Length; i++) 
									{
										str += parts[i] + "/";
									}
									// Drops the trailing slash added by the loop.
									str = str.Substring(0, str.Length - 1);
									if(!jarFileNames.ContainsKey(str))
									{
										jarFileNames.Add(str, entry.ModifiedTime);	
									}
									else
									{
										EvdaFenDebugTrace.TaggedError(GetType ().Name, "Already exists:" + str);
									}
								}
							}
						}
					}
					catch(Exception e)
					{
						EvdaFenDebugTrace.TaggedError(GetType().Name, "Exception in getting jar names:" + e.Message, e);
					}
				}
			}
			
			return jarFileNames;
		}
		
		public AndroidPlatformFileUtilities() :base()
		{
			AndroidJavaClass playerActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = playerActivity.GetStatic<AndroidJavaObject>("currentActivity");
			Plugin = new AndroidJavaObject ("org/example/ScriptBridge/JavaClass", activity);
		}
		private string AppSourcePath = string.Empty;

		/// <summary>
		/// Only files inside the APK assets folder count, looked up by their path relative to
		/// "assets/".
		/// </summary>
		public override bool FileExists (string path)
		{
			if(GetJarFileNames().ContainsKey(path))
			{
				return true;
			}
			return false;
		}

		public override string GetApplicationSourcePath ()
		{
			// The APK path is fetched once over JNI and then cached.
			if(string.IsNullOrEmpty(AppSourcePath))
			{
				AttachCurrentThread();
				try
				{
					AppSourcePath = Plugin.Call<string>("getApplicationSourceDir");
				}
				finally
				{
					DetachCurrentThread();
				}
			}
			return AppSourcePath;
		}

		public override long GetAvailableSpaceInBytes (string path)
		{
			AttachCurrentThread();
			try
			{
				return Plugin.CallStatic<long>("getAvailableSpaceInBytes", path);
			}
			finally
			{
				DetachCurrentThread();
			}
		}

		/// <summary>
		/// Extracts "assets/" + src from the APK to dest. With overwrite other than 1, an existing
		/// dest is left alone and counts as success.
		/// </summary>
		public override bool CopyFile(string src,string dest, int overwrite)
		{
			int threadID = Thread.CurrentThread.ManagedThreadId;
			ZipFile zFile = null;
			try
			{
				// Each managed thread opens its own APK zip handle and keeps it in this
				// dictionary; the handles are never disposed here.
				lock( apkThreadDictionary )
				if( !apkThreadDictionary.ContainsKey( threadID ) )
				{
					string sourcePath = GetApplicationSourcePath ();
					zFile = new ZipFile( sourcePath );
					apkThreadDictionary.Add( threadID, zFile );
				}
				else
				{
					zFile = apkThreadDictionary [threadID];
				}
				if( File.Exists( dest ) )
				{
					if ( overwrite == 1 )
					{
						File.Delete( dest );
					}
					else
					{
						// Don't overwrite.  Consider the copy successful.
						return true;
					}
				}
				
				// Make sure the directory is there.
				string directoryPath = Path.GetDirectoryName( dest );
				Directory.CreateDirectory( directoryPath );
				using( FileStream stream = new FileStream( dest , FileMode.Create ) )
				{
					// The indexer yields null for a missing entry, so the resulting exception
					// falls to the catch and the partial dest is removed.
					zFile["assets/" + src].Extract (stream);
					stream.Flush ();
					stream.Close();
				}
				return File.Exists( dest ) ;
			}
			catch( Exception e )
			{
				EvdaFenDebugTrace.TaggedError( GetType().Name, "File copy exception:" + e.Message, e );
				// Just in case
				try
				{
					// Removes the partly written or empty output so a later call does not skip it
					// as already copied.
					if( File.Exists( dest ) )
					{
						// This is to remove empty files if it already exist.
						File.Delete( dest );
					}
				}
				catch(Exception e2)
				{
					EvdaFenDebugTrace.TaggedError( GetType().Name, "2nd exception:" + e2.Message, e );
				}
			}
			return false;
		}

		public void InstallApk(string path)
		{
			AttachCurrentThread();
			try
			{
				Plugin.CallStatic("InstallApk", path);
			}
			finally
			{
				DetachCurrentThread();
			}
		}

		public void UninstallPackage(string packageName)
		{
			AttachCurrentThread();
			try
			{
				Plugin.CallStatic("UninstallPackage", packageName);
			}
			finally
			{
				DetachCurrentThread();
			}
		}

		/// <summary>
		/// Background threads must be attached to the JVM before calling the plugin; the main
		/// thread is skipped because it is already attached.
		/// </summary>
		protected void AttachCurrentThread()
		{
			if(Thread.CurrentThread != EvdaFen.Threading.UIThreadDispatcher.MainThread)
			{
				AndroidJNI.AttachCurrentThread();
			}
		}
		/// <summary>
		/// Every Attach must be paired with this Detach in a finally, and it uses the same
		/// main-thread test.
		/// </summary>
		protected void DetachCurrentThread()
		{
			if(Thread.CurrentThread != EvdaFen.Threading.UIThreadDispatcher.MainThread)
			{
				AndroidJNI.DetachCurrentThread();
			}
		}
	}
}
