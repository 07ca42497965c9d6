using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using SQLite;
using EvdaFen;
using EvdaFen.Data;
using System.Linq;
using EvdaFen.IO;
using EvdaFen.Diagnostics;
using SellaZo.CSVImporters;
using SellaZo.Models.DB;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Animation = SellaZo.Models.DB.Animation;
using Pose = SellaZo.Models.DB.Pose;

/// <summary>
/// Overrides CreateConnection and Upgrade from SQLiteDatabaseManager. Upgrade uses the base class's
/// Connection; the other public database methods open or receive their own connection.
/// </summary>
public class DatabaseManager : SQLiteDatabaseManager
{
		private ISQLiteConnection _Connection;
		/// <summary>
		/// Accumulates the text _exportQuery returns, appended once per call and never reset here.
		/// </summary>
		private string Query = string.Empty;
		/// <summary>
		/// Receives each finished INSERT statement built by _exportQuery, in order, across all
		/// calls.
		/// </summary>
		private List<string> _Results = new List<string>();
    /// <summary>
    /// Stopwatches keyed by profiling tag: StartProfile adds or restarts one, LogProfile reads it
    /// while it runs, and EndProfile logs and stops it.
    /// </summary>
    public Dictionary<string,Stopwatch> sws = new Dictionary<string, Stopwatch>();

		/// <summary>
		/// Flat export record for one Item row in the contest-tool SQL. Every field is a string
		/// because values are copied with ToString from query results and printed straight into SQL
		/// literals. Fields that no source fills keep the constructor defaults.
		/// </summary>
		public class ContestItem
		{
			public string item_id;
			public string item_name;
			public string vip_level;
			public string unlock_level;
			public string brand_id;
			public string collection_id;
			public string deal_id;
			public string is_vip_shop_item;
			public string is_vip_bundle_item;
			public string is_quest_item;
			public string is_award_item;
			public string meta_category_id;
			public string category_id;
			public string is_hidden;
			public string coin_cost;
			public string gem_cost;
			public string color_tag_id_1;
			public string color_tag_id_2;
			public string color_tag_id_3;
			public string feature_tag_id_1;
			public string feature_tag_id_2;
			public string feature_tag_id_3;
			public string feature_tag_id_4;
			public string feature_tag_id_5;
			public string feature_tag_id_6;
			public string app_library_3d_asset_id;
			public string app_library_json_asset_id;
			public string is_active;

			/// <summary>
			/// These defaults decide what an item exports when no product, customization, contest
			/// or VIP deal touches it: vip_level and the three VIP and quest flags print as 0,
			/// is_active prints as 0, and the rest, including is_award_item, print as empty
			/// strings.
			/// </summary>
			public ContestItem()
			{
				item_id              = string.Empty;
				item_name            = string.Empty;
				vip_level            = "0";
				unlock_level         = string.Empty;
				brand_id             = string.Empty;
				collection_id        = string.Empty;
				deal_id              = string.Empty;
				is_vip_shop_item     = "0";
				is_vip_bundle_item   = "0";
				is_quest_item        = "0";
				is_award_item        = string.Empty;
				is_hidden            = string.Empty;
				meta_category_id     = string.Empty;
				category_id          = string.Empty;
				coin_cost            = string.Empty;
				gem_cost             = string.Empty;
				color_tag_id_1       = string.Empty;
				color_tag_id_2       = string.Empty;
				color_tag_id_3       = string.Empty;
				feature_tag_id_1     = string.Empty;
				feature_tag_id_2     = string.Empty;
				feature_tag_id_3     = string.Empty;
				feature_tag_id_4     = string.Empty;
				feature_tag_id_5     = string.Empty;
				feature_tag_id_6     = string.Empty;
				app_library_3d_asset_id = string.Empty;
				app_library_json_asset_id = string.Empty;
				is_active            = "0";
			}
		}

		/// <summary>
		/// Export record for a product backed by a props row. It is keyed by product_id rather than
		/// props_id, so two products sharing one props row give two records.
		/// </summary>
		public class ContestProps
		{
			public string product_id;
			public string item_id;
			public string props_id;
			public string item_name;
			public string vip_level;
			public string unlock_level;
			public string brand_id;
			public string collection_id;
			public string deal_id;
			public string is_vip_shop_item;
			public string is_vip_bundle_item;
			public string is_quest_item;
			public string is_award_item;
			public string meta_category_id;
			public string category_id;
			public string is_hidden;
			public string coin_cost;
			public string gem_cost;
			public string color_tag_id_1;
			public string color_tag_id_2;
			public string color_tag_id_3;
			public string feature_tag_id_1;
			public string feature_tag_id_2;
			public string feature_tag_id_3;
			public string feature_tag_id_4;
			public string feature_tag_id_5;
			public string feature_tag_id_6;
			public string app_library_3d_asset_id;
			public string app_library_json_asset_id;
			public string is_active;
			/// <summary>
			/// Unlike ContestItem, is_award_item and both asset ids default to "0". A prop whose
			/// product names no known item therefore still exports 0 in the asset columns.
			/// </summary>
			public ContestProps()
			{
				props_id             = string.Empty;
				item_id              = string.Empty;
				product_id           = string.Empty;
				item_name            = string.Empty;
				vip_level            = "0";
				unlock_level         = string.Empty;
				brand_id             = string.Empty;
				collection_id        = string.Empty;
				deal_id              = string.Empty;
				is_vip_shop_item     = "0";
				is_vip_bundle_item   = "0";
				is_quest_item        = "0";
				is_award_item        = "0";
				is_hidden            = string.Empty;
				meta_category_id     = string.Empty;
				category_id          = string.Empty;
				coin_cost            = string.Empty;
				gem_cost             = string.Empty;
				color_tag_id_1       = string.Empty;
				color_tag_id_2       = string.Empty;
				color_tag_id_3       = string.Empty;
				feature_tag_id_1     = string.Empty;
				feature_tag_id_2     = string.Empty;
				feature_tag_id_3     = string.Empty;
				feature_tag_id_4     = string.Empty;
				feature_tag_id_5     = string.Empty;
				feature_tag_id_6     = string.Empty;
				app_library_3d_asset_id = "0";
				app_library_json_asset_id = "0";
				is_active            = "0";
			}
		}

		/// <summary>
		/// Export record for one Furniture row. It has no colour or feature tags, which go to
		/// ContestFurnitureColorFeature, and its meta_category_id is filled later from the
		/// furniture's colour rows.
		/// </summary>
		public class ContestFurniture
		{
			public string furniture_id;
			public string boutique_id;
			public string furniture_name;
			public string display_name;
			public string vip_level;
			public string unlock_level;
			public string manufacturer_id;
			public string collection_id;
			public string deal_id;
			public string is_vip_bundle_item;
			public string is_quest_item;
			public string is_quest_event_item;
			public string meta_category_id;
			public string furniture_type_id;
			public string is_hidden;
			public string coin_cost;
			public string gem_cost;
			public string is_active;
			/// <summary>
			/// Furniture starts active ("1"), unlike items and props, so every furniture row
			/// exports as active whether or not a VIP deal names it.
			/// </summary>
			public ContestFurniture()
			{
				furniture_id         = string.Empty;
				boutique_id          = string.Empty;
				furniture_name       = string.Empty;
				display_name         = string.Empty;
				vip_level            = "0";
				unlock_level         = string.Empty;
				manufacturer_id      = string.Empty;
				collection_id        = string.Empty;
				deal_id              = string.Empty;
				is_vip_bundle_item   = "0";
				is_quest_item        = "0";
				is_quest_event_item  = "0";
				is_hidden            = string.Empty;
				meta_category_id     = string.Empty;
				furniture_type_id    = string.Empty;
				coin_cost            = string.Empty;
				gem_cost             = string.Empty;
				is_active            = "1";
			}
		}

		/// <summary>
		/// Tags of one FurnitureColor row, keyed by furniture_color_id. They are kept apart from
		/// ContestFurniture because one furniture row can have several colour rows.
		/// </summary>
		public class ContestFurnitureColorFeature
		{
			public string furniture_color_id;
			public string furniture_id;
			public string color_tag_id_1;
			public string color_tag_id_2;
			public string color_tag_id_3;
			public string feature_tag_id_1;
			public string feature_tag_id_2;
			public string feature_tag_id_3;
			public string feature_tag_id_4;
			public string feature_tag_id_5;
			public string feature_tag_id_6;

			public ContestFurnitureColorFeature()
			{
				furniture_color_id   = string.Empty;
				furniture_id         = string.Empty;
				color_tag_id_1       = string.Empty;
				color_tag_id_2       = string.Empty;
				color_tag_id_3       = string.Empty;
				feature_tag_id_1     = string.Empty;
				feature_tag_id_2     = string.Empty;
				feature_tag_id_3     = string.Empty;
				feature_tag_id_4     = string.Empty;
				feature_tag_id_5     = string.Empty;
				feature_tag_id_6     = string.Empty;
			}
		}
		
		/// <summary>
		/// Export record for one Wallpaper row, which carries its own colour and feature tags.
		/// </summary>
		public class ContestWallpaper
		{
			public string wallpaper_id;
			public string boutique_id;
			public string display_name;
			public string vip_level;
			public string unlock_level;
			public string collection_id;
			public string deal_id;
			public string is_vip_bundle_item;
			public string is_quest_item;
			public string is_quest_event_item;
			public string meta_category_id;
			public string furniture_type_id;
			public string is_hidden;
			public string coin_cost;
			public string gem_cost;
			public string color_tag_id_1;
			public string color_tag_id_2;
			public string color_tag_id_3;
			public string feature_tag_id_1;
			public string feature_tag_id_2;
			public string feature_tag_id_3;
			public string feature_tag_id_4;
			public string feature_tag_id_5;
			public string feature_tag_id_6;
			public string is_active;

			/// <summary>
			/// meta_category_id and furniture_type_id start with fixed values because the Wallpaper
			/// query does not read them. The export sets meta_category_id to the same "4" again,
			/// and furniture_type_id always exports as "10".
			/// </summary>
			public ContestWallpaper()
			{
				wallpaper_id         = string.Empty;
				boutique_id          = string.Empty;
				display_name         = string.Empty;
				vip_level            = "0";
				unlock_level         = string.Empty;
				collection_id        = string.Empty;
				deal_id              = string.Empty;
				is_vip_bundle_item   = "0";
				is_quest_item        = "0";
				is_quest_event_item  = "0";
				is_hidden            = string.Empty;
				meta_category_id     = "4";
				furniture_type_id    = "10";
				coin_cost            = string.Empty;
				gem_cost             = string.Empty;
				color_tag_id_1       = string.Empty;
				color_tag_id_2       = string.Empty;
				color_tag_id_3       = string.Empty;
				feature_tag_id_1     = string.Empty;
				feature_tag_id_2     = string.Empty;
				feature_tag_id_3     = string.Empty;
				feature_tag_id_4     = string.Empty;
				feature_tag_id_5     = string.Empty;
				feature_tag_id_6     = string.Empty;
				is_active            = "1";
			}
		}
		
		/// <summary>
		/// Export record for one FloorTile row, with the same shape as ContestWallpaper plus
		/// thumbnail_id.
		/// </summary>
		public class ContestFloorTile
		{
			public string floor_tile_id;
			public string boutique_id;
			public string display_name;
			public string vip_level;
			public string unlock_level;
			public string collection_id;
			public string deal_id;
			public string is_vip_bundle_item;
			public string is_quest_item;
			public string is_quest_event_item;
			public string meta_category_id;
			public string furniture_type_id;
			public string is_hidden;
			public string coin_cost;
			public string gem_cost;
			public string color_tag_id_1;
			public string color_tag_id_2;
			public string color_tag_id_3;
			public string feature_tag_id_1;
			public string feature_tag_id_2;
			public string feature_tag_id_3;
			public string feature_tag_id_4;
			public string feature_tag_id_5;
			public string feature_tag_id_6;
			public string thumbnail_id;
			public string is_active;

			/// <summary>
			/// As with wallpapers, the FloorTile query reads no type column, so furniture_type_id
			/// always exports as "9" and meta_category_id as "4".
			/// </summary>
			public ContestFloorTile()
			{
				floor_tile_id        = string.Empty;
				boutique_id          = string.Empty;
				display_name         = string.Empty;
				vip_level            = "0";
				unlock_level         = string.Empty;
				collection_id        = string.Empty;
				deal_id              = string.Empty;
				is_vip_bundle_item   = "0";
				is_quest_item        = "0";
				is_quest_event_item  = "0";
				is_hidden            = string.Empty;
				meta_category_id     = "4";
				furniture_type_id    = "9";
				coin_cost            = string.Empty;
				gem_cost             = string.Empty;
				color_tag_id_1       = string.Empty;
				color_tag_id_2       = string.Empty;
				color_tag_id_3       = string.Empty;
				feature_tag_id_1     = string.Empty;
				feature_tag_id_2     = string.Empty;
				feature_tag_id_3     = string.Empty;
				feature_tag_id_4     = string.Empty;
				feature_tag_id_5     = string.Empty;
				feature_tag_id_6     = string.Empty;
				thumbnail_id         = string.Empty;
				is_active            = "1";
			}
		}
		
		/// <summary>
		/// Opens a read-write connection that creates the file if it is absent and uses FullMutex,
		/// SQLite's serialized threading mode, so the connection can be shared across threads. It
		/// then keeps the rollback journal and temporary storage in memory, which writes no journal
		/// or temp files to disk.
		/// </summary>
		protected override ISQLiteConnection CreateConnection (string path)
		{
			SQLiteOpenFlags flags = 0;
			flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
			SQLiteConnection connection = new SQLiteConnection(path, flags, true);
			
			List<object[]> queryResult = null;
			queryResult = connection.Query("PRAGMA journal_mode;");
			queryResult = connection.Query("PRAGMA journal_mode = MEMORY;");
			queryResult = connection.Query("PRAGMA temp_store = MEMORY;");
			return connection;
		}

