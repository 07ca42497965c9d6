/*
 * Looks up bundle metadata rows in the SQLite table bundle_info and keeps the results in memory.
 * SetupBundleInfoDb must run first: it opens the connection that every lookup falls back to, and
 * it empties all three caches. Each lookup first checks its own cache and only queries the
 * database on a miss. BundleInfoFileList is keyed by file name, BundleInfoList by bundle name and
 * BundleInfoWithTags by tag. A default BundleInfo with BundleInfoId 0 is the "not found" result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using SQLite;

using EvdaFen.IO;

/// <summary>
/// One row of bundle_info; sizes and MD5 values are kept as strings exactly as the columns hold
/// them.
/// </summary>
public struct BundleInfo
{
	/// <summary>
	/// Every argument is optional, but a plain new BundleInfo() on this struct skips this
	/// constructor and gives BundleInfoId 0 with null strings; that is what the lookups below
	/// return when nothing is found.
	/// </summary>
	public BundleInfo(int bundleInfoId = 0, string bundleName = "", string bundleSize = "", string bundleMd5 = "", 
	                  string fileName = "", string fileSize = "", string fileMd5 = "",
	                  string tags = "", string types = "")
	{
		BundleInfoId = bundleInfoId; BundleName = bundleName; BundleSize = bundleSize; BundleMd5 = bundleMd5;
		FileName = fileName; FileSize = fileSize; FileMd5 = fileMd5;	
		Tags = tags; Types = types;
	}

	/// <summary>
	/// The lookups below treat an id of 0, the struct default, as "no row".
	/// </summary>
	[SQLite.PrimaryKey, SQLite.AutoIncrement]
	[SQLite.Column("bundle_info_id")]
	public int BundleInfoId { get; set; }

	[SQLite.Column("bundle_name")]
	public string BundleName { get; set; }

	[SQLite.Column("bundle_size")]
	public string BundleSize { get; set; }

	[SQLite.Column("bundle_md5")]
	public string BundleMd5 { get; set; }

	[SQLite.Column("file_name")]
	public string FileName { get; set; }

	[SQLite.Column("file_size")]
	public string FileSize { get; set; }

	[SQLite.Column("file_md5")]
	public string FileMd5 { get; set; }

	[SQLite.Column("tags")]
	public string Tags { get; set; }

	[SQLite.Column("types")]
	public string Types { get; set; }
}

public class BundleInfoDB
{
	#region class properties
	public SQLite.ITableQuery<BundleInfo> BundleInfoConnection;

	/// <summary>
	/// Cache used only by GetBundleInfoByFileName, keyed by file name; GetBundleInfoByBundleName
	/// also scans its values.
	/// </summary>
	private Dictionary<string, BundleInfo> BundleInfoFileList = new Dictionary<string, BundleInfo>();
	/// <summary>
	/// Maps a tag to the list returned by GetBundleInfosByTags; the same list instance is handed
	/// out on each call, so changes to it change the cache.
	/// </summary>
	public Dictionary<string, List<BundleInfo>> BundleInfoWithTags = new Dictionary<string, List<BundleInfo>>();
	/// <summary>
	/// Maps a bundle name to all of its rows; it is guarded by _BundleInfoListLock.
	/// </summary>
	public Dictionary<string, List<BundleInfo>> BundleInfoList = new Dictionary<string,List<BundleInfo>>();
	public List<string> tags = new List<string>();

	#endregion
	#region class properties
	public BundleInfoDB()
	{
	}

	/// <summary>
	/// Connection to the SQLite db
	/// </summary>
	private SQLite.SQLiteConnection _Connection;
	private string _Path = string.Empty;

	private object _BundleInfoListLock = new object();

	/// <summary>
	/// Instance Singleton
	/// </summary>
	private static BundleInfoDB _instance = null;
	/// <summary>
	/// The instance is created lazily on first access and then reused.
	/// </summary>
	public static BundleInfoDB Instance {
		get {
			if(_instance == null)
				_instance = new BundleInfoDB();
			return _instance;
		}
	}
	#endregion


	// methods
	#region class methods

	public void SetupBundleInfoDb(string path = "")
	{
		// Update path.
		if( !string.IsNullOrEmpty( path ) )
		{
			// Update the connection path.
			_Path = path;
		}
		// Open the bundle info data base connection.
		// Open connection.
        SQLiteOpenFlags SQLiteOpenFlags = new SQLiteOpenFlags();

		// Create makes the database file if it is missing; FullMutex serializes access on the one
		// connection.
		SQLiteOpenFlags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
		
		_Connection = new SQLite.SQLiteConnection( _Path, SQLiteOpenFlags, false);

		// The caches are cleared because entries from a previous path would no longer match the
		// new connection.
		BundleInfoFileList.Clear();
		BundleInfoWithTags.Clear();
		BundleInfoList.Clear();
	}

	public BundleInfo GetBundleInfoByFileName(string fileName = "")
	{
		if(string.IsNullOrEmpty(fileName))
		{
			return new BundleInfo();
		}

		if(!string.IsNullOrEmpty(fileName))
		{
			if(BundleInfoFileList.ContainsKey(fileName))
			{
				return BundleInfoFileList[fileName];
			}
			else
			{
                // Only hits with a positive id are cached, so a missing file name queries the
                // database again on each call.
                IEnumerable<BundleInfo> bundleInfos = _Connection.DeferredQuery<BundleInfo>("select * from bundle_info where file_name = ? LIMIT 1", fileName);
				if(bundleInfos.Count() > 0)
				{
					BundleInfo bInfo = bundleInfos.FirstOrDefault();
					if(bInfo.BundleInfoId > 0)
					{
						BundleInfoFileList.Add(fileName, bInfo);
						return bInfo;
					}
				}
			}
		}

		return new BundleInfo();
	}

	public List<BundleInfo> GetBundleInfoListByBundleName(string bundleName)
	{
		// Both the cache check and the insert happen under the lock, so two callers cannot both
		// add the same key.
		lock (_BundleInfoListLock)
		{
			if(BundleInfoList.ContainsKey(bundleName))
			{
				return BundleInfoList[bundleName];
			}
			else
			{
				// fallback query
                IEnumerable<BundleInfo> bundleInfos = _Connection.DeferredQuery<BundleInfo>("select * from bundle_info where bundle_name = ?", bundleName);
	            if(bundleInfos.Count() > 0)
	            {
	                BundleInfoList.Add(bundleName, new List<BundleInfo>());
	                BundleInfoList[bundleName].AddRange(bundleInfos);
	                
	                return BundleInfoList[bundleName];
	            }				
			}
		}
		
		// An empty result is not cached, and the caller gets a fresh list.
		return new List<BundleInfo>();
	}

	public void GetBundleInfosByNameList(string[] names, out Dictionary<string, BundleInfo> bundleInfoDict, out Dictionary<string, BundleInfo> fileInfoDict)
	{
		bundleInfoDict = new Dictionary<string, BundleInfo>();
		fileInfoDict = new Dictionary<string, BundleInfo>();

		// split query between 
		StringBuilder bundleSb = new StringBuilder();
		StringBuilder fileSb = new StringBuilder();
		int i = 0;
		// Names ending in ".bun" go to the bundle_name query and all others to the file_name
		// query. For example, {"a.bun", "b'c.png"} gives bundle_name in ('a.bun') and file_name in
		// ('b''c.png'), because doubling a quote escapes it inside an SQL literal.
		for(i = 0; i < names.Length; i++)
		{
			if(names[i].EndsWith(".bun"))
			{
				bundleSb.AppendFormat("'{0}',", names[i].Replace("'", "''"));
			}
			else
			{
				fileSb.AppendFormat("'{0}',", names[i].Replace("'", "''"));
			}
		}

		if(bundleSb.Length > 0)
		{
			// This drops the trailing comma left by the last AppendFormat.
			bundleSb.Remove(bundleSb.Length - 1, 1);
			string query = string.Format("select * from bundle_info where bundle_name in ({0}) group by bundle_name", bundleSb);
            // "group by" returns one row per name, so ToDictionary does not meet duplicate keys;
            // names with no row are absent from the dictionary.
            Dictionary<string, BundleInfo> dict = _Connection.DeferredQuery<BundleInfo>(query).ToDictionary(x => x.BundleName, x => x);
			bundleInfoDict = dict;
		}

		if(fileSb.Length > 0)
		{
			fileSb.Remove(fileSb.Length - 1, 1);
			string query = string.Format("select * from bundle_info where file_name in ({0}) group by file_name", fileSb);
			Dictionary<string, BundleInfo> dict = _Connection.DeferredQuery<BundleInfo>(query).ToDictionary(x => x.FileName, x => x);
			fileInfoDict = dict;
		}
	}

	public BundleInfo GetBundleInfoByBundleName(string bundleName)
	{
        // For a struct, FirstOrDefault yields a default value with id 0 when nothing matches,
        // which makes the scan fall through to the query.
        BundleInfo bInfo = BundleInfoFileList.Values.Where(x => x.BundleName == bundleName).FirstOrDefault();
        if( bInfo.BundleInfoId > 0 )
        {
            return bInfo;
        }
        
        // fallback query
        IEnumerable<BundleInfo> bundleInfos = _Connection.DeferredQuery<BundleInfo>("select * from bundle_info where bundle_name = ? LIMIT 1", bundleName);
        if(bundleInfos.Count() > 0)
        {
            bInfo = bundleInfos.FirstOrDefault();
            if(bInfo.BundleInfoId > 0)
            {
		        return bInfo;
            }
        }

		return new BundleInfo();
	}

	public List<BundleInfo> GetBundleInfosByTags(string tag)
	{
		if(string.IsNullOrEmpty(tag))
		{
			return new List<BundleInfo>();
		}

		if(BundleInfoWithTags.ContainsKey(tag))
		{
			return BundleInfoWithTags[tag];
		}

		IEnumerable<BundleInfo> bundleInfos;
		string query = string.Empty;
		// Tags containing "level-" need an exact column match. Any other tag is a substring match,
		// so "ui" matches any tags value containing those letters, such as "ui,hud" or "guild".
		if(tag.Contains("level-"))
		{
			query = "select * from bundle_info where tags = ?";
			bundleInfos = _Connection.DeferredQuery<BundleInfo>(query, tag);
		}
		else
		{
			query = "select * from bundle_info where tags LIKE ?";
			bundleInfos = _Connection.DeferredQuery<BundleInfo>(query, "%" + tag + "%");
		}

		// Even an empty result is cached, so a tag with no rows never queries the database again.
		if(!BundleInfoWithTags.ContainsKey(tag))
		{
			BundleInfoWithTags.Add(tag, new List<BundleInfo>());
		}
		BundleInfoWithTags[tag].AddRange(bundleInfos);

		return BundleInfoWithTags[tag];
	}

	public void CloseConnection()
	{
		if(_Connection != null)
		{
			UnityEngine.Debug.Log("<color=red>close bundle info db connection</color>");
			try
			{
                // BundleInfoConnection is cleared together with the connection so that no stale
                // query object survives a close.
                BundleInfoConnection = null;
                _Connection.Close();
                _Connection = null;
			}
			catch(Exception e)
			{
				UnityEngine.Debug.Log(e);
			}
		}
	}
	#endregion
}