		public void CheckUserDB()
		{
			Debug.Log("Check User db");
			SQLiteOpenFlags flags = 0;
			flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
			string path = StoragePath.Instance.GetSecureDocumentPath("user.db");
			// With no user.db present, nothing is checked and nothing is logged.
			if (File.Exists(path))
			{
				List<object[]> queryResult = null;
				List<object[]> indexObjects = new List<object[]>();
				List<object[]> tableObjects = new List<object[]>();
				SQLiteConnection connection = new SQLiteConnection(path, flags, true);

				queryResult = connection.Query("PRAGMA journal_mode;");
				queryResult = connection.Query("PRAGMA journal_mode = MEMORY;");
				queryResult = connection.Query("PRAGMA temp_store = MEMORY;");
				EvdaFenCrashReporter.StaticLogBreadCrumbs("User DB setup done");

				// SQLite returns a single "ok" row for a healthy file and one row per problem
				// otherwise, so dbOk becomes true only when some cell equals "ok". Every cell is
				// also logged as a breadcrumb with an IC: prefix.
				queryResult = connection.Query("PRAGMA integrity_check;");
				bool dbOk = false;
				try
				{
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < queryResult.Count; i++)
					{
						for (int j = 0; j < queryResult[i].Length; j++)
						{
							sb.Append("IC:"+queryResult[i][j].ToString());
							sb.Append("\n");
							if (queryResult[i][j].ToString() == "ok") {
								dbOk = true;
							}
						}
					}
					EvdaFenCrashReporter.StaticLogBreadCrumbs("User:IntegrityCheck:\n" + sb.ToString());
					if (!dbOk) {
						EvdaFenCrashReporter.StaticLogBreadCrumbs("User DB Error");
						EvdaFenCrashReporter.StaticLogSendEvent("User DB Error");
						Debug.LogError("user db checked and it has problem");
						// Reads the schema of both the main and the temp database. Column 0 gives
						// the kind, column 2 the CREATE statement to replay, and column 3 the
						// table name used when copying rows.
						queryResult = connection.Query("SELECT type,name,sql,tbl_name FROM sqlite_master UNION SELECT type,name,sql,tbl_name FROM sqlite_temp_master;");
						for(int i = 0; i < queryResult.Count; i++) 
						{
							var schemaRow = queryResult[i];
							// sqlite_sequence is skipped because SQLite creates and maintains it
							// for AUTOINCREMENT tables and does not allow it to be created by
							// CREATE TABLE. Views and triggers fall into neither list and are not
							// recreated.
							if(schemaRow[0].ToString()== "index") 
							{
								indexObjects.Add(schemaRow);
							} else if (schemaRow[0].ToString() == "table" && schemaRow[3].ToString() != "sqlite_sequence")
							{
								tableObjects.Add(schemaRow);
							}
						}
					
						// Any clone left from an earlier attempt is removed first, so the CREATE
						// statements below run against an empty file. File.Delete does nothing
						// when the file is absent.
						string pathClone = StoragePath.Instance.GetSecureDocumentPath("user-clone.db");
						File.Delete(pathClone);
						SQLiteConnection cloneDb = new SQLiteConnection(pathClone, flags, false);
						// Tables are created before indexes, in one transaction, because each
						// CREATE INDEX needs its table to exist already.
						cloneDb.BeginTransaction();
						for (int i = 0; i < tableObjects.Count; i++) {
							cloneDb.Execute(tableObjects[i][2].ToString());
						}
						for (int i = 0; i < indexObjects.Count; i++) {
							cloneDb.Execute(indexObjects[i][2].ToString());
						}
						cloneDb.Commit();
						
						List<object[]> results = null;
						Stopwatch watch = new Stopwatch();
						watch.Start();
						// The second transaction spans the copy of every table. If an exception
						// escapes, the outer catch runs before Commit, and the file moves below
						// are never reached.
						cloneDb.BeginTransaction();
						for (int i = 0; i < tableObjects.Count; i++) {
							
							List<string> rowDefinitions = new List<string>();
							bool needCastingTimeData = false;
							string location = string.Format("PRAGMA table_info({0});", tableObjects[i][3]);
							queryResult = connection.Query(location);
							StringBuilder sb2 = new StringBuilder();
							sb2.AppendFormat("INSERT OR REPLACE INTO {0} (", tableObjects[i][3]);
							for (int j = 0; j < queryResult.Count; j++)
							{
								sb2.Append(queryResult[j][1].ToString());
								rowDefinitions.Add(queryResult[j][1].ToString());
								// Any column whose name contains time or date, such as last_time,
								// makes the copy use an explicit SELECT list instead of SELECT *.
								if ( queryResult[j][1].ToString().Contains("time") || queryResult[j][1].ToString().Contains("date") ) {
									needCastingTimeData = true;
								}
								if (j != queryResult.Count - 1)
								{
									sb2.Append(",");
								}
							}
							sb2.Append(") VALUES ");
							string query = string.Format("SELECT * from {0};", tableObjects[i][3]);
							// The explicit list keeps table_info order and casts the time and date
							// columns to text under their own names. For columns id and last_time
							// of table t, the query becomes SELECT id,cast(last_time as text) as
							// last_time from t. Remove drops the trailing comma the loop leaves
							// behind.
							if (needCastingTimeData)
							{
								query = "SELECT ";
								foreach (var s in rowDefinitions)
								{
									if (s.Contains("time") || s.Contains("date"))
									{
										query += string.Format("cast({0} as text) as {0},", s);
										continue;
									}
									query += string.Format("{0},", s);
								}
								query = query.Remove(query.Length - 1);
								query += " ";
								query += string.Format("from {0}", tableObjects[i][3]);
							}
							Debug.Log(query);
							results = connection.Query(query);
							Debug.Log("Num recovered rows!!!:" + results.Count);
							if (results.Count > 0)
							{
								
								StringBuilder batch = new StringBuilder();
								StringBuilder sb3 = new StringBuilder();
								for (int j = 0; j < results.Count; j++)
								{
									// Rows are sent in multi-row INSERT statements of 500. When j
									// reaches 500, 1000 and so on, the header plus the rows
									// gathered so far are executed and sb3 is cleared before row j
									// is added. A table of 1200 rows runs three statements: rows
									// 0-499, 500-999, and 1000-1199, the last one sent after the
									// loop.
									if (j % 500 == 0 && j != 0) {
										batch.Length = 0;
										batch.Append(sb2);
										batch.Append(sb3);
										cloneDb.Execute(batch.ToString());
										sb3.Length = 0;
									}
									// No comma goes before the first row of a batch, which is the
									// row at j 0 or at a multiple of 500.
									if (j == 0 || j % 500 == 0) {
									} else {
										sb3.Append(",");
									}
									var row = results[j];
									sb3.Append("(");
									for (int k = 0; k < row.Length; k++)
									{
										// Every value is written as a quoted SQL string with its
										// single quotes doubled, whatever the column type. A null
										// cell appends nothing between the quotes, so it arrives
										// in the clone as an empty string.
										sb3.Append("\'");
										if (row[k] != null) {
											row[k] = row[k].ToString().Replace("'", "''");
										}
										sb3.Append(row[k]);
										sb3.Append("\'");
										if ( k != row.Length - 1)
										{
											sb3.Append(",");
										}
									}
									sb3.Append(")");
								}
								batch.Length = 0;
								batch.Append(sb2);
								batch.Append(sb3);
								// Sends whatever rows remain after the loop. It runs only when the
								// table had at least one row, so empty tables produce no
								// statement.
								cloneDb.Execute(batch.ToString());
							}
						}
						// Both connections are closed before any file is moved, because the moves
						// below act on these database files.
						cloneDb.Commit();
						cloneDb.Close();
						connection.Close();

						// The damaged file is kept as user_crash.db. If the move throws, for
						// example because a user_crash.db already exists, the failure is reported
						// and the steps below still run.
						try {
							path = StoragePath.Instance.GetSecureDocumentPath("user.db");
							
							string crashResultsPath = string.Empty;
							crashResultsPath = StoragePath.Instance.GetSecureDocumentPath("user_crash.db");
							File.Move(path, crashResultsPath);
						}
						catch (Exception e) {
							EvdaFenCrashReporter.StaticLogBreadCrumbs("Exception renaming broken user db");
							EvdaFenCrashReporter.StaticLogSendEvent("Exception renaming broken user db");
						}
						
						string cloneDbPath = StoragePath.Instance.GetSecureDocumentPath("user-clone.db");
						EvdaFenCrashReporter.StaticLogBreadCrumbs("Deleting old user db");
						// After a successful move, path no longer exists and this delete does
						// nothing. If the move failed, this delete removes the damaged file so the
						// clone can take user.db's name.
						File.Delete(path);
						EvdaFenCrashReporter.StaticLogBreadCrumbs("Copying fixed user db");
						File.Move(cloneDbPath, path);
						watch.Stop();
						UnityEngine.Debug.Log("Time:" + watch.ElapsedMilliseconds);

						EvdaFenCrashReporter.StaticLogBreadCrumbs("Done Fixing user db");
					} else {
						connection.Close();
					}
				} catch (Exception e) {
					EvdaFenCrashReporter.StaticLogBreadCrumbs("Exception while fixing user db");
					UnityEngine.Debug.Log("Something happened!!!");
					UnityEngine.Debug.Log(e.Message);
				}
				
				UnityEngine.Debug.Log("Check user db done");
				EvdaFenCrashReporter.StaticLogBreadCrumbs("Check User Db Done");
			}
		}
		/// <summary>
		/// Builds the app database at path inside one transaction. It creates every table, runs the
		/// CSV importers in dependency order, and stamps a version value into GeneralConfig. It
		/// then makes several passes that cross-link rows (render queues, item type tags,
		/// categories, collections, deals and contest rewards), adds default boutique furniture,
		/// and finally generates the bundling table. An exception escaping the transaction is
		/// logged, not rethrown, and the static connection is restored either way.
		/// </summary>
		public void CreateAppDb (string path)
		{
			Debug.Log ("Path is : " + path);
			using (SQLiteConnection connection = new SQLiteConnection (path, false)) {
				// The static connection is swapped to this one for the whole build and put back at
				// the end. Importers called without a connection argument, and the Create and Save
				// calls below, run while the swap is in place.
				ISQLiteConnection backup = IDataAccessObjectExtensionMethods.Connection;
				IDataAccessObjectExtensionMethods.Connection = connection;
				try {
					connection.RunInTransaction (() => {
						StartProfile("CreateTable");
						Debug.Log("run transaction start");
						// CreateTable runs for every model before any importer writes, so the
						// importers never meet a missing table.
						connection.CreateTable<Animation> ();
						connection.CreateTable<Item> ();
						connection.CreateTable<ProductBehaviour> ();
						connection.CreateTable<Product> ();
						connection.CreateTable<Props> ();
						connection.CreateTable<StyleTag> ();
						connection.CreateTable<Boutique> ();
						connection.CreateTable<Character> ();
						connection.CreateTable<CharacterItem> ();
						connection.CreateTable<CustomerName> ();
						connection.CreateTable<FurnitureType> ();
						connection.CreateTable<Furniture> ();
						connection.CreateTable<Manufacturer> ();
						connection.CreateTable<FurnitureColor> ();
						connection.CreateTable<LevelConfig> ();
						connection.CreateTable<Brand> ();
						connection.CreateTable<Category> ();
						connection.CreateTable<FurnitureLevelLimit> ();
						connection.CreateTable<Slot> ();
						connection.CreateTable<Slide> ();
						connection.CreateTable<Slideshow> ();
						connection.CreateTable<SlideBG> ();
						connection.CreateTable<Task> ();
						connection.CreateTable<Quest> ();
						connection.CreateTable<QuestPrerequisite> ();
						connection.CreateTable<RushSlot> ();
						connection.CreateTable<FloorTile> ();
						connection.CreateTable<Wallpaper> ();
						connection.CreateTable<YouCustomization> ();
						connection.CreateTable<QuickSell> ();
						connection.CreateTable<Contest> ();
						connection.CreateTable<MannequinSetting> ();
						connection.CreateTable<Pose> ();
						connection.CreateTable<Expression> ();
						connection.CreateTable<BoutiqueDefaultFurniture>();
						connection.CreateTable<TestAsset> ();
						connection.CreateTable<SpecialDeal> ();
						connection.CreateTable<SpecialDealContent>();
						connection.CreateTable<Achievement>();
						connection.CreateTable<GeneralConfig>();
						connection.CreateTable<VIPLevelConfig>();
						connection.CreateTable<MetaCategory>();
						connection.CreateTable<ColorTag>();
						connection.CreateTable<FeatureTag>();
						connection.CreateTable<ContestRequirement>();
						connection.CreateTable<ContestRequirementContent>();
						connection.CreateTable<EventNotification>();
						connection.CreateTable<AppLibrary3DLayerConflict>();
						connection.CreateTable<ExpandBoutique>();
						connection.CreateTable<MysteryBoxRewardType>();
						connection.CreateTable<MysterySet>();
						connection.CreateTable<MysterySetContent>();
						connection.CreateTable<CountryBundleLevel>();
						connection.CreateTable<StyleGroup>();
						connection.CreateTable<GlobalGroup>();
						connection.CreateTable<Occasions>();
						connection.CreateTable<QuestEvent>();
						connection.CreateTable<RewardDealSet>();
						connection.CreateTable<RewardDealSetContent>();
						// The importers run in a fixed order because several later constructors
						// take lists gathered by earlier importers, such as meta categories,
						// furniture types, quest events, products, customizations, characters and
						// slideshows. An importer must stay after every importer whose data it is
						// given.
						StyleGroupsImporter styleGroupsImporter = new StyleGroupsImporter("OMG Balancing - StyleGroups.csv");
						styleGroupsImporter.Import();
						GlobalGroupsImporter globalGroupsImporter = new GlobalGroupsImporter("OMG Balancing - GlobalGroups.csv");
						globalGroupsImporter.Import();
						MysteryBoxRewardTypeImporter mysteryBoxRewardTypeImporter = new MysteryBoxRewardTypeImporter("OMG Balancing - MysteryBoxRewardType.csv");
						mysteryBoxRewardTypeImporter.Import();
						ColorTagImporter colorTagImporter = new ColorTagImporter("OMG Balancing - Color.csv");
						colorTagImporter.Import();
						FeatureTagImporter featureTagImporter = new FeatureTagImporter("OMG Balancing - Feature.csv");
						featureTagImporter.Import();
						MetaCategoryImporter metaCategoryImporter = new MetaCategoryImporter("OMG Balancing - MetaCat.csv");
						metaCategoryImporter.Import();
						ItemImporter itemImporter = new ItemImporter("Item - OMG - Item.csv");
						itemImporter.Import();
						PropsImporter propsImporter = new PropsImporter("OMG Balancing - Props.csv");
						propsImporter.Import();
						QuestEventImporter questEventImporter = new QuestEventImporter("Quests++ OMG - QuestEvent.csv");
						questEventImporter.Import();
						// FurnitureTypeImporter needs the meta categories imported just above. Its
						// furniture types are then handed to ProductBehaviourImporter,
						// AssetImporter and FurnitureImporter.
						FurnitureTypeImporter furnitureTypeImporter = new FurnitureTypeImporter("OMG Balancing - FurniType.csv", metaCategoryImporter.ImportedMetaCategories);
						furnitureTypeImporter.Import();
						ProductBehaviourImporter productBehaviourImporter = new ProductBehaviourImporter("OMG Balancing - Product Behaviour.csv", furnitureTypeImporter.ImportedFurnitureTypes);
						productBehaviourImporter.Import();
						AssetImporter assetImporter = new AssetImporter("Product - OMG - Product.csv", furnitureTypeImporter.ImportedFurnitureTypes, questEventImporter.importedQuestEvent);
						// A few importers receive the connection directly in Import, while most
						// are called with no argument.
						assetImporter.Import(connection);
						BrandImporter brandImporter = new BrandImporter("OMG Balancing - Brand.csv");
						brandImporter.Import();
						// The brand list is kept for BalancingExporter.GenerateBundlingTable at
						// the end of the build.
						List<ContestBrand> contestBrandList = brandImporter.getList();
						CategoryImporter categoryImporter = new CategoryImporter("OMG Balancing - Category.csv", metaCategoryImporter.ImportedMetaCategories);
						categoryImporter.Import();
						LevelConfigImporter levelConfigImporter = new LevelConfigImporter("OMG Balancing - Level.csv");
						levelConfigImporter.Import();
						VIPLevelConfigImporter vipLevelConfigImporter = new VIPLevelConfigImporter("OMG Balancing - VIP.csv");
						vipLevelConfigImporter.Import();
						SlotImporter slotImporter = new SlotImporter("OMG Balancing - Slots.csv");
						slotImporter.Import();
						BoutiqueImporter boutiqueImporter = new BoutiqueImporter("OMG Balancing - Boutique.csv");
						boutiqueImporter.Import();
						ExpandBoutiqueImporter expandBoutiqueImporter = new ExpandBoutiqueImporter("OMG Balancing - ExpandBoutique.csv");
						expandBoutiqueImporter.Import();
						FurnitureImporter furnitureImporter = new FurnitureImporter("OMG Balancing - Furni.csv", furnitureTypeImporter.ImportedFurnitureTypes, furnitureTypeImporter.DisplayNameToNameDictionary, questEventImporter.importedQuestEvent);
						furnitureImporter.Import(connection);
						ManufacturerImporter manufacturerImporter = new ManufacturerImporter("OMG Balancing - Manufacturer.csv");
						manufacturerImporter.Import();
						CharacterImporter characterImporter = new CharacterImporter("Quests++ OMG - Character.csv");
						characterImporter.Import();
						CharacterOutfitImporter characterOutfitImporter = new CharacterOutfitImporter("Quests++ OMG - Outfits.csv", characterImporter.ImportedCharacters);
						characterOutfitImporter.Import();
						CustomerNameImporter customerNameImporter = new CustomerNameImporter("OMG Balancing - Customers.csv");
						customerNameImporter.Import();
						RushSlotImporter rushSlotImporter = new RushSlotImporter("OMG Balancing - Rush.csv");
						rushSlotImporter.Import();
						FloorTileImporter floorTileImporter = new FloorTileImporter("OMG Balancing - Tile.csv", questEventImporter.importedQuestEvent);
						floorTileImporter.Import(connection);
						WallpaperImporter wallpaperImporter = new WallpaperImporter("OMG Balancing - Wall.csv", questEventImporter.importedQuestEvent);
						wallpaperImporter.Import(connection);
						// YouCustomizationImporter receives the asset and JSON ids gathered by
						// ItemImporter, so it must run after ItemImporter.
						YouCustomizationImporter youCustomizationImporter = new YouCustomizationImporter("OMG Balancing - Look.csv", questEventImporter.importedQuestEvent, itemImporter.ImportedAssetId, itemImporter.ImportedJsonId);
						youCustomizationImporter.Import(connection);
						var dicdt = assetImporter.DailyItemCount.ToDictionary(pair => pair.Key, pair => pair.Value + (youCustomizationImporter.DailyItemCount.ContainsKey(pair.Key) ? youCustomizationImporter.DailyItemCount[pair.Key] : 0));
						string createDate = string.Empty;
						MysterySetImporter mysterySetImporter = new MysterySetImporter("OMG Balancing - MysterySet.csv", assetImporter.ImportedProducts, youCustomizationImporter.ImportedYouCustomizations);
						mysterySetImporter.Import();
						MysterySetContentImporter mysterySetContentImporter = new MysterySetContentImporter("OMG Balancing - MysterySetContent.csv", assetImporter.ImportedProducts, youCustomizationImporter.ImportedYouCustomizations);
						mysterySetContentImporter.Import();
						PoseImporter poseImporter = new PoseImporter("OMG Balancing - Pose.csv", questEventImporter.importedQuestEvent);
						poseImporter.Import();
						ExpressionImporter expressionImporter = new ExpressionImporter("OMG Balancing - Expression.csv", questEventImporter.importedQuestEvent);
						expressionImporter.Import();
						OccasionsImporter occasionsImporter = new OccasionsImporter("Quests++ OMG - Occasions.csv");
						occasionsImporter.Import();
						AnimationImporter animationImporter = new AnimationImporter("OMG Balancing - Animation.csv");
						animationImporter.Import();
						
						CountryBundleLevelImporter countryBundleLevelImporter = new CountryBundleLevelImporter("OMG Balancing - CountryBundleLevel.csv");
						countryBundleLevelImporter.Import();
						SpecialDealImporter specialDealImporter = new SpecialDealImporter("OMG Balancing - Deals.csv");
						specialDealImporter.Import();
						SpecialDealContentImporter specialDealContentImporter = new SpecialDealContentImporter("OMG Balancing - DealContents.csv", assetImporter.ImportedProducts, youCustomizationImporter.ImportedYouCustomizations);
						specialDealContentImporter.Import();
						RewardDealSetImporter rewardDealSetImporter = new RewardDealSetImporter("OMG Balancing - RewardDealSet.csv", specialDealImporter.ImportedDeals);
						rewardDealSetImporter.Import();
						RewardDealSetContentImporter rewardDealSetContentImporter = new RewardDealSetContentImporter("OMG Balancing - RewardDealSetContent.csv", assetImporter.ImportedProducts, youCustomizationImporter.ImportedYouCustomizations);
						rewardDealSetContentImporter.Import();
						
						SlideBGImporter slideBGImporter = new SlideBGImporter("Quests++ OMG - DialogBG.csv");
						slideBGImporter.Import();
						SlideshowImporter slideshowImporter = new SlideshowImporter ("Quests++ OMG - Dialog.csv", characterImporter.ImportedCharacters, animationImporter.ImportedAnimationIds, slideBGImporter.SlideBGList);
						slideshowImporter.Import ();
						TaskImporter taskImporter = new TaskImporter ("Quests++ OMG - Task.csv", slideshowImporter.ImportedSlideshow);
						taskImporter.Import ();
						// QuestImporter takes lists from twelve earlier importers, so it runs
						// after all of them. Characters then receive their quest ids from the
						// resulting QuestDict.
						QuestImporter questImporter = new QuestImporter ("Quests++ OMG - Quest.csv",
							characterImporter.ImportedCharacters, 
							taskImporter.ImportedTasks,
							slideshowImporter.ImportedSlideshow,
							furnitureImporter.ImportedFurnitures,
							assetImporter.ImportedProducts,
							wallpaperImporter.ImportedWallpapers,
							floorTileImporter.ImportedFloorTiles,
							youCustomizationImporter.ImportedYouCustomizations,
							poseImporter.ImportedPoses,
							expressionImporter.ImportedExpressions,
							occasionsImporter.ImportedOccasions,
							questEventImporter.importedQuestEvent);
						questImporter.Import ();

						characterImporter.InsertQuestID(questImporter.QuestDict);
						QuickSellImporter quickSellImporter = new QuickSellImporter ("OMG Balancing - QuickSell.csv");
						quickSellImporter.Import ();

						ContestImporter contestImporter = new ContestImporter ("OMG Challenges - Challenges.csv");
						contestImporter.Import (connection);

						// The requirement importer reads the same challenges CSV as
						// ContestImporter. Its Update step runs right after its Import, on the
						// same connection.
						ContestRequirementImporter crImporter = new ContestRequirementImporter ("OMG Challenges - Challenges.csv");
						crImporter.Import (connection);
						crImporter.Update (connection);

						ContestRewardItemTagImporter contestItemTagImporter = new ContestRewardItemTagImporter("OMG Challenges - AwardTags.csv");
						contestItemTagImporter.Import(connection);

						MannequinSettingImporter mannequinSettingImporter = new MannequinSettingImporter("OMG Balancing - Mannequin.csv");
						mannequinSettingImporter.Import ();

						TestAssetImporter testAssetImporter = new TestAssetImporter("OMG Balancing - Art Team - Asset Test.csv");
						testAssetImporter.Import ();

						AchievementImporter achievementImporter = new AchievementImporter("OMG Balancing - Achievements.csv");
						achievementImporter.Import ();

						GeneralConfigImporter generalConfigImporter = new GeneralConfigImporter("OMG Balancing - GeneralConfig.csv");
						generalConfigImporter.Import();
						
						// A second instance of the same importer type loads another CSV.
						GeneralConfigImporter generalConfigImporter2 = new GeneralConfigImporter("OMG Balancing - MysteryBoxConfig.csv");
						generalConfigImporter2.Import();

						EventNotificationImporter eventNotificationImporter = new EventNotificationImporter("OMG Balancing - EventNotification.csv");
						eventNotificationImporter.Import();

						AppLibrary3dLayerConflictImporter appLibrary3dLayerConflictImporter = new AppLibrary3dLayerConflictImporter("OMG Balancing 2 - AppLibrary3DLayerConflicts.csv");
						appLibrary3dLayerConflictImporter.Import();

						AppLibrary3dTextureLayerImporter appLibrary3dTextureLayerImporter = new AppLibrary3dTextureLayerImporter("OMG Balancing 2 - AppLibrary3dTextureLayer.csv");
						appLibrary3dTextureLayerImporter.Import();

						AppLibrary3dTemplateLayerImporter appLibrary3dTemplateLayerImporter = new AppLibrary3dTemplateLayerImporter("OMG Balancing 2 - AppLibrary3dTemplateLayer.csv");
						appLibrary3dTemplateLayerImporter.Import();

						AppLibrary3dLayerListImporter appLibrary3dLayerListImporter = new AppLibrary3dLayerListImporter("OMG Balancing 2 - AppLibrary3dLayerList.csv");
						appLibrary3dLayerListImporter.Import();

						// app_db_version is the last three digits of the whole seconds elapsed
						// between the Unix epoch, taken as local time, and now. If 12345 seconds
						// had passed, the text would be "12345" and the stored value "345". The
						// value repeats every 1000 seconds, and Substring needs at least three
						// digits.
						DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
						TimeSpan timeSpan = DateTime.Now - date;
						int secondsElapsed = (int)timeSpan.TotalSeconds;
						string secondsText = secondsElapsed.ToString();
						string dbModifiedTime = secondsText.Substring(secondsText.Length - 3);
						// save app db version here.
						GeneralConfig dbModifiedTimeEntity = new GeneralConfig();
						dbModifiedTimeEntity.Key = "app_db_version";
						dbModifiedTimeEntity.Value = dbModifiedTime;
						dbModifiedTimeEntity.Create();
						Debug.Log("app db version : " + dbModifiedTime);

						// list to dicts
						var categories = connection.Table<Category>().ToDictionary(x => x.CategoryId);
						var brands = connection.Table<Brand>().ToDictionary(x => x.BrandId);
						var items = connection.Table<Item>().ToDictionary(x => x.ItemId);
						var props = connection.Table<Props>().ToDictionary(x => x.PropsId);
						var furnitures = connection.Table<Furniture>().ToDictionary(x => x.FurnitureId);
						var wallpapers = connection.Table<Wallpaper>().ToDictionary(x => x.WallpaperId);
						var floorTiles = connection.Table<FloorTile>().ToDictionary(x => x.FloorTileId);
						var poses = connection.Table<Pose>().ToDictionary(x => x.PoseId);
						var expressions = connection.Table<Expression>().ToDictionary(x => x.ExpressionId);
						var mysterySetContents = connection.Table<MysterySetContent>().ToDictionary(x => x.MysterySetContentId);
						var specialDealContents = connection.Table<SpecialDealContent>().ToDictionary(x => x.SpecialDealContentId);

						// The dictionaries above are loaded once, and the passes below change and
						// save those same objects. A later pass therefore sees the edits made by
						// an earlier one.
						var products = connection.Table<Product>();
						// Collects, once per category, the category ids of items that got no
						// render queue, for the warning after the loop.
						List<int> noRenderQueueCategoryIds = new List<int>();
						foreach(Item item in items.Values)
						{
							int renderQueueLayerId = 0;
							bool hasConflictLayerId = false;
							// Conflict layers come from the item's texture entry when there is
							// one. Up to four ids are copied into ConflictLayerId1-4, and any ids
							// beyond the fourth are ignored.
							if (appLibrary3dTextureLayerImporter.Imported3dTextureLayers.ContainsKey(item.AppLibrary3DTextureId)) {
								hasConflictLayerId = true;
								List<int> currentConflictLayers = appLibrary3dTextureLayerImporter.Imported3dTextureLayers[item.AppLibrary3DTextureId];
								if (currentConflictLayers.Count > 0) {
									item.ConflictLayerId1 = currentConflictLayers[0];
								}
								if (currentConflictLayers.Count > 1) {
									item.ConflictLayerId2 = currentConflictLayers[1];
								}
								if (currentConflictLayers.Count > 2) {
									item.ConflictLayerId3 = currentConflictLayers[2];
								}
								if (currentConflictLayers.Count > 3) {
									item.ConflictLayerId4 = currentConflictLayers[3];
								}
							}
							// The template entry always supplies the render-queue layer (its first
							// id), but supplies conflict layers only when no texture entry did.
							// With texture layers [7, 9] and template layers [3, 5], the item gets
							// conflict ids 7 and 9 and render layer 3.
							if (appLibrary3dTemplateLayerImporter.Imported3dTemplateLayerLayers.ContainsKey(item.AppLibrary3DTemplateId)) {
								List<int> currentTemplateLayers = appLibrary3dTemplateLayerImporter.Imported3dTemplateLayerLayers[item.AppLibrary3DTemplateId];
								if (currentTemplateLayers.Count > 0) {
									renderQueueLayerId = currentTemplateLayers[0];
								}
								if (!hasConflictLayerId) {
									if (currentTemplateLayers.Count > 0) {
										item.ConflictLayerId1 = currentTemplateLayers[0];
									}
									if (currentTemplateLayers.Count > 1) {
										item.ConflictLayerId2 = currentTemplateLayers[1];
									}
									if (currentTemplateLayers.Count > 2) {
										item.ConflictLayerId3 = currentTemplateLayers[2];
									}
									if (currentTemplateLayers.Count > 3) {
										item.ConflictLayerId4 = currentTemplateLayers[3];
									}
								}
							}

							int temp = 0;
							// The render layer is looked up in the layer list's render-queue map,
							// and an item with no template entry looks up layer 0. A miss leaves
							// RenderQueue as loaded and records the item's category.
							bool hashTemplateLayer3D = appLibrary3dLayerListImporter.Imported3dTextureLayerRenderQueue.TryGetValue(renderQueueLayerId, out temp);
							if (hashTemplateLayer3D) {
								item.RenderQueue = temp;
							} else {
								if (!noRenderQueueCategoryIds.Contains(item.CategoryId)) {
									noRenderQueueCategoryIds.Add(item.CategoryId);
								}
							}

							// Each item is saved here whether or not anything changed.
							item.Save();
						}
						// The warning is logged even when the list is empty, in which case it
						// names no category.
						string result = "Cat: " + string.Join(",", noRenderQueueCategoryIds.Select(i => i.ToString()).ToArray()) + " have no render queue. Please check";
						Debug.LogWarning(result);
						// Product pass: tags the product's item and copies that item's category to
						// the product. For 3D items it then gives every item sharing the same
						// AppLibrary3DAssetId its own category's meta and parent category, plus
						// the product's brand. A failing product is logged with its ids, and the
						// loop moves on.
						foreach(var product in products) {
							try {
								// A product points at an item or, when ItemId is 0, at a props
								// row; when both are 0 nothing happens. An unknown id throws
								// KeyNotFoundException, which the catch below logs.
								if(product.ItemId != 0) {
									Item item = items[product.ItemId];
									// Tags are appended with a trailing comma, "Product," and, for
									// quest unlocks, "QuestReward,". An item named by two products
									// gets "Product," twice.
									item.ItemType += "Product,";
									if (product.UnlockQuestId > 0) {
										item.ItemType += "QuestReward,";
									}
									item.Save();
									product.CategoryId = item.CategoryId;
									product.Save();
									// Items with AssetType json stop here, so they keep their own
									// category data and brand. Only 3D assets go through the
									// shared-asset loop.
									if (item.AssetType == "json") {
										continue;
									}
									// The list includes the product's own item. ParentCategoryId
									// is overwritten only when the category has a positive parent,
									// so a top-level category leaves any earlier value in place. A
									// missing category only logs a warning; the brand is still set
									// and the item saved.
									foreach(var currentItem in items.Values.Where(x => x.AppLibrary3DAssetId == item.AppLibrary3DAssetId).ToList()) {
										try {
											item = currentItem;
											Category category = categories[item.CategoryId];
											item.MetaCategoryId = category.MetaCategoryId;
											if(category.ParentCategoryId > 0)
												item.ParentCategoryId = category.ParentCategoryId;
										}
										catch (Exception) {
											Debug.LogWarning("Category not ready:" + item.CategoryId + ":: item id : " + item.ItemId);
										}
										// Due to asset overwritting happen,use product brand id as item brand id.
										item.BrandId = product.BrandId;
										item.Save();
									}
								} else if(product.PropsId != 0) {
									var prop = props[product.PropsId];
									product.CategoryId = prop.CategoryId;	
									product.Save();
								}
							} catch (Exception e) {
								Debug.LogError("product: " + product.ProductId + " itemId:" + product.ItemId + " PropsId:" + product.PropsId + " have problem");
								Debug.LogException(e);
							}
						}
						// Customization pass, like the product pass but without touching brands.
						// The item is tagged "Look," (plus "QuestReward," for quest unlocks) and
						// gets meta and parent category from its category. A missing item or
						// category throws into the catch, which logs the item id and moves to the
						// next customization.
						var customisations = connection.Table<YouCustomization>();
						foreach(YouCustomization youCustomization in customisations) {
							try {
								Item item = items[youCustomization.ItemId];
								item.ItemType += "Look,";
								if (youCustomization.UnlockQuestId > 0) {
									item.ItemType += "QuestReward,";
								}
								item.Save();

								// An asset id above 0 spreads the category data to every item
								// sharing that 3D asset. Otherwise only this item is updated.
								if (item.AppLibrary3DAssetId > 0) {
									foreach(var currentItem in items.Values.Where(x => x.AppLibrary3DAssetId == item.AppLibrary3DAssetId)) {
										item = currentItem;
										Category category = categories[item.CategoryId];
										item.MetaCategoryId = category.MetaCategoryId;
										if(category.ParentCategoryId > 0)
											item.ParentCategoryId = category.ParentCategoryId;
										item.Save();
									}
								} else {
									Category category = categories[item.CategoryId];
									item.MetaCategoryId = category.MetaCategoryId;
									if(category.ParentCategoryId > 0)
										item.ParentCategoryId = category.ParentCategoryId;
									item.Save();
								}
							} catch(Exception e) {
								Debug.LogWarning("item id:" + youCustomization.ItemId);
								Debug.LogException(e);
							}
						}
						//MysterySetContent
						foreach (var mysterySetContent in mysterySetContents) {
							// Writes each mystery set content's set id into CollectionId on the
							// row it names, chosen by content type. Items are looked up with
							// TryGetValue, so an unknown item id is skipped. The other types use
							// the indexer, so an unknown id throws KeyNotFoundException; with no
							// catch in this loop, the exception leaves the transaction lambda.
							var content = mysterySetContent.Value;
							if (content.ContentTypeName.Equals("item")) 
							{
								Item item;
								if (items.TryGetValue(content.ContentId, out item))
								{
									if (item != null)
									{
										item.ItemType += "MysterySet,";
										item.CollectionId = content.MysterySetId;
										item.Save();
									}
								} 
							} 
							else if (content.ContentTypeName.Equals("prop")) 
							{
								Props prop = props[content.ContentId];
								if (prop != null)
								{
									prop.CollectionId = content.MysterySetId;
									prop.Save();
								}
							}
							else if (content.ContentTypeName.Equals("furniture"))
							{
								Furniture furniture = furnitures[content.ContentId];
								if (furniture != null)
								{
									furniture.CollectionId = content.MysterySetId;
									furniture.Save();
								}
							}
							else if (content.ContentTypeName.Equals("wallpaper"))
							{
								Wallpaper wallpaper = wallpapers[content.ContentId];
								if (wallpaper != null)
								{
									wallpaper.CollectionId = content.MysterySetId;
									wallpaper.Save();
								}
							}
							else if (content.ContentTypeName.Equals("floor_tile"))
							{
								FloorTile floorTile = floorTiles[content.ContentId];
								if (floorTile != null) 
								{
									floorTile.CollectionId = content.MysterySetId;
									floorTile.Save();
								}
							}
						}

						// Special deal pass. It first tags the unlocked item with the content
						// type. Then, for content type specialdeal, it stores ContentDealId as
						// DealId on the unlocked row of the named kind.
						foreach (var specialDealContent in specialDealContents) 
						{
							var content = specialDealContent.Value;

							// The tag is the content type followed by a comma, so content type vip
							// adds "vip,". Unknown item ids are skipped by the ContainsKey test.
							if (content.UnlockType.Equals("item") && items.ContainsKey(content.UnlockId)) {
								var unlockitem = items[content.UnlockId];
								unlockitem.ItemType += string.Format("{0},", content.ContentTypeName);
								unlockitem.Save();
							}
							
							if (content.ContentTypeName.Equals("specialdeal"))
							{
								try
								{
									// Each kind uses its dictionary's indexer, so an unknown
									// unlock id throws into the catch below.
									if (content.UnlockType.Equals("item"))
									{
										var item = items[content.UnlockId];
										if (item != null)
										{
											item.DealId = content.ContentDealId;
											item.Save();
										}
									}
									else if (content.UnlockType.Equals("prop"))
									{
										var prop = props[content.UnlockId];
										if (prop != null)
										{
											prop.DealId = content.ContentDealId;
											prop.Save();
										}
									}
									else if (content.UnlockType.Equals("furniture"))
									{
										var furniture = furnitures[content.UnlockId];
										if (furniture != null)
										{
											furniture.DealId = content.ContentDealId;
											furniture.Save();
										}
									}
									else if (content.UnlockType.Equals("wallpaper"))
									{
										var wallpaper = wallpapers[content.UnlockId];
										if (wallpaper != null)
										{
											wallpaper.DealId = content.ContentDealId;
											wallpaper.Save();
										}
									}
									else if (content.UnlockType.Equals("floor_tile"))
									{
										var floorTile = floorTiles[content.UnlockId];
										if (floorTile != null)
										{
											floorTile.DealId = content.ContentDealId;
											floorTile.Save();
										}
									}
									else if (content.UnlockType.Equals("pose"))
									{
										var pose = poses[content.UnlockId];
										if (pose != null)
										{
											pose.DealId = content.ContentDealId;
											pose.Save();
										}
									}
									else if (content.UnlockType.Equals("expression"))
									{
										var expression = expressions[content.UnlockId];
										if (expression != null)
										{
											expression.DealId = content.ContentDealId;
											expression.Save();
										}
									}
								}
								catch (Exception e)
								{
									Debug.LogError("ContentDealId: " + content.ContentDealId + "unlock id: "+ content.UnlockId);
									Debug.LogException(e);
									// Only this content is skipped. The remaining contents,
									// passes, default furniture and the bundling table still run.
									continue;
								}
							}
						}


						// Contest pass. Every contest's RewardGreatValue must be a known item id.
						// The first contest whose id is missing throws, which ends the transaction
						// lambda, so the passes after it, the default furniture and the bundling
						// table do not run.
						var contests = connection.Table<Contest> ();
						foreach (var contest in contests) {
							if (!items.ContainsKey(contest.RewardGreatValue))
								throw new Exception("contest : " + contest.ContestId + " " + contest.Title + " Item ID not FOUND: " + contest.RewardGreatValue);

							Item item = items[contest.RewardGreatValue];
							// Every item sharing the reward item's 3D asset id, the reward item
							// included, becomes an award item with a "ContestReward," tag and its
							// category's meta and parent category. If the reward item's asset id
							// is 0, every item whose asset id is 0 matches.
							foreach (var currentItem in items.Where(x => x.Value.AppLibrary3DAssetId == item.AppLibrary3DAssetId).ToList()) {
								item = currentItem.Value;
								item.ItemType += "ContestReward,";
								item.IsAwardItem = true;
								//  KeyNotFoundException: The given key was not present in the dictionary. System.Collections.Generic.Dictionary
								if (!categories.ContainsKey(item.CategoryId)) {
									Debug.LogError(string.Format("category id not in list -> item id : {0} , category id : {1} ", item.ItemId, item.CategoryId));
								}
								// The check above only logs. This lookup then throws for the same
								// missing category, and the catch turns that into a warning so the
								// item is still saved.
								try {
									Category category = categories[item.CategoryId];
									item.MetaCategoryId = category.MetaCategoryId;
									if (category.ParentCategoryId > 0)
										item.ParentCategoryId = category.ParentCategoryId;
								} catch (Exception) {
									Debug.LogWarning("Category not ready:" + item.CategoryId);
								}
								item.Save();
							}
						}

						// The next three passes only append tags: "MysterySetReward," to mystery
						// set reward items, "RewardDealSetContent," to reward deal set items, and
						// "CharacterItem," to items listed for characters. Each pass skips ids
						// that are not in the item dictionary.
						var mysterySets = connection.Table<MysterySet>();
						foreach (var mysterySet in mysterySets) 
						{
							if (mysterySet.RewardContentTypeName.Equals("item") && items.ContainsKey(mysterySet.RewardContentId))
							{
								Item rewardItem = items[mysterySet.RewardContentId];
								rewardItem.ItemType += "MysterySetReward,";
								rewardItem.Save();
							}
						}

						var rewardDealSetContents = connection.Table<RewardDealSetContent>();
						foreach (var setContent in rewardDealSetContents) 
						{
							if (setContent.ContentTypeName.Equals("item") && items.ContainsKey(setContent.ContentId))
							{
								Item rewardItem = items[setContent.ContentId];
								rewardItem.ItemType += "RewardDealSetContent,";
								rewardItem.Save();
							}
						}

						var characterItems = connection.Table<CharacterItem>();
						foreach(CharacterItem item in characterItems) 
						{
							if (items.ContainsKey(item.ItemId))
							{
								Item rewardItem = items[item.ItemId];
								rewardItem.ItemType += "CharacterItem,";
								rewardItem.Save();
							}
						}

						// Adds default furniture placements for boutiques 1 and 2. Furniture is
						// found by FurnitureName with First(), which throws when no row has that
						// name, and each placement takes the first FurnitureColor row of its
						// furniture. A throw skips every placement after it and is logged below,
						// while placements already created stay.
						try
						{
							int Rack16Id = connection.Table<Furniture>()
								.Where(x => x.FurnitureName == "Rack16").First().FurnitureId;

							int Register4Id = connection.Table<Furniture>()
								.Where(x => x.FurnitureName == "Register4").First().FurnitureId;

							int Deco1PlantId = connection.Table<Furniture>()
								.Where(x => x.FurnitureName == "Deco1Plant").First().FurnitureId;
							int Fitting1 = connection.Table<Furniture>()
								.Where(x => x.FurnitureName == "Fitting1").First().FurnitureId;
							
							var fur = new BoutiqueDefaultFurniture();
							fur.BoutiqueId = 1;
							fur.FurnitureId = Rack16Id;
							fur.PositionX = 1.5f;
							fur.PositionZ = 3.5f;
							fur.RotationY = 90;
							fur.FurnitureColorId = connection.Table<FurnitureColor>()
								.Where(x => x.FurnitureId == Rack16Id).First().FurnitureColorId;
							fur.Create();	
							
							fur = new BoutiqueDefaultFurniture();
							fur.BoutiqueId = 1;
							fur.FurnitureId = Register4Id;
							fur.PositionX = 5.5f;
							fur.PositionZ = 3.5f;
							fur.RotationY = 450;
							fur.FurnitureColorId = connection.Table<FurnitureColor>()
								.Where(x => x.FurnitureId == Register4Id).First().FurnitureColorId;
							fur.Create();

							fur = new BoutiqueDefaultFurniture();
							fur.BoutiqueId = 1;
							fur.FurnitureId = Deco1PlantId;
							fur.PositionX = 1.5f;
							fur.PositionZ = 1.5f;
							fur.RotationY = 0;
							fur.FurnitureColorId = connection.Table<FurnitureColor>()
								.Where(x => x.FurnitureId == Deco1PlantId).First().FurnitureColorId;
							fur.Create();
							
							fur = new BoutiqueDefaultFurniture();
							fur.BoutiqueId = 1;
							fur.FurnitureId = Fitting1;
							fur.PositionX = 1.5f;
							fur.PositionZ = 7.5f;
							fur.RotationY = 450;
							fur.FurnitureColorId = connection.Table<FurnitureColor>()
								.Where(x => x.FurnitureId == Fitting1).First().FurnitureColorId;
							fur.Create();
							
							// Deco1Plant is placed a second time at another spot, so boutique 1
							// gets five placements from four furniture rows.
							fur = new BoutiqueDefaultFurniture();
							fur.BoutiqueId = 1;
							fur.FurnitureId = Deco1PlantId;
							fur.PositionX = 6.5f;
							fur.PositionZ = 2.5f;
							fur.RotationY = 0;
							fur.FurnitureColorId = connection.Table<FurnitureColor>()
								.Where(x => x.FurnitureId == Deco1PlantId).First().FurnitureColorId;
							fur.Create();

							// The harbor boutique (2) starts with its own rack, counter, palm and
							// fitting room, placed as the main street's.
							var harborDefaults = new[] {
								new { Name = "Rack20", X = 1.5f, Z = 3.5f, Rotation = 90 },
								new { Name = "Register5", X = 5.5f, Z = 3.5f, Rotation = 450 },
								new { Name = "Deco2Palm", X = 1.5f, Z = 1.5f, Rotation = 0 },
								new { Name = "Fitting2", X = 1.5f, Z = 7.5f, Rotation = 450 } };
							// Boutique 2 placements come from the table above, with one furniture
							// lookup, one colour lookup and one Create per entry.
							foreach (var harbor in harborDefaults)
							{
								string name = harbor.Name;
								int furnitureId = connection.Table<Furniture>().Where(x => x.FurnitureName == name).First().FurnitureId;
								fur = new BoutiqueDefaultFurniture();
								fur.BoutiqueId = 2;
								fur.FurnitureId = furnitureId;
								fur.PositionX = harbor.X;
								fur.PositionZ = harbor.Z;
								fur.RotationY = harbor.Rotation;
								fur.FurnitureColorId = connection.Table<FurnitureColor>()
									.Where(x => x.FurnitureId == furnitureId).First().FurnitureColorId;
								fur.Create();
							}
						}
						catch (Exception ex)
						{
							Debug.LogError("Error: Create Initial furniture failed");
							Debug.LogException(ex);
						}
						// Runs last, after all link-up passes and the default furniture, with the
						// brand list read from BrandImporter earlier in the build.
						BalancingExporter balancingExporter = new BalancingExporter();
						balancingExporter.GenerateBundlingTable(connection, contestBrandList);

						Debug.Log("import end");
						EndProfile("CreateTable");
					});
				} catch(Exception e) {
					Debug.LogException(e);
				}
				// Restored inside the using block, before the connection is disposed.
				IDataAccessObjectExtensionMethods.Connection = backup;
				Debug.Log("CREATE DB END");
			}
		}
		
		/// <summary>
		/// Creates the user database at path. It logs whether the file already exists and, when it
		/// does not, writes a small text file next to it as a write probe. It then creates the user
		/// tables and one UserData row in a transaction, closes the connection and logs the file
		/// size. Errors in the transaction are logged, not rethrown.
		/// </summary>
		public void CreateUserDb (string path)
		{
			Debug.LogError("Creating userdb:" + path);
			if (File.Exists(path))
			{
				Debug.LogError("Userdb exists!!!");
				FileInfo info = new FileInfo(path);
				Debug.LogError("USer db size:" + info.Length);
			}
			else
			{
				try
				{
					Debug.LogError("Can't find it!!!!:Faking it");
					// The probe writes path plus .txt, not the database file, and logs that file's
					// size. A failure is logged and creation continues.
					TextWriter writer = new StreamWriter(path + ".txt");
					writer.WriteLine("Blahs!!!");
					writer.Close();
					Debug.LogError("Should be ok!!");

					FileInfo info = new FileInfo(path + ".txt");
					Debug.LogError("File size:" + info.Length);
				}
				catch (Exception ex)
				{
					Debug.LogError("Unable to create file at that path!!!");
				}
				
			}
			// Unlike CreateAppDb, this connection is not in a using block. It is closed explicitly
			// after the transaction, whether or not the transaction threw.
			SQLiteConnection connection = new SQLiteConnection(path, false);
			ISQLiteConnection backup = IDataAccessObjectExtensionMethods.Connection;
			IDataAccessObjectExtensionMethods.Connection = connection;
			try {
				connection.RunInTransaction (() => {
					Debug.Log("Running in transaction");
					connection.CreateTable<UserCharacter> ();
					connection.CreateTable<UserCharacterWornItem> ();
					connection.CreateTable<UserData> ();
					connection.CreateTable<UserFurniture> ();
					connection.CreateTable<UserFurnitureInventory> ();
					connection.CreateTable<UserSlot> ();
					connection.CreateTable<UserProduct> ();
					connection.CreateTable<UserQuest> ();
					connection.CreateTable<UserTask> ();
					connection.CreateTable<UserBoutique> ();
					connection.CreateTable<UserWallpaperInventory> ();
					connection.CreateTable<UserFloorTileInventory> ();
					connection.CreateTable<UserUnlockItem> ();
					connection.CreateTable<UserUnlockCharacter> ();
					connection.CreateTable<UserContest> ();
					connection.CreateTable<UserMannequinWornItem> ();
					connection.CreateTable<UserCharacterEquipped> ();
					connection.CreateTable<UserSpecialDeal> ();
					connection.CreateTable<UserConfig> ();
					connection.CreateTable<UserVIPRewardItem> ();

					// The starting player: UserId 1, level 1, zero coins, gems, XP and VIP level
					// and points, sign-out time now, first-launch flag set, and the current app
					// version as PreviousVersion.
					var user = new UserData();
					user.UserId = 1;
					user.GameTime = 0f;
					user.SignOutTime = DateTime.Now;
					user.UserVIP_Level = 0;
					user.UserVIP_Pt = 0;
					user.UserCoin = 0;
					user.UserGem = 0;
					user.UserLevel = 1;
					user.UserXp = 0;
					user.IsFirstLaunch = true;
					user.PreviousVersion = ApplicationDetails.CurrentDetails.ApplicationVersion;
					user.SuccessfulAssistCount = 0;
					user.Create();
				});
			} catch (Exception e) {
				Debug.LogError("Some kind of exception happened while creating db:" + e.Message);
				Debug.LogException(e);
			}
			connection.Close();
			Debug.LogError("Connection closed on the user db!");
			FileInfo infol = new FileInfo(path);
			Debug.LogError("Newly created user db size:" + infol.Length);

			// Restored only at the end, after the close and the size log.
			IDataAccessObjectExtensionMethods.Connection = backup;
		}

		/// <summary>
		/// Deletes user.db and playerPrefs.db from the secure documents folder, each only if
		/// present. No connection is closed here.
		/// </summary>
		public void DeleteUserDb() {
			string bPath = StoragePath.Instance.GetSecureDocumentPath("user.db");

			if (File.Exists(bPath))
			{
				File.Delete(bPath);
			}
			
			string player = StoragePath.Instance.GetSecureDocumentPath("playerPrefs.db");
			if (File.Exists(player))
			{
				File.Delete(player);
			}
		}

		/// <summary>
		/// Writes sql_contest_tool_data.sql into the process's current directory. The file holds
		/// the output of _exportItemDataForContestQuery first, then dumps of the ContestRequirement
		/// and ContestRequirementContent tables. The whole run sits inside RunInTransaction, and
		/// errors are logged with Debug.Log.
		/// </summary>
		public void GeneratingContestToolSql(string path) {
			using (SQLiteConnection connection = new SQLiteConnection (path, false))
			{
				ISQLiteConnection backup = IDataAccessObjectExtensionMethods.Connection;
				IDataAccessObjectExtensionMethods.Connection = connection;
				try {
					connection.RunInTransaction (() => {
						Debug.Log("Start generating contest_tool_data.sql");
						string contestToolDataSql = string.Empty;
						// BrandImporter is constructed here, but Import is not called; the list
						// comes straight from getList.
						BrandImporter brandImporter = new BrandImporter("OMG Balancing - Brand.csv");
						List<ContestBrand> contestBrandList = brandImporter.getList();
						contestToolDataSql = _exportItemDataForContestQuery(contestBrandList, connection);
						contestToolDataSql += _exportQueryToContestToolsSql(connection.GetMapping<ContestRequirement>(),connection);
						contestToolDataSql += _exportQueryToContestToolsSql(connection.GetMapping<ContestRequirementContent>(),connection);

						File.WriteAllText("sql_contest_tool_data.sql", contestToolDataSql);
						Debug.Log("finish generating contest_tool_data.sql");
					});
				} catch (Exception e) {
					Debug.Log(e.ToString());
				}
				IDataAccessObjectExtensionMethods.Connection = backup;
			}
		}
		
		/// <summary>
		/// Turns every row of a mapped table into INSERT statements of up to 500 rows each. Every
		/// value is quoted as a string with single quotes doubled, and null or empty cells are
		/// written as ''. Each finished statement is added to _Results. An empty table returns an
		/// empty string and adds nothing.
		/// </summary>
		string _exportQuery(TableMapping mapping, SQLiteConnection connection)
		{
			var columns = string.Empty;
			foreach(var col in mapping.Columns)
			{
				columns += col.Name;
				// A reference comparison with the last column: every name except the last gets a
				// comma.
				if(col != mapping.Columns[mapping.Columns.Length - 1]) {
					columns += ",";
				}
			}
			var insertSql = string.Format("INSERT INTO {0} ({1}) VALUES ", mapping.TableName, columns);
			var results = connection.Query(string.Format("SELECT * from {0}", mapping.TableName));
			
			if(results.Count == 0) {
				return string.Empty;
			}
			// count starts at 1 and rises after each row, so it passes 500 on the 500th row, which
			// flushes the statement. For 1200 rows, _Results receives statements of 500, 500 and
			// 200 rows.
			var count = 1;
			var bulk = 500;
			foreach(var result in results) {
				var values = string.Empty;
				for(int i = 0; i < result.Length; i++) {
					var cell = result[i];
					string escapedValue = string.Empty;
					if(cell == null || cell.ToString().Length == 0) {
						escapedValue = string.Empty;
					} else {
						escapedValue = cell.ToString().Replace("'","''");
					}
					values += "'" + escapedValue + "'";
					if(i != result.Length - 1) {
						values += ",";
					}
				}
				// Each row ends with a comma, or with a semicolon when it is the table's final
				// row. On a flush that last character is replaced by a semicolon, so every
				// statement ends with a single ;.
				insertSql += string.Format("({0}){1}", values, (result == results[results.Count - 1]) ? ";" : ",");
				count++;
				if(count > bulk || result == results[results.Count - 1]) {
					insertSql = insertSql.Remove(insertSql.Length - 1);
					insertSql += ";";
					_Results.Add(insertSql);
					count = 1;
					insertSql = string.Format("INSERT INTO {0} ({1}) VALUES ", mapping.TableName, columns);
				}
			}
			
			Query += insertSql;
			return insertSql;
		}
		
		/// <summary>
		/// Creates every user table inside one transaction on the base class's connection. The list
		/// matches CreateUserDb plus UserMysteryBox and UserMysterySet, and no UserData row is
		/// inserted.
		/// </summary>
		public override void Upgrade (IList<int> previousVersion)
		{
			var connection = Connection;
			connection.RunInTransaction (() => {
				connection.CreateTable<UserCharacter> ();
				connection.CreateTable<UserCharacterWornItem> ();
				connection.CreateTable<UserData> ();
				connection.CreateTable<UserFurniture> ();
				connection.CreateTable<UserFurnitureInventory> ();
				connection.CreateTable<UserSlot> ();
				
				connection.CreateTable<UserProduct> ();
				connection.CreateTable<UserQuest> ();
				connection.CreateTable<UserTask> ();
				
				connection.CreateTable<UserBoutique> ();
				connection.CreateTable<UserWallpaperInventory> ();
				connection.CreateTable<UserFloorTileInventory> ();
				
				connection.CreateTable<UserUnlockItem> ();
				connection.CreateTable<UserUnlockCharacter> ();
				
				connection.CreateTable<UserContest> ();
				
				connection.CreateTable<UserMannequinWornItem> ();
				
				connection.CreateTable<UserCharacterEquipped> ();
				
				connection.CreateTable<UserSpecialDeal> ();
				
				connection.CreateTable<UserConfig> ();
				
				connection.CreateTable<UserVIPRewardItem> ();
				
				connection.CreateTable<UserMysteryBox> ();
				
				connection.CreateTable<UserMysterySet> ();
			});
		}

		/// <summary>
		/// Copies each listed preference that exists in Preferences into UserConfig, then inserts
		/// the init_key_2_36_0 marker with value 1. The marker is checked first, so once it is
		/// written, later calls copy nothing. No transaction is opened here.
		/// </summary>
		public void TransferPlayerPreference(ISQLiteConnection connection) {
			// transfer pref to userconfig
			var initKey = "init_key_2_36_0";
			var userConfig = connection.Table<UserConfig>().Where(x => x.Key == initKey).FirstOrDefault();
			if (userConfig == null) {
				List<string> preferenceList = new List<string>() {
					UserConfigKey.MusicOn,
					UserConfigKey.SfxOn,
					UserConfigKey.Device_ID,
					UserConfigKey.LastPlayDate,
					UserConfigKey.unlock_owned_floortile_2_32,
					UserConfigKey.CLUB_ID,
					UserConfigKey.first_version,
					UserConfigKey.userId,
					UserConfigKey.DaysPlayed,
					UserConfigKey.first_install_date,
					UserConfigKey.GlobalVideoLimitTody,
					UserConfigKey.unlock_owned_wallpaper_2_32,
					UserConfigKey.unlock_owned_furniture_1_19,
					UserConfigKey.CurrentBundleLevel,
					UserConfigKey.IsScheduleAllStockNotication,
					UserConfigKey.confirm_gem_look_purchases,
					UserConfigKey.confirm_order_unlock,
					UserConfigKey.IsScheduleChallengeResultNotication,
					UserConfigKey.confirm_gem_slot_purchase,
					UserConfigKey.confirm_quick_sell,
					UserConfigKey.user_sell_earn_history_max,
					UserConfigKey.user_sell_earn_monthly_max,
					UserConfigKey.user_sell_earn_monthly_day,
					UserConfigKey.TotalSessionTime,
					UserConfigKey.TotalYouDressup,
					UserConfigKey.DidCamZoomOut,
					UserConfigKey.UnuseSoldOutBoosterTime,
					UserConfigKey.TotalShowGreat,
					UserConfigKey.TotalBoughtSlot,
					UserConfigKey.RackTablesBought,
					UserConfigKey.FashionChallengesWins,
					UserConfigKey.CoinIapBalance,
					UserConfigKey.FurniMoved,
					UserConfigKey.BoutiqueChallengesWins,
					UserConfigKey.IsAskedNotication,
					UserConfigKey.TotalShowsEntered,
					UserConfigKey.PerferenceMigrated,
					UserConfigKey.GemIapBalance,
					UserConfigKey.TotalProfitGem,
					UserConfigKey.TotalVotingSessions,
					UserConfigKey.RecoloredTotal,
					UserConfigKey.user_boutique_offline,
					UserConfigKey.ABTestGroup,
					UserConfigKey.DidCamZoomIn,
					UserConfigKey.TotalMannequinDressup,
					UserConfigKey.user_sell_earn_history_date,
					UserConfigKey.user_sell_earn_monthly_date,
					UserConfigKey.CoinActionSequence,
					UserConfigKey.TotalOrderCount,
					UserConfigKey.TotalOtherStaffDressup,
					UserConfigKey.OtherFurniBought,
					UserConfigKey.TotalRackTablesCapacity,
					UserConfigKey.TipsBoosterTime,
					UserConfigKey.IsAllowNotification,
					UserConfigKey.TotalDiskFullPopups,
					UserConfigKey.WallpaperPainted,
					UserConfigKey.SoldOutBoosterTime,
					UserConfigKey.packetzoom_enabled,
					UserConfigKey.TotalDressupPreviewed,
					UserConfigKey.GemActionSequence,
					UserConfigKey.AIBuyTipsRevenue,
					UserConfigKey.TotalShowGood,
					UserConfigKey.TilePainted,
					UserConfigKey.CoinPurchaseSequence,
					UserConfigKey.contest_requirement_active_boutique_contest_id,
					UserConfigKey.TotalProfitCoins,
					UserConfigKey.TotalUserFinishedQuests,
					UserConfigKey.user_last_login_date,
					UserConfigKey.TotalShowsCollected,
					UserConfigKey.DidCamRotate,
					UserConfigKey.TotalItemsDesigned,
					UserConfigKey.RotateFurniTotal,
					UserConfigKey.AISalesRevenue,
					UserConfigKey.GemPurchaseSequence,
					UserConfigKey.TransactionSequence,
					UserConfigKey.PutbackTotal,
					UserConfigKey.IsScheduleFirstStockNotication,
					UserConfigKey.IsScheduleChallengeStartNotication,
					UserConfigKey.local_notification,
					UserConfigKey.CoinsTobeAddedToRegister,
					UserConfigKey.GooglePlayGameExplicitlySignOut,
					UserConfigKey.Received_IAP_OrderId,
					UserConfigKey.facebookId,
					UserConfigKey.NoFurnitureToSellNotify,
					UserConfigKey.RemoveFurnitureWithStock,
				};
				// Only keys that HasKey reports are copied, each read with GetString; missing keys
				// get no row.
				foreach (var key in preferenceList) {
					if (Preferences.Instance.HasKey(key)) {
						var config = new UserConfig();
						config.Key = key;
						config.Value = Preferences.Instance.GetString(key);
						connection.Insert(config);
					}
				}
				var initConfig = new UserConfig();
				initConfig.Key = initKey;
				initConfig.Value = "1";
				connection.Insert(initConfig);
			}
		}

		/// <summary>
		/// Loads every Product keyed by ProductId and hands the connection and that dictionary to
		/// ProductTimeExport, naming ProductTime.txt as its target. The table mapping names are
		/// logged first, and errors are logged, not rethrown.
		/// </summary>
		public void ExportProductTime (string path)
		{
			Debug.LogWarning (path);
			using (SQLiteConnection connection = new SQLiteConnection (path, false)) {
				try {
					connection.RunInTransaction (() => {
						Debug.LogWarning(string.Join("\n",connection.TableMappings.Select(x => x.TableName).ToArray()));
						var products = connection.Table<Product>().ToDictionary(x => x.ProductId);
						var importer = new ProductTimeExport(connection, "ProductTime.txt", products);
						importer.Export();
					});
				} catch (Exception e) {
					Debug.LogError(e);
				}
			}
		}

		/// <summary>
		/// Starts timing for tag. A new tag stores the freshly started stopwatch. A known tag
		/// resets and restarts its stored stopwatch, and the new one is dropped, so timing always
		/// runs from the latest call.
		/// </summary>
		public void StartProfile(string tag)
		{
      Stopwatch sw = Stopwatch.StartNew();
      if(!sws.ContainsKey(tag))
      {
        sws.Add(tag,sw);
        sw.Start();
      }
      else
      {
        sws[tag].Reset();
        sws[tag].Start();
      }
		}
    /// <summary>
    /// Logs the elapsed milliseconds for tag, labelled with checkPointName, without stopping the
    /// stopwatch. Unknown tags log nothing.
    /// </summary>
    public void LogProfile(string tag, string checkPointName)
    {
      if(sws.ContainsKey(tag))
      {
        UnityEngine.Debug.Log(tag+" Time: "+sws[tag].Elapsed.TotalMilliseconds+"ms at checkPoint: "+checkPointName);
      }
    }
		/// <summary>
		/// Logs the elapsed time and then stops the stopwatch. The entry stays in sws, so
		/// StartProfile can reuse it, and unknown tags are ignored.
		/// </summary>
		public void EndProfile(string tag)
		{
      if(sws.ContainsKey(tag))
      {
        UnityEngine.Debug.Log(tag+" Time: "+sws[tag].Elapsed.TotalMilliseconds+"ms");
        sws[tag].Stop();
      }
		}

		/// <summary>
		/// Dumps a whole mapped table as REPLACE INTO statements and returns the text. A column
		/// named order is wrapped in backticks, and backslashes are doubled before quotes are
		/// doubled, for a target that quotes identifiers with backticks and reads backslash as an
		/// escape. Null and empty cells become '', and an empty table returns an empty string.
		/// </summary>
		string _exportQueryToContestToolsSql(TableMapping mapping, SQLiteConnection connection)
		{
			var columns = string.Empty;
			foreach(var col in mapping.Columns)
			{
				string name = col.Name.Equals("order") ? string.Format("`{0}`", col.Name) : col.Name;
				columns += name;
				if(col != mapping.Columns[mapping.Columns.Length - 1]) {
					columns += ",";
				}
			}
			var bulk = 500;
			var count = 0;
			string contestToolDataSql = string.Format("REPLACE INTO {0} ({1}) VALUES \n", mapping.TableName, columns);
			var results = connection.Query(string.Format("SELECT * from {0}", mapping.TableName));
			if(results.Count == 0) {
				return string.Empty;
			}
			foreach(var result in results) {
				var values = string.Empty;
				for(int i = 0; i < result.Length; i++) {
					var cell = result[i];
					string escapedValue = string.Empty;
					if(cell == null || cell.ToString().Length == 0) {
						escapedValue = string.Empty;
					} else {
						escapedValue = cell.ToString().Replace("\\","\\\\");
						escapedValue = escapedValue.Replace("'","''");
					}
					values += "'" + escapedValue + "'";
					if(i != result.Length - 1) {
						values += ",";
					}
				}
				// A statement closes on the row that arrives after count has passed 500. count
				// rises once per row that does not close, so each full statement holds 502 rows.
				// With 1200 rows the output is statements of 502, 502 and 196 rows, the last one
				// closed by the final-row check. No new header follows when the closing row is the
				// final one.
				if(count > bulk) {
					count = 0;
					contestToolDataSql += string.Format("({0}){1}\n", values, ";\n");
					if (result != results[results.Count - 1]) {
						contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES \n", mapping.TableName, columns);
					}
				} else {
					count++;
					contestToolDataSql += string.Format("({0}){1}\n", values, (result == results[results.Count - 1]) ? ";\n" : ",");
				}
			}
			return contestToolDataSql;
		}

		/// <summary>
		/// Builds the contest tool's item SQL. It first reads Item, Furniture, Wallpaper,
		/// FloorTile, Product, Props, YouCustomization, Contest and SpecialDealContent rows into
		/// Contest* records keyed by id string, with later sources overwriting fields set by
		/// earlier ones. It then prints REPLACE INTO blocks for contest_item, contest_furniture,
		/// contest_furniture_color_feature, contest_wallpaper, contest_floor_tile, contest_brand,
		/// manufacturer and contest_props, in that order. FurnitureColor rows are read after the
		/// items are printed but before the furniture block.
		/// </summary>
		string _exportItemDataForContestQuery(List<ContestBrand> contestBrandList, SQLiteConnection connection)
		{
			// Backslashes are doubled before quotes are doubled, so a backslash can never pair
			// with the doubled quote that follows it. For example, O'Neil becomes O''Neil.
			Func<string, string> escape = value => value.Replace("\\", "\\\\").Replace("'", "''");
			var contestItems = new Dictionary<string, ContestItem>();
			var contestProps = new Dictionary<string, ContestProps>();
			var contestFurnitures = new Dictionary<string, ContestFurniture>();
			var contestFurnitureColors = new Dictionary<string, ContestFurnitureColorFeature>();
			var contestWallpapers = new Dictionary<string, ContestWallpaper>();
			var contestFloorTiles = new Dictionary<string, ContestFloorTile>();
			string contestToolDataSql = string.Empty;
			int count = 0;
			int bulk = 500;

			// Columns are read by position, so each field's index must match its place in this
			// SELECT list. Every Item row becomes an inactive record, and a repeated item id would
			// make Add throw.
			var itemRows = connection.Query(string.Format("SELECT {0} from {1} ", "item_id,meta_category_id,category_id,brand_id,collection_id,deal_id,is_award_item,color_tag_id_1, color_tag_id_2, color_tag_id_3, feature_tag_id_1, feature_tag_id_2,feature_tag_id_3,feature_tag_id_4,feature_tag_id_5,feature_tag_id_6,app_library_3d_asset_id,app_library_json_asset_id", connection.GetMapping<Item>().TableName));
			foreach (var row in itemRows) {
				var contestItem = new ContestItem();
				contestItem.item_id = row[0].ToString();
				contestItem.meta_category_id = row[1].ToString();
				contestItem.category_id = row[2].ToString();
				contestItem.brand_id = row[3].ToString();
				contestItem.collection_id = row[4].ToString();
				contestItem.deal_id = row[5].ToString();
				contestItem.is_award_item = row[6].ToString();
				contestItem.color_tag_id_1 = row[7].ToString();
				contestItem.color_tag_id_2 = row[8].ToString();
				contestItem.color_tag_id_3 = row[9].ToString();
				contestItem.feature_tag_id_1 = row[10].ToString();
				contestItem.feature_tag_id_2 = row[11].ToString();
				contestItem.feature_tag_id_3 = row[12].ToString();
				contestItem.feature_tag_id_4 = row[13].ToString();
				contestItem.feature_tag_id_5 = row[14].ToString();
				contestItem.feature_tag_id_6 = row[15].ToString();
				contestItem.app_library_3d_asset_id = row[16].ToString();
				contestItem.app_library_json_asset_id = row[17].ToString();
				contestItems.Add(contestItem.item_id, contestItem);
			}

			// quest_event_id is selected twice, at positions 1 and 13, and either one sets
			// is_quest_event_item. int.Parse throws on a non-numeric value, ending the export
			// through the caller's catch.
			var furnitureRows = connection.Query(string.Format("SELECT {0} from {1} ", "furniture_id,quest_event_id,display_name,manufacturer_id,collection_id,deal_id,furniture_type_id,coin_cost,gem_cost,unlock_level,unlock_quest_id,boutique_id,is_hidden,quest_event_id,furniture_name", connection.GetMapping<Furniture>().TableName));
			foreach (var row in furnitureRows) {
				var contestFurniture = new ContestFurniture();
				contestFurniture.furniture_id = row[0].ToString();
				if (int.Parse(row[1].ToString()) > 0) {
					contestFurniture.is_quest_event_item = "1";
				}
				contestFurniture.display_name = row[2].ToString();
				contestFurniture.manufacturer_id = row[3].ToString();
				contestFurniture.collection_id = row[4].ToString();
				contestFurniture.deal_id = row[5].ToString();
				contestFurniture.furniture_type_id = row[6].ToString();
				contestFurniture.coin_cost = row[7].ToString();
				contestFurniture.gem_cost = row[8].ToString();
				contestFurniture.unlock_level = row[9].ToString();
				if (int.Parse(row[10].ToString()) > 0) {
					contestFurniture.is_quest_item = "1";
				}
				contestFurniture.boutique_id = row[11].ToString();
				contestFurniture.is_hidden = row[12].ToString();
				if (int.Parse(row[13].ToString()) > 0) {
					contestFurniture.is_quest_event_item = "1";
				}
				contestFurniture.furniture_name = row[14].ToString();
				contestFurnitures.Add(contestFurniture.furniture_id, contestFurniture);
			}

			// Wallpaper rows keep their own colour and feature tags. The quest and quest-event
			// flags become 1 only for ids above 0.
			var wallpaperRows = connection.Query(string.Format("SELECT {0} from {1} ", "wallpaper_id,quest_event_id,display_name,collection_id,deal_id,coin_cost,gem_cost,unlock_level,unlock_quest_id,boutique_id,is_hidden,color_tag_id_1,color_tag_id_2,color_tag_id_3,feature_tag_id_1, feature_tag_id_2, feature_tag_id_3, feature_tag_id_4,feature_tag_id_5,feature_tag_id_6", connection.GetMapping<Wallpaper>().TableName));
			foreach (var row in wallpaperRows) {
				var contestWallpaper = new ContestWallpaper();
				contestWallpaper.wallpaper_id = row[0].ToString();
				if (int.Parse(row[1].ToString()) > 0) {
					contestWallpaper.is_quest_event_item = "1";
				}
				contestWallpaper.display_name = row[2].ToString();
				contestWallpaper.collection_id = row[3].ToString();
				contestWallpaper.deal_id = row[4].ToString();
				contestWallpaper.coin_cost = row[5].ToString();
				contestWallpaper.gem_cost = row[6].ToString();
				contestWallpaper.unlock_level = row[7].ToString();
				if (int.Parse(row[8].ToString()) > 0) {
					contestWallpaper.is_quest_item = "1";
				}
				contestWallpaper.boutique_id = row[9].ToString();
				contestWallpaper.meta_category_id = "4";
				contestWallpaper.is_hidden = row[10].ToString();
				contestWallpaper.color_tag_id_1 = row[11].ToString();
				contestWallpaper.color_tag_id_2 = row[12].ToString();
				contestWallpaper.color_tag_id_3 = row[13].ToString();
				contestWallpaper.feature_tag_id_1 = row[14].ToString();
				contestWallpaper.feature_tag_id_2 = row[15].ToString();
				contestWallpaper.feature_tag_id_3 = row[16].ToString();
				contestWallpaper.feature_tag_id_4 = row[17].ToString();
				contestWallpaper.feature_tag_id_5 = row[18].ToString();
				contestWallpaper.feature_tag_id_6 = row[19].ToString();
				contestWallpapers.Add(contestWallpaper.wallpaper_id, contestWallpaper);
			}

			var floorTileRows = connection.Query(string.Format("SELECT {0} from {1} ", "floor_tile_id,quest_event_id,display_name,collection_id,deal_id,coin_cost,gem_cost,unlock_level,unlock_quest_id,boutique_id,is_hidden,color_tag_id_1,color_tag_id_2,color_tag_id_3,feature_tag_id_1, feature_tag_id_2, feature_tag_id_3, feature_tag_id_4,feature_tag_id_5,feature_tag_id_6,thumbnail_id", connection.GetMapping<FloorTile>().TableName));
			foreach (var row in floorTileRows) {
				var contestFloorTile = new ContestFloorTile();
				contestFloorTile.floor_tile_id = row[0].ToString();
				if (int.Parse(row[1].ToString()) > 0) {
					contestFloorTile.is_quest_event_item = "1";
				}
				contestFloorTile.display_name = row[2].ToString();
				contestFloorTile.collection_id = row[3].ToString();
				contestFloorTile.deal_id = row[4].ToString();
				contestFloorTile.coin_cost = row[5].ToString();
				contestFloorTile.gem_cost = row[6].ToString();
				contestFloorTile.unlock_level = row[7].ToString();
				if (int.Parse(row[8].ToString()) > 0) {
					contestFloorTile.is_quest_item = "1";
				}
				contestFloorTile.boutique_id = row[9].ToString();
				contestFloorTile.meta_category_id = "4";
				contestFloorTile.is_hidden = row[10].ToString();
				contestFloorTile.color_tag_id_1 = row[11].ToString();
				contestFloorTile.color_tag_id_2 = row[12].ToString();
				contestFloorTile.color_tag_id_3 = row[13].ToString();
				contestFloorTile.feature_tag_id_1 = row[14].ToString();
				contestFloorTile.feature_tag_id_2 = row[15].ToString();
				contestFloorTile.feature_tag_id_3 = row[16].ToString();
				contestFloorTile.feature_tag_id_4 = row[17].ToString();
				contestFloorTile.feature_tag_id_5 = row[18].ToString();
				contestFloorTile.feature_tag_id_6 = row[19].ToString();
				contestFloorTile.thumbnail_id = row[20].ToString();
				contestFloorTiles.Add(contestFloorTile.floor_tile_id, contestFloorTile);
			}

			// Each product row either becomes a props record or updates its item's record.
			// Positions: 0 item_id, 1 name, 2 is_hidden, 3 design_cost used as coin_cost, 4
			// gem_design_cost used as gem_cost, 5 unlock_level, 6 min_vip_level, 7
			// unlock_quest_id, 8 props_id, 9 product_id.
			var productRows = connection.Query(string.Format("SELECT {0} from {1} ", "item_id,name,is_hidden,design_cost,gem_design_cost, unlock_level, min_vip_level, unlock_quest_id, props_id,product_id", connection.GetMapping<Product>().TableName));
			foreach (var row in productRows) {
				int propsId;
				int.TryParse(row[8].ToString(), out propsId);
				// A product with props_id above 0 becomes an active ContestProps record.
				// is_vip_shop_item is 1 when min_vip_level is above 0, and is_quest_item is 1 when
				// an unlock quest is set. A repeated product_id makes Add throw.
				if (propsId > 0) {
					var contestProp = new ContestProps();
					contestProp.item_id = row[0].ToString();
					contestProp.product_id = row[9].ToString();
					contestProp.props_id = row[8].ToString();
					contestProp.item_name = row[1].ToString();
					contestProp.is_hidden = row[2].ToString();
					contestProp.coin_cost = row[3].ToString();
					contestProp.gem_cost = row[4].ToString();
					contestProp.unlock_level = row[5].ToString();
					contestProp.vip_level = row[6].ToString();
					if (int.Parse(row[6].ToString()) > 0) {
						contestProp.is_vip_shop_item = "1";
					}
					contestProp.is_active = "1";
					if (int.Parse(row[7].ToString()) > 0) {
						contestProp.is_quest_item = "1";
					}
					int propItemId;
					int.TryParse(row[0].ToString(), out propItemId);
					// When the product also names a known item, the prop takes that item's asset
					// ids, and the item takes the product's name, visibility, costs, levels and
					// flags. The is_vip_bundle_item copied here is still the prop's default "0".
					if (propItemId > 0 && contestItems.ContainsKey(row[0].ToString())) {
						ContestItem contestItem;
						contestItems.TryGetValue(row[0].ToString(), out contestItem);
						contestProp.app_library_3d_asset_id = contestItem.app_library_3d_asset_id;
						contestProp.app_library_json_asset_id = contestItem.app_library_json_asset_id;
						contestItem.item_name = contestProp.item_name;
						contestItem.is_hidden = contestProp.is_hidden;
						contestItem.unlock_level = contestProp.unlock_level;
						contestItem.vip_level = contestProp.vip_level;
						contestItem.is_vip_bundle_item = contestProp.is_vip_bundle_item;
						contestItem.is_vip_shop_item = contestProp.is_vip_shop_item;
						contestItem.is_quest_item = contestProp.is_quest_item;
						contestItem.gem_cost = contestProp.gem_cost;
						contestItem.coin_cost = contestProp.coin_cost;
						contestItem.is_active = contestProp.is_active;
					}
					contestProps.Add(contestProp.product_id, contestProp);
					continue;
				}
				// Products without props copy the same fields onto their item's record and mark it
				// active. Unknown or non-positive item ids are skipped.
				int productItemId;
				int.TryParse(row[0].ToString(), out productItemId);
				if (productItemId > 0 && contestItems.ContainsKey(row[0].ToString())) {
					ContestItem contestItem;
					contestItems.TryGetValue(row[0].ToString(), out contestItem);
					contestItem.item_name = row[1].ToString();
					contestItem.is_hidden = row[2].ToString();
					contestItem.coin_cost = row[3].ToString();
					contestItem.gem_cost = row[4].ToString();
					contestItem.unlock_level = row[5].ToString();
					contestItem.vip_level = row[6].ToString();
					if (int.Parse(row[6].ToString()) > 0) {
						contestItem.is_vip_shop_item = "1";
					}
					contestItem.is_active = "1";
					if (int.Parse(row[7].ToString()) > 0) {
						contestItem.is_quest_item = "1";
					}
				}
			}

			// Each props row fills category, brand, collection, deal and tag fields on every
			// ContestProps sharing its props_id. Several products on one props row all receive
			// them, found by scanning all props records for each row.
			var propsRows = connection.Query(string.Format("SELECT {0} from {1} ", "props_id,meta_category_id,category_id,brand_id,collection_id,deal_id,color_tag_id_1, color_tag_id_2, color_tag_id_3, feature_tag_id_1, feature_tag_id_2,feature_tag_id_3,feature_tag_id_4,feature_tag_id_5,feature_tag_id_6", connection.GetMapping<Props>().TableName));
			foreach (var row in propsRows) {
				foreach (var pair in contestProps) {
					if (pair.Value.props_id.Equals(row[0].ToString())) {
						pair.Value.meta_category_id = row[1].ToString();
						pair.Value.category_id = row[2].ToString();
						pair.Value.brand_id = row[3].ToString();
						pair.Value.collection_id = row[4].ToString();
						pair.Value.deal_id = row[5].ToString();
						pair.Value.color_tag_id_1 = row[6].ToString();
						pair.Value.color_tag_id_2 = row[7].ToString();
						pair.Value.color_tag_id_3 = row[8].ToString();
						pair.Value.feature_tag_id_1 = row[9].ToString();
						pair.Value.feature_tag_id_2 = row[10].ToString();
						pair.Value.feature_tag_id_3 = row[11].ToString();
						pair.Value.feature_tag_id_4 = row[12].ToString();
						pair.Value.feature_tag_id_5 = row[13].ToString();
						pair.Value.feature_tag_id_6 = row[14].ToString();
					}
				}
			}

			// Customization rows overwrite the product values on their item. For an item with both
			// a product and a look, the look's name, costs and levels are the ones exported.
			var customizationRows = connection.Query(string.Format("SELECT {0} from {1} ", "item_id,name,is_hidden,coin_cost,gem_cost,unlock_level, min_vip_level, unlock_quest_id", connection.GetMapping<YouCustomization>().TableName));
			foreach (var row in customizationRows) {
				if (contestItems.ContainsKey(row[0].ToString())) {
					ContestItem contestItem;
					contestItems.TryGetValue(row[0].ToString(), out contestItem);
					contestItem.item_name = row[1].ToString();
					contestItem.is_hidden = row[2].ToString();
					contestItem.coin_cost = row[3].ToString();
					contestItem.gem_cost = row[4].ToString();
					contestItem.unlock_level = row[5].ToString();
					contestItem.vip_level = row[6].ToString();
					if (int.Parse(row[6].ToString()) > 0) {
						contestItem.is_vip_shop_item = "1";
					}
					contestItem.is_active = "1";
					if (int.Parse(row[7].ToString()) > 0) {
						contestItem.is_quest_item = "1";
					}
				}
			}

			// Reward items of item-type contests take the contest's reward item name and become
			// active. A failure is logged with the contest id of the row being processed and stops
			// only this loop.
			var contestRows = connection.Query(string.Format("SELECT {0} from {1} ", "reward_great_type, reward_great_value, reward_item_name, contest_id", connection.GetMapping<Contest>().TableName));
			object[] currentContest = new object[3];
			try {
				foreach (var row in contestRows) {
					currentContest = row;
					if (row[0].ToString().Equals("item") && contestItems.ContainsKey(row[1].ToString())) {
						ContestItem contestItem;
						contestItems.TryGetValue(row[1].ToString(), out contestItem);
						contestItem.item_name = row[2].ToString();
						contestItem.is_active = "1";
					}
				}
			} catch (Exception e) {
				Debug.LogError(string.Format("contest at {0} have error", currentContest[3]));
				Debug.LogException(e);
			}

			// Only deal contents of type vip are used. The named item, furniture, wallpaper or
			// floor tile becomes an active VIP bundle entry, with vip_level set to the
			// special_deal_id value.
			var dealContentRows = connection.Query(string.Format("SELECT {0} from {1} ", "content_type, unlock_type, unlock_id, special_deal_id", connection.GetMapping<SpecialDealContent>().TableName));
			foreach (var row in dealContentRows) {
				if (row[0].ToString().Equals("vip")) {
					if (row[1].ToString().Equals("item") && contestItems.ContainsKey(row[2].ToString())) {
						ContestItem contestItem;
						contestItems.TryGetValue(row[2].ToString(), out contestItem);
						contestItem.vip_level = row[3].ToString();
						contestItem.is_vip_bundle_item = "1";
						contestItem.is_active = "1";
					}
					if (row[1].ToString().Equals("furniture") && contestFurnitures.ContainsKey(row[2].ToString())) {
						ContestFurniture contestFurniture;
						contestFurnitures.TryGetValue(row[2].ToString(), out contestFurniture);
						contestFurniture.vip_level = row[3].ToString();
						contestFurniture.is_vip_bundle_item = "1";
						contestFurniture.is_active = "1";
					}
					if (row[1].ToString().Equals("wallpaper") && contestWallpapers.ContainsKey(row[2].ToString())) {
						ContestWallpaper contestWallpaper;
						contestWallpapers.TryGetValue(row[2].ToString(), out contestWallpaper);
						contestWallpaper.vip_level = row[3].ToString();
						contestWallpaper.is_vip_bundle_item = "1";
						contestWallpaper.is_active = "1";
					}
					if (row[1].ToString().Equals("floortile") && contestFloorTiles.ContainsKey(row[2].ToString())) {
						ContestFloorTile contestFloorTile;
						contestFloorTiles.TryGetValue(row[2].ToString(), out contestFloorTile);
						contestFloorTile.vip_level = row[3].ToString();
						contestFloorTile.is_vip_bundle_item = "1";
						contestFloorTile.is_active = "1";
					}
				}
			}

			// The column order here must match the value order built below. creation_datetime and
			// update_datetime are always written as empty strings.
			string columns = "item_id, display_name,vip_level, unlock_level, brand_id, collection_id, deal_id, is_vip_shop_item, is_vip_bundle_item, is_quest_item, is_award_item, meta_category_id, category_id, is_hidden, coin_cost, gem_cost, color_tag_id_1, color_tag_id_2, color_tag_id_3, feature_tag_id_1, feature_tag_id_2, feature_tag_id_3,feature_tag_id_4,feature_tag_id_5, feature_tag_id_6,app_library_3d_asset_id,app_library_json_asset_id,is_active,creation_datetime, update_datetime";
			if (contestItems.Count > 0)
				contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES \n", "contest_item", columns);
			// The last dictionary entry marks where the final statement closes. KeyValuePair
			// equality compares both key and value, and the loop enumerates in the same order
			// LastOrDefault used.
			var lastItem = contestItems.LastOrDefault();
			foreach (var pair in contestItems) {
				ContestItem contestItem = pair.Value;
				contestToolDataSql += "('" + escape(contestItem.item_id) + "','" + escape(contestItem.item_name) + "','" + escape(contestItem.vip_level) + "','" + escape(contestItem.unlock_level) + "','" + escape(contestItem.brand_id) + "','" + escape(contestItem.collection_id) + "','"
					+ escape(contestItem.deal_id) + "','" + escape(contestItem.is_vip_shop_item) + "','" + escape(contestItem.is_vip_bundle_item) + "','" + escape(contestItem.is_quest_item) + "','" + escape(contestItem.is_award_item) + "','" + escape(contestItem.meta_category_id) + "','" + escape(contestItem.category_id) + "','"
					+ escape(contestItem.is_hidden) + "','" + escape(contestItem.coin_cost) + "','" + escape(contestItem.gem_cost) + "','" + escape(contestItem.color_tag_id_1) + "','"
					+ escape(contestItem.color_tag_id_2) + "','" + escape(contestItem.color_tag_id_3) + "','" + escape(contestItem.feature_tag_id_1) + "','" + escape(contestItem.feature_tag_id_2) + "','"
					+ escape(contestItem.feature_tag_id_3) + "','" + escape(contestItem.feature_tag_id_4) + "','" + escape(contestItem.feature_tag_id_5) + "','" + escape(contestItem.feature_tag_id_6) + "','" + escape(contestItem.app_library_3d_asset_id) + "','" + escape(contestItem.app_library_json_asset_id) + "','" + contestItem.is_active + "','','')";
				bool isLast = pair.Equals(lastItem);
				// Same closing rule as _exportQueryToContestToolsSql: a statement closes on its
				// 502nd row or on the last row, and a new header follows only if rows remain. With
				// no items, neither a header nor rows are written.
				if (count > bulk || isLast) {
					count = 0;
					contestToolDataSql += ";\n\n";
					if (!isLast) {
						contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES\n", "contest_item", columns);
					}
				} else {
					count++;
					contestToolDataSql += ",\n";
				}
			}

			// Each colour row sets its furniture's meta_category_id, so when a furniture row has
			// several colours, the last one read wins. Colours of unknown furniture are still
			// exported.
			var furnitureColorRows = connection.Query(string.Format("SELECT {0} from {1} ", "furniture_color_id,furniture_id,color_tag_id_1,color_tag_id_2,color_tag_id_3,feature_tag_id_1, feature_tag_id_2, feature_tag_id_3, feature_tag_id_4,feature_tag_id_5,feature_tag_id_6,meta_category_id", connection.GetMapping<FurnitureColor>().TableName));
			foreach (var row in furnitureColorRows) {
				var colorFeature = new ContestFurnitureColorFeature();
				colorFeature.furniture_color_id = row[0].ToString();
				colorFeature.furniture_id = row[1].ToString();
				colorFeature.color_tag_id_1 = row[2].ToString();
				colorFeature.color_tag_id_2 = row[3].ToString();
				colorFeature.color_tag_id_3 = row[4].ToString();
				colorFeature.feature_tag_id_1 = row[5].ToString();
				colorFeature.feature_tag_id_2 = row[6].ToString();
				colorFeature.feature_tag_id_3 = row[7].ToString();
				colorFeature.feature_tag_id_4 = row[8].ToString();
				colorFeature.feature_tag_id_5 = row[9].ToString();
				colorFeature.feature_tag_id_6 = row[10].ToString();
				if (contestFurnitures.ContainsKey(row[1].ToString())) {
					ContestFurniture contestFurniture;
					contestFurnitures.TryGetValue(row[1].ToString(), out contestFurniture);
					contestFurniture.meta_category_id = row[11].ToString();
				}
				contestFurnitureColors.Add(colorFeature.furniture_color_id, colorFeature);
			}

			count = 0;
			// Furniture rows end with boutique_id, furniture_name, is_active and the two empty
			// datetime fields, batched the same way as items.
			columns = "furniture_id, display_name,vip_level, unlock_level, manufacturer_id, collection_id, deal_id, is_vip_bundle_item, is_quest_item, is_quest_event_item, meta_category_id, furniture_type_id, is_hidden, coin_cost, gem_cost, boutique_id,furniture_name,is_active,creation_datetime, update_datetime";
			if (contestFurnitures.Count > 0)
				contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES \n", "contest_furniture", columns);
			var lastFurniture = contestFurnitures.LastOrDefault();
			foreach (var pair in contestFurnitures) {
				ContestFurniture contestFurniture = pair.Value;
				contestToolDataSql += "('" + escape(contestFurniture.furniture_id) + "','" + escape(contestFurniture.display_name) + "','" + escape(contestFurniture.vip_level) + "','" + escape(contestFurniture.unlock_level) + "','" + escape(contestFurniture.manufacturer_id) + "','" + escape(contestFurniture.collection_id) + "','"
					+ escape(contestFurniture.deal_id) + "','" + escape(contestFurniture.is_vip_bundle_item) + "','" + escape(contestFurniture.is_quest_item) + "','" + escape(contestFurniture.is_quest_event_item) + "','" + escape(contestFurniture.meta_category_id) + "','" + escape(contestFurniture.furniture_type_id) + "','"
					+ escape(contestFurniture.is_hidden) + "','" + escape(contestFurniture.coin_cost) + "','" + escape(contestFurniture.gem_cost) + "','" + escape(contestFurniture.boutique_id) + "','" + escape(contestFurniture.furniture_name) + "','" + contestFurniture.is_active + "','','')";
				bool isLast = pair.Equals(lastFurniture);
				if (count > bulk || isLast) {
					count = 0;
					contestToolDataSql += ";\n\n";
					if (!isLast) {
						contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES\n", "contest_furniture", columns);
					}
				} else {
					count++;
					contestToolDataSql += ",\n";
				}
			}

			count = 0;
			// Colour feature rows print every tag field and the empty datetimes, in the same
			// batches of up to 502 rows.
			columns = "furniture_color_id, furniture_id, color_tag_id_1, color_tag_id_2, color_tag_id_3, feature_tag_id_1, feature_tag_id_2, feature_tag_id_3,feature_tag_id_4,feature_tag_id_5, feature_tag_id_6,creation_datetime, update_datetime";
			if (contestFurnitureColors.Count > 0)
				contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES \n", "contest_furniture_color_feature", columns);
			var lastColorFeature = contestFurnitureColors.LastOrDefault();
			foreach (var pair in contestFurnitureColors) {
				ContestFurnitureColorFeature colorFeature = pair.Value;
				contestToolDataSql += "('" + escape(colorFeature.furniture_color_id) + "','" + escape(colorFeature.furniture_id) + "','" + escape(colorFeature.color_tag_id_1) + "','"
					+ escape(colorFeature.color_tag_id_2) + "','" + escape(colorFeature.color_tag_id_3) + "','" + escape(colorFeature.feature_tag_id_1) + "','" + escape(colorFeature.feature_tag_id_2) + "','"
					+ escape(colorFeature.feature_tag_id_3) + "','" + escape(colorFeature.feature_tag_id_4) + "','" + escape(colorFeature.feature_tag_id_5) + "','" + escape(colorFeature.feature_tag_id_6) + "','','')";
				bool isLast = pair.Equals(lastColorFeature);
				if (count > bulk || isLast) {
					count = 0;
					contestToolDataSql += ";\n\n";
					if (!isLast) {
						contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES\n", "contest_furniture_color_feature", columns);
					}
				} else {
					count++;
					contestToolDataSql += ",\n";
				}
			}

			count = 0;
			// Wallpapers print meta_category_id "4" and furniture_type_id "10" from the record,
			// with boutique_id before is_active.
			columns = "wallpaper_id, display_name,vip_level, unlock_level, collection_id, deal_id, is_vip_bundle_item, is_quest_item, is_quest_event_item, meta_category_id, furniture_type_id, is_hidden, coin_cost, gem_cost, color_tag_id_1, color_tag_id_2, color_tag_id_3, feature_tag_id_1, feature_tag_id_2, feature_tag_id_3,feature_tag_id_4,feature_tag_id_5, feature_tag_id_6,boutique_id,is_active,creation_datetime, update_datetime";
			if (contestWallpapers.Count > 0)
				contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES \n", "contest_wallpaper", columns);
			var lastWallpaper = contestWallpapers.LastOrDefault();
			foreach (var pair in contestWallpapers) {
				ContestWallpaper contestWallpaper = pair.Value;
				contestToolDataSql += "('" + escape(contestWallpaper.wallpaper_id) + "','" + escape(contestWallpaper.display_name) + "','" + escape(contestWallpaper.vip_level) + "','" + escape(contestWallpaper.unlock_level) + "','" + escape(contestWallpaper.collection_id) + "','"
					+ escape(contestWallpaper.deal_id) + "','" + escape(contestWallpaper.is_vip_bundle_item) + "','" + escape(contestWallpaper.is_quest_item) + "','" + escape(contestWallpaper.is_quest_event_item) + "','" + escape(contestWallpaper.meta_category_id) + "','" + escape(contestWallpaper.furniture_type_id) + "','"
					+ escape(contestWallpaper.is_hidden) + "','" + escape(contestWallpaper.coin_cost) + "','" + escape(contestWallpaper.gem_cost) + "','" + escape(contestWallpaper.color_tag_id_1) + "','"
					+ escape(contestWallpaper.color_tag_id_2) + "','" + escape(contestWallpaper.color_tag_id_3) + "','" + escape(contestWallpaper.feature_tag_id_1) + "','" + escape(contestWallpaper.feature_tag_id_2) + "','"
					+ escape(contestWallpaper.feature_tag_id_3) + "','" + escape(contestWallpaper.feature_tag_id_4) + "','" + escape(contestWallpaper.feature_tag_id_5) + "','" + escape(contestWallpaper.feature_tag_id_6) + "','" + escape(contestWallpaper.boutique_id) + "','" + contestWallpaper.is_active + "','','')";
				bool isLast = pair.Equals(lastWallpaper);
				if (count > bulk || isLast) {
					count = 0;
					contestToolDataSql += ";\n\n";
					if (!isLast) {
						contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES\n", "contest_wallpaper", columns);
					}
				} else {
					count++;
					contestToolDataSql += ",\n";
				}
			}

			count = 0;
			// Floor tiles follow the wallpaper layout, with thumbnail_id added before is_active.
			columns = "floor_tile_id, display_name,vip_level, unlock_level, collection_id, deal_id, is_vip_bundle_item, is_quest_item, is_quest_event_item, meta_category_id, furniture_type_id, is_hidden, coin_cost, gem_cost, color_tag_id_1, color_tag_id_2, color_tag_id_3, feature_tag_id_1, feature_tag_id_2, feature_tag_id_3,feature_tag_id_4,feature_tag_id_5, feature_tag_id_6,boutique_id,thumbnail_id,is_active,creation_datetime, update_datetime";
			if (contestFloorTiles.Count > 0)
				contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES \n", "contest_floor_tile", columns);
			var lastFloorTile = contestFloorTiles.LastOrDefault();
			foreach (var pair in contestFloorTiles) {
				ContestFloorTile contestFloorTile = pair.Value;
				contestToolDataSql += "('" + escape(contestFloorTile.floor_tile_id) + "','" + escape(contestFloorTile.display_name) + "','" + escape(contestFloorTile.vip_level) + "','" + escape(contestFloorTile.unlock_level) + "','" + escape(contestFloorTile.collection_id) + "','"
					+ escape(contestFloorTile.deal_id) + "','" + escape(contestFloorTile.is_vip_bundle_item) + "','" + escape(contestFloorTile.is_quest_item) + "','" + escape(contestFloorTile.is_quest_event_item) + "','" + escape(contestFloorTile.meta_category_id) + "','" + escape(contestFloorTile.furniture_type_id) + "','"
					+ escape(contestFloorTile.is_hidden) + "','" + escape(contestFloorTile.coin_cost) + "','" + escape(contestFloorTile.gem_cost) + "','" + escape(contestFloorTile.color_tag_id_1) + "','"
					+ escape(contestFloorTile.color_tag_id_2) + "','" + escape(contestFloorTile.color_tag_id_3) + "','" + escape(contestFloorTile.feature_tag_id_1) + "','" + escape(contestFloorTile.feature_tag_id_2) + "','"
					+ escape(contestFloorTile.feature_tag_id_3) + "','" + escape(contestFloorTile.feature_tag_id_4) + "','" + escape(contestFloorTile.feature_tag_id_5) + "','" + escape(contestFloorTile.feature_tag_id_6) + "','" + escape(contestFloorTile.boutique_id) + "','" + escape(contestFloorTile.thumbnail_id) + "','" + contestFloorTile.is_active + "','','')";
				bool isLast = pair.Equals(lastFloorTile);
				if (count > bulk || isLast) {
					count = 0;
					contestToolDataSql += ";\n\n";
					if (!isLast) {
						contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES\n", "contest_floor_tile", columns);
					}
				} else {
					count++;
					contestToolDataSql += ",\n";
				}
			}

			// Brands go into one statement with no batching. Each row holds brand_id, display name
			// and classification, and a missing classification is written as ''.
			columns = "brand_id, display_name, classification";
			contestToolDataSql += string.Format("\nREPLACE INTO {0} ({1}) VALUES \n", "contest_brand", columns);
			var lastBrand = contestBrandList.LastOrDefault();
			foreach (ContestBrand brand in contestBrandList) {
				// Escaping is done in place on the brand objects, so after this call the list
				// passed in holds escaped text. A second escaping would double the quotes again.
				brand.displayName = escape(brand.displayName);
				if (brand.classification != null) {
					brand.classification = escape(brand.classification);
				}
				contestToolDataSql += "('" + brand.brand_id + "','" + brand.displayName + "','" + (brand.classification != null ? brand.classification : string.Empty) + "')";
				if (ReferenceEquals(brand, lastBrand)) {
					contestToolDataSql += ";\n\n";
				} else {
					contestToolDataSql += ",\n";
				}
			}

			// Manufacturer rows are selected with the same column list that heads the statement,
			// and all go into one statement. The closing semicolon is placed by a reference
			// comparison with the last row array.
			columns = "manufacturer_id, sprite_name, display_name,unlock_level";
			var manufacturerRows = connection.Query(string.Format("SELECT {0} from {1} ", columns, connection.GetMapping<Manufacturer>().TableName));
			if (manufacturerRows.Count > 0)
				contestToolDataSql += string.Format("\nREPLACE INTO {0} ({1}) VALUES \n", "manufacturer", columns);
			var lastManufacturer = manufacturerRows.LastOrDefault();
			foreach (var row in manufacturerRows) {
				contestToolDataSql += "('" + escape(row[0].ToString()) + "','" + escape(row[1].ToString()) + "','" + escape(row[2].ToString()) + "','" + escape(row[3].ToString()) + "')";
				if (row == lastManufacturer) {
					contestToolDataSql += ";\n\n";
				} else {
					contestToolDataSql += ",\n";
				}
			}

			count = 0;
			// Props print product_id first and props_id and item_id near the end, so each
			// contest_props row is keyed by product.
			columns = "product_id, display_name,vip_level, unlock_level, brand_id, collection_id, deal_id, is_vip_shop_item, is_vip_bundle_item, is_quest_item, is_award_item, meta_category_id, category_id, is_hidden, coin_cost, gem_cost, color_tag_id_1, color_tag_id_2, color_tag_id_3, feature_tag_id_1, feature_tag_id_2, feature_tag_id_3,feature_tag_id_4,feature_tag_id_5, feature_tag_id_6,props_id, item_id,app_library_3d_asset_id,app_library_json_asset_id,is_active,creation_datetime, update_datetime";
			if (contestProps.Count > 0)
				contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES \n", "contest_props", columns);
			var lastProp = contestProps.LastOrDefault();
			foreach (var pair in contestProps) {
				ContestProps contestProp = pair.Value;
				contestToolDataSql += "('" + escape(contestProp.product_id) + "','" + escape(contestProp.item_name) + "','" + escape(contestProp.vip_level) + "','" + escape(contestProp.unlock_level) + "','" + escape(contestProp.brand_id) + "','" + escape(contestProp.collection_id) + "','"
					+ escape(contestProp.deal_id) + "','" + escape(contestProp.is_vip_shop_item) + "','" + escape(contestProp.is_vip_bundle_item) + "','" + escape(contestProp.is_quest_item) + "','" + escape(contestProp.is_award_item) + "','" + escape(contestProp.meta_category_id) + "','" + escape(contestProp.category_id) + "','"
					+ escape(contestProp.is_hidden) + "','" + escape(contestProp.coin_cost) + "','" + escape(contestProp.gem_cost) + "','" + escape(contestProp.color_tag_id_1) + "','"
					+ escape(contestProp.color_tag_id_2) + "','" + escape(contestProp.color_tag_id_3) + "','" + escape(contestProp.feature_tag_id_1) + "','" + escape(contestProp.feature_tag_id_2) + "','"
					+ escape(contestProp.feature_tag_id_3) + "','" + escape(contestProp.feature_tag_id_4) + "','" + escape(contestProp.feature_tag_id_5) + "','" + escape(contestProp.feature_tag_id_6) + "','" + escape(contestProp.props_id) + "','" + escape(contestProp.item_id) + "','" + escape(contestProp.app_library_3d_asset_id) + "','" + escape(contestProp.app_library_json_asset_id) + "','" + escape(contestProp.is_active) + "','','')";
				bool isLast = pair.Equals(lastProp);
				if (count > bulk || isLast) {
					count = 0;
					contestToolDataSql += ";\n\n";
					if (!isLast) {
						contestToolDataSql += string.Format("REPLACE INTO {0} ({1}) VALUES\n", "contest_props", columns);
					}
				} else {
					count++;
					contestToolDataSql += ",\n";
				}
			}
			// GeneratingContestToolSql appends the two requirement-table dumps after this text.
			return contestToolDataSql;
		}
}
