/*
 * Builds a table of downloadable files from the game database, then writes selected database
 * tables out as SQL text. GenerateBundlingTable stores the SQLite connection and builds id lookups
 * for items, props and animations. It then runs one setup step per content kind. Each step reads
 * its source table and, for every file a row references, fills a BundleDownloadInfo with an
 * AssetType name, an unlock level, a file name and sometimes a bundle id or brand, then calls
 * Create on it. DumpSQLFile then writes the listed tables as REPLACE INTO batches to
 * sql_update.sql and the contest table as per-row upserts to sql_contest_update.sql.
 */
using UnityEngine;
using System.Collections.Generic;
using SellaZo.CSVImporters;
using SQLite;
using SellaZo.Models.DB;
using EvdaFen.Data;
using System.IO;
using System.Linq;
using System;

/// <summary>
/// The lookups, the connection and the two filename dictionaries are filled during
/// GenerateBundlingTable and stay on the instance afterwards, so the setup steps and DumpSQLFile
/// all read the same state.
/// </summary>
public class BalancingExporter
{
	/// <summary>
	/// Items keyed by ItemId. Most steps check ContainsKey before reading, and log and skip a row
	/// whose item is missing.
	/// </summary>
	private Dictionary<int, Item> itemDictionary;
	/// <summary>
	/// Props keyed by PropsId. Only _setupProducts reads it, and it skips products whose props id
	/// is absent.
	/// </summary>
	private Dictionary<int, Props> propsDictionary;
	/// <summary>
	/// Animations keyed by AssetLibraryAnimationId, not by their row id. Pose, Expression and Slide
	/// animation ids are looked up against this key.
	/// </summary>
	private Dictionary<int, global::SellaZo.Models.DB.Animation> animationDictionary;
	/// <summary>
	/// Keyed by StreamingBundleFilename and shared by _setupFurniture and
	/// _setupBoutiqueDefaultFurniture: the first furniture to claim a filename wins, and later ones
	/// with the same file are skipped. It is created with the instance and never cleared, so
	/// entries from an earlier run on the same instance remain.
	/// </summary>
	private Dictionary<string, Furniture> furnitureDictionary = new Dictionary<string, Furniture>();
	/// <summary>
	/// Keyed by ResourcePath. Only _setupWallpaper uses it, to drop wallpapers that repeat a
	/// resource path.
	/// </summary>
	private Dictionary<string, Wallpaper> wallpaperDictionary = new Dictionary<string, Wallpaper>();

	/// <summary>
	/// Set only by GenerateBundlingTable. DumpSQLFile also reads it, so DumpSQLFile called on its
	/// own before any GenerateBundlingTable call has no connection to use.
	/// </summary>
	private SQLiteConnection connection;

	/// <summary>
	/// Starting value for the per-animation minimum in _setupDialogAnimations. An animation whose
	/// level is still this value afterwards is treated as unused and gets no row.
	/// </summary>
	private const int NO_UNLOCK_LEVEL = 1000;
	/// <summary>
	/// Does no setup: the connection and the three id lookups stay null until GenerateBundlingTable
	/// assigns them.
	/// </summary>
	public BalancingExporter ()
	{
	}

	/// <summary>
	/// Runs the whole export: it prepares the lookups, runs every setup step in a fixed order, then
	/// dumps the SQL files. The order matters in at least one place: _setupFurniture registers
	/// filenames before _setupBoutiqueDefaultFurniture, which skips any filename already
	/// registered. contestBrandList is only passed on to DumpSQLFile.
	/// </summary>
	public void GenerateBundlingTable (SQLiteConnection _connection,List<ContestBrand> contestBrandList)
	{
		connection = _connection;

        // Makes sure the BundleDownloadInfo table exists before the setup steps add to it and
        // before DumpSQLFile reads its mapping.
        connection.CreateTable<BundleDownloadInfo>();

		// ToDictionary throws on a repeated key, so a duplicate ItemId here stops the run before
		// any setup step executes. The same holds for the props and animation lookups below.
		itemDictionary = connection.Table<Item> ().ToDictionary ((Item x) => {
			return x.ItemId;
		});

		propsDictionary = connection.Table<Props> ().ToDictionary ((Props x) => {
			return x.PropsId;
		});

		// Keyed by AssetLibraryAnimationId so the ids stored on poses, expressions and slides can
		// be looked up directly.
		animationDictionary = connection.Table<global::SellaZo.Models.DB.Animation> ().ToDictionary ((global::SellaZo.Models.DB.Animation x) => {
			return x.AssetLibraryAnimationId;
		});

		// Each step below reads its own table and adds rows independently. Apart from the shared
		// dictionaries, none of them reads another step's output.
		_setupCharacters();

		_setupProducts ();

		_setupYouCustomization ();

		_setupPose ();

		_setupExpression();

		_setupFurniture ();

        _setupWallpaper ();

		_setupFloorTile ();

		_setupBoutique ();

		_setupDialogAnimations ();

		_setupContest ();

		// Must stay after _setupFurniture, because both share furnitureDictionary and this step
		// skips any file already registered there.
		_setupBoutiqueDefaultFurniture ();

		_setupTestAssets ();

		_setupSpecialDeals ();

		_setupFeatureTags ();

		_setupVipLevelConfig ();

		_setupMysterySetConfig ();

		_setupSlideBGConfig ();

		_setupCategoryConfig();

		_setupMetaCategoryConfig ();

		_setupBrandConfig ();

		_setupFurnitureTypeConfig ();

		_setupOccasions ();

		_setupDailySpecial ();

		_setupRewardDealSetConfig ();

		// Runs after every setup step so that the BundleDownloadInfo rows they produced are part
		// of the export.
		DumpSQLFile(contestBrandList);
	}

	/// <summary>
	/// Exports each listed table in full through _exportQuery and joins the results in the order
	/// shown. A table with no rows adds nothing. Contest is not in this list; it is written to its
	/// own file with a fixed column list. Both files are written relative to the current working
	/// directory.
	/// </summary>
	public void DumpSQLFile(List<ContestBrand> contestBrandList)
	{

		string batches = string.Empty;
		batches += _exportQuery(connection.GetMapping<Product>());
		batches += _exportQuery(connection.GetMapping<Furniture>());
		batches += _exportQuery(connection.GetMapping<YouCustomization>());
		batches += _exportQuery(connection.GetMapping<FloorTile>());
		batches += _exportQuery(connection.GetMapping<Wallpaper>());
		batches += _exportQuery(connection.GetMapping<Pose>());
		batches += _exportQuery(connection.GetMapping<Boutique>());
		batches += _exportQuery(connection.GetMapping<FeatureTag>());
		batches += _exportQuery(connection.GetMapping<SpecialDeal>());
		batches += _exportQuery(connection.GetMapping<VIPLevelConfig>());
		batches += _exportQuery(connection.GetMapping<MysterySet>());
		batches += _exportQuery(connection.GetMapping<BundleDownloadInfo>());
		batches += _exportQuery(connection.GetMapping<MysterySet>());
		batches += _exportQuery(connection.GetMapping<Props>());
		batches += _exportQuery(connection.GetMapping<SlideBG>());
		batches += _exportQuery(connection.GetMapping<Category>());
		batches += _exportQuery(connection.GetMapping<Brand>());
		batches += _exportQuery(connection.GetMapping<FurnitureType>());
		batches += _exportQuery(connection.GetMapping<Expression>());
		batches += _exportQuery(connection.GetMapping<MetaCategory>());
		batches += _exportQuery(connection.GetMapping<ColorTag>());
		batches += _exportQuery(connection.GetMapping<RewardDealSet>());

		// WriteAllText replaces any existing sql_update.sql rather than appending to it.
		File.WriteAllText("sql_update.sql",batches);

		// Only these columns are selected and exported, in this order. Each name is placed
		// directly into the SELECT, so every name must match a column of the contest table.
		TableMapping contestMapping = connection.GetMapping<Contest>();
		List<string> contestHeader = new List<string>();
		contestHeader.Add("contest_id");
		contestHeader.Add("detail");
		contestHeader.Add("vote_description");
        contestHeader.Add("contest_type");
		contestHeader.Add("reward_participant_type");
		contestHeader.Add("reward_good_type");
		contestHeader.Add("reward_great_type");
		contestHeader.Add("brand");
		contestHeader.Add("title");
		contestHeader.Add("classification");
        contestHeader.Add("start_time");
        contestHeader.Add("end_time");
        contestHeader.Add("start_timestamp");
        contestHeader.Add("end_timestamp");
        contestHeader.Add("max_voting");
        contestHeader.Add("max_voting_per_player");
		contestHeader.Add("reward_participant_value");
        contestHeader.Add("reward_good_value");
        contestHeader.Add("reward_great_value");
        contestHeader.Add("reward_item_name");
		contestHeader.Add("unlock_level");
		contestHeader.Add("max_level");
		contestHeader.Add("moodboard_bg_id");
		contestHeader.Add("fashion_bg_id");

		// Reuses the batches variable; its earlier contents are already on disk by this point.
		batches = _exportContestQuery(contestMapping,contestHeader);

		File.WriteAllText("sql_contest_update.sql",batches);
	}

	/// <summary>
	/// Builds one MySQL-style "INSERT ... ON DUPLICATE KEY UPDATE" statement per row, so an
	/// existing row with the same key is updated in place instead of being deleted and reinserted.
	/// When specificHeaders is null, the mapping's columns are used and collected into
	/// specificHeaders, so the column list is always available by index below.
	/// </summary>
	private string _exportContestQuery(TableMapping mapping, List<string> specificHeaders = null)
	{
		string header = string.Empty;
		string result = string.Empty;

		// Joins the given names with commas. Unlike the branch below, these names are not wrapped
		// in backticks.
		if(specificHeaders != null)
		{
			foreach(string column in specificHeaders)
			{
				header += column;
				if(column != specificHeaders[specificHeaders.Count-1])
				{
					header += ",";
				}
			}
		}
		else
		{
			specificHeaders = new List<string>();
			foreach(TableMapping.Column column in mapping.Columns)
			{
				// "order" is an SQL keyword, so it is wrapped in backticks to be used as a column
				// name. For example, a mapping with columns id and order gives the header
				// id,`order`.
				string headerKey = column.Name.Equals("order") ? string.Format("`{0}`",column.Name) : column.Name;
				header += headerKey;
				specificHeaders.Add(headerKey);
				if(column != mapping.Columns[mapping.Columns.Length - 1])
				{
					header += ",";
				}
			}
		}

		// Selecting the header columns explicitly keeps each row's values in the same order as
		// specificHeaders, so specificHeaders[i] below names the i-th value.
		List<object[]> rows = connection.Query(string.Format("SELECT {0} from {1} ",header,mapping.TableName));

		foreach(object[] objects in rows)
		{
			// Every row gets its own INSERT statement; unlike _exportQuery, rows are not batched.
			string baseLine = string.Format("INSERT INTO {0} ({1}) VALUES \n",mapping.TableName,header);
			string value = "(";
			string overwriteLine = string.Empty;
			for(int i = 0 ; i < objects.Length ; i++)
			{
				object cell = objects[i];
				string escapedValue = string.Empty;
				// Null and empty values both become '' rather than NULL. Every value, numbers
				// included, is written as a quoted string.
				if(cell == null || cell.ToString().Length == 0)
				{
					escapedValue = string.Empty;
				}
				else
				{
					// Each backslash is doubled first. Then each single quote is doubled. For
					// example, O'Neil becomes O''Neil. This order keeps a backslash from escaping
					// the quote that closes the value.
					escapedValue = cell.ToString().Replace(@"\",@"\\");
		            escapedValue = escapedValue.Replace("'","''");
				}
	            value += "'" + escapedValue + "'";
	            // Builds the update list as "column = 'value'" pairs, so a duplicate key
	            // overwrites every selected column, including the key columns.
	            overwriteLine += string.Format("{0} = {1} ",specificHeaders[i],(escapedValue!=string.Empty) ? "'"+escapedValue+"'" : "''" );
	            if(i != objects.Length - 1)
				{
					value += ",";
					overwriteLine += ",";
				}
			}

			// For columns id and detail with values 5 and a'b, this gives "INSERT INTO table
			// (id,detail) VALUES", a line break, then "('5','a''b') ON DUPLICATE KEY UPDATE id =
			// '5' ,detail = 'a''b' ;".
			baseLine += value + ") ON DUPLICATE KEY UPDATE " + overwriteLine + ";\n";
			
			result += baseLine;
		}

		return result;
	}

	/// <summary>
	/// Turns a whole table into one or more REPLACE INTO statements holding many rows each. The
	/// column list comes from the mapping, but the values come from SELECT *, so the table's
	/// physical column order must match the mapping's column order. Returns an empty string for an
	/// empty table.
	/// </summary>
	private string _exportQuery(TableMapping mapping)
	{
		string header = string.Empty;
		foreach(TableMapping.Column column in mapping.Columns)
		{
			// Same backtick wrapping for the "order" column as in _exportContestQuery.
			string key = column.Name.Equals("order") ? string.Format("`{0}`",column.Name) : column.Name;
			header += key;
			if(column != mapping.Columns[mapping.Columns.Length - 1])
			{
				header += ",";
			}
		}

		// With a limit of 500 and the check batchCount > batchSize, a statement holds 502 rows.
		// Rows 1 to 501 take the else branch and raise batchCount to 501. Row 502 then closes the
		// statement with ";" and starts a new one. For 1,200 rows this gives statements of 502,
		// 502 and 196 rows.
		int batchSize = 500;
		int batchCount = 0;

		string baseLine = string.Format("REPLACE INTO {0} ({1}) VALUES \n",mapping.TableName,header);

		// Each row arrives as an object array in the column order SELECT * returns.
		List<object[]> rows = connection.Query(string.Format("SELECT * from {0}",mapping.TableName));

		// Returning early also keeps an empty table from producing a dangling "REPLACE INTO ...
		// VALUES" header with no rows.
		if(rows.Count == 0)
		{
			return string.Empty;
		}

		foreach(object[] objects in rows)
		{
			string value = string.Empty;
			for (int i = 0; i < objects.Length; i++)
            {
            	object cell = objects[i];
            	string escapedValue = string.Empty;
				if(cell == null || cell.ToString().Length == 0)
				{
					escapedValue = string.Empty;
				}
				else
				{
					// Same escaping as the contest export: double each backslash, then
					// double the single quotes.
					escapedValue = cell.ToString().Replace(@"\",@"\\");
		            escapedValue = escapedValue.Replace("'","''");
				}
	            // Every value is quoted and joined with commas. Empty and null values become ''
	            // rather than NULL, as in the contest export.
	            value += "'" + escapedValue + "'";
	            if(i != objects.Length - 1)
				{
					value += ",";
				}
            }
		
			// This row closes the current statement. A new REPLACE INTO header is opened only if
			// more rows follow, so the text never ends with an empty statement.
			if(batchCount > batchSize)
			{
				batchCount = 0;
				baseLine += string.Format("({0}){1}\n",value,";\n");
				// Compares array references, not contents, to find the table's last row.
				if(objects != rows[rows.Count-1])
				{
					baseLine += string.Format("REPLACE INTO {0} ({1}) VALUES \n",mapping.TableName,header);
				}
			}
			else
			{
				batchCount ++;
				// The last row ends the statement with ";" and every other row ends with a comma,
				// so the final batch is always closed whatever its size.
				baseLine += string.Format("({0}){1}\n",value,(objects == rows[rows.Count-1]) ? ";\n" : ",");
			}

		}

		return baseLine;
	}

	/// <summary>
	/// Each setup step stores a member's name as text through ToString(), so renaming a member
	/// changes the AssetType string written to the rows and exported.
	/// </summary>
	public enum AssetType
    {
        pose_thumbnail,
        wallpaper_thumbnail,
        wallpaper_asset_bundle,
        floor_tile_thumbnail,
        contest_item_thumbnail,
        contest_item_solvavo,
        contest_image_moodboard,
        contest_image_fashion_bg,
        contest_image_tip,
        animation,

        furniture_thumbnail,
        furniture_asset_bundle,

        props_asset_bundle,
        props_thumbnail,
        displaygraphic_asset_bundle,

        boutique_asset_bundle,
        boutique_floor_tile_asset_bundle,

        boutique_shop_loading_screen,
        boutique_shop_dressup_screen,

        character_thumbnail,

        slide_animation,
        item,

        special_deal_icon,
        special_deal_image,

        feature_tag_thumbnail,

        vip_level,

        mystery_set,

        slide_bg,

        category,
        furnitureType,
        brand,

        occasions_thumbnail,

        daily_special,

        meta_category,

        reward_deal_set
    }

    /// <summary>
    /// For each product, records its props files and its item. A product that has both a props id
    /// and an item id gets rows for both. All rows take the product's UnlockLevel.
    /// </summary>
    private void _setupProducts()
    {
        var products = connection.Table<Product>().ToList();


        foreach (var product in products)
        {
            // A PropsId of 0 or less means the product has no props. A props id missing from the
            // lookup is skipped without any log.
            if (product.PropsId > 0 && propsDictionary.ContainsKey(product.PropsId))
            {
                Props props = propsDictionary[product.PropsId];


                // Up to four props bundles plus a display-graphics bundle, each recorded only when
                // its name is non-empty. A props row with all five names empty still gets the
                // thumbnail below.
                if (!string.IsNullOrEmpty(props.PropsBundleName1))
                {
                    BundleDownloadInfo s = new BundleDownloadInfo();
                    s.AssetType = AssetType.props_asset_bundle.ToString();
                    s.UnlockLevel = product.UnlockLevel;
                    s.FileName = props.PropsBundleName1;

                    s.Create();
                }

                if (!string.IsNullOrEmpty(props.PropsBundleName2))
                {
                    BundleDownloadInfo s = new BundleDownloadInfo();
                    s.AssetType = AssetType.props_asset_bundle.ToString();
                    s.UnlockLevel = product.UnlockLevel;
                    s.FileName = props.PropsBundleName2;

                    s.Create();
                }

                if (!string.IsNullOrEmpty(props.PropsBundleName3))
                {
                    BundleDownloadInfo s = new BundleDownloadInfo();
                    s.AssetType = AssetType.props_asset_bundle.ToString();
                    s.UnlockLevel = product.UnlockLevel;
                    s.FileName = props.PropsBundleName3;

                    s.Create();
                }

                if (!string.IsNullOrEmpty(props.PropsBundleName4))
                {
                    BundleDownloadInfo s = new BundleDownloadInfo();
                    s.AssetType = AssetType.props_asset_bundle.ToString();
                    s.UnlockLevel = product.UnlockLevel;
                    s.FileName = props.PropsBundleName4;

                    s.Create();
                }

                if (!string.IsNullOrEmpty(props.DisplayGraphicsBundleName))
                {
                    BundleDownloadInfo s = new BundleDownloadInfo();
                    s.AssetType = AssetType.displaygraphic_asset_bundle.ToString();
                    s.UnlockLevel = product.UnlockLevel;
                    s.FileName = props.DisplayGraphicsBundleName;

                    s.Create();
                }

                // The thumbnail path is derived from the props id and is added for every props
                // found, even if it has no bundles. For example, PropsId 42 gives
                // "Props/icon/42.png".
                BundleDownloadInfo s2 = new BundleDownloadInfo();
                s2.AssetType = AssetType.props_thumbnail.ToString();
                s2.UnlockLevel = product.UnlockLevel;
                s2.FileName = string.Format("Props/icon/{0}.png", props.PropsId);

                s2.Create();
            }

            // An ItemId of 0 or less means no item. A positive id that is missing from the lookup
            // is logged at info level, not as an error, and skipped.
            if (product.ItemId > 0)
            {
                if (itemDictionary.ContainsKey(product.ItemId))
                {
                    Item item = itemDictionary[product.ItemId];
                    BundleDownloadInfo s = new BundleDownloadInfo();
                    s.AssetType = AssetType.item.ToString();
                    s.UnlockLevel = product.UnlockLevel;
                    // FileName holds the item's AssetType value, and BundleId holds the item id.
                    // The character, customization and test-asset steps fill item rows the same
                    // way.
                    s.FileName = item.AssetType;
                    s.BundleId = item.ItemId;
                    s.Create();
                }
                else {
                    Debug.Log(" Item Not Found : ID: " + product.ItemId + " Product: " + product.ProductId);
                }
            }
        }

    }

    /// <summary>
    /// Adds one item row per customization at the customization's unlock level. There is no check
    /// for an id above zero, so an ItemId of 0 is looked up like any other id and is logged as an
    /// error if it is missing.
    /// </summary>
    private void _setupYouCustomization()
    {
        var youCustomizations = connection.Table<YouCustomization>().ToList();


        foreach (var youCustomization in youCustomizations)
        {
            if (!itemDictionary.ContainsKey(youCustomization.ItemId))
            {
                Debug.LogError("Item Not Found : ID: " + youCustomization.ItemId + " YouCustomization: " + youCustomization.YouCustomizationId);
                continue;
            }

            Item item = itemDictionary[youCustomization.ItemId];

            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.item.ToString();
            s.UnlockLevel = youCustomization.UnlockLevel;
            s.FileName = item.AssetType;
            s.BundleId = item.ItemId;
            s.Create();
        }
    }

    /// <summary>
    /// Makes two passes so that all animation rows come before all thumbnail rows. Both passes skip
    /// a pose whose body animation is missing, so that pose gets no thumbnail row either.
    /// </summary>
    private void _setupPose()
    {
        var poses = connection.Table<Pose>().ToList();


        foreach (var pose in poses)
        {
            if (!animationDictionary.ContainsKey(pose.BodyAnimationAssetId))
            {
                Debug.LogError("Body Animation Not Found : ID: " + pose.BodyAnimationAssetId + " Pose: " + pose.PoseId);
                continue;
            }

            BundleDownloadInfo bundleDL = new BundleDownloadInfo();

            bundleDL.AssetType = AssetType.animation.ToString();
            bundleDL.UnlockLevel = pose.UnlockLevel;
            bundleDL.FileName = animationDictionary[pose.BodyAnimationAssetId].FileName;
            bundleDL.BundleId = animationDictionary[pose.BodyAnimationAssetId].AssetLibraryAnimationId;

            bundleDL.Create();
        }

        // Repeats the same check as the first pass but logs at info level. These rows carry no
        // BundleId.
        foreach (var pose in poses)
        {
            if (!animationDictionary.ContainsKey(pose.BodyAnimationAssetId))
            {
                Debug.Log("Body Animation Not Found : ID: " + pose.BodyAnimationAssetId + " Pose: " + pose.PoseId);
                continue;
            }

            BundleDownloadInfo bundleDL = new BundleDownloadInfo();

            bundleDL.AssetType = AssetType.pose_thumbnail.ToString();
            bundleDL.UnlockLevel = pose.UnlockLevel;
            bundleDL.FileName = pose.Thumbnail;
            bundleDL.Create();
        }
    }

    /// <summary>
    /// Follows the same two-pass pattern as _setupPose, but uses the face animation. A missing face
    /// animation is logged at info level in both passes.
    /// </summary>
    private void _setupExpression()
    {
        var expressions = connection.Table<Expression>().ToList();


        foreach (var expression in expressions)
        {
            if (!animationDictionary.ContainsKey(expression.FaceAnimationAssetId))
            {
                Debug.Log("Face Animation Not Found : ID: " + expression.FaceAnimationAssetId + " Expression: " + expression.ExpressionId);
                continue;
            }

            BundleDownloadInfo bundleDL = new BundleDownloadInfo();

            bundleDL.AssetType = AssetType.animation.ToString();
            bundleDL.UnlockLevel = expression.UnlockLevel;
            bundleDL.FileName = animationDictionary[expression.FaceAnimationAssetId].FileName;
            bundleDL.BundleId = animationDictionary[expression.FaceAnimationAssetId].AssetLibraryAnimationId;

            bundleDL.Create();
        }

        foreach (var expression in expressions)
        {
            if (!animationDictionary.ContainsKey(expression.FaceAnimationAssetId))
            {
                Debug.Log("Face Animation Not Found : ID: " + expression.FaceAnimationAssetId + " Expression: " + expression.ExpressionId);
                continue;
            }

            BundleDownloadInfo bundleDL = new BundleDownloadInfo();

            // Expression thumbnails are stored under the pose_thumbnail type, because the enum has
            // no separate expression type.
            bundleDL.AssetType = AssetType.pose_thumbnail.ToString();
            bundleDL.UnlockLevel = expression.UnlockLevel;
            bundleDL.FileName = expression.Thumbnail;
            bundleDL.Create();
        }
    }

    /// <summary>
    /// Adds a thumbnail row and a bundle row for each furniture at its own unlock level. It also
    /// registers each bundle filename in furnitureDictionary, so _setupBoutiqueDefaultFurniture can
    /// skip furniture already covered. A null StreamingBundleFilename cannot be a dictionary key
    /// and would throw here.
    /// </summary>
    private void _setupFurniture () {

        var furnitures = connection.Table<Furniture>().ToList();

        foreach (var furniture in furnitures) {
            // Furniture that shares a bundle file with an earlier row is logged and skipped, so
            // both of its rows are dropped, even though its thumbnail may differ. The earlier row
            // keeps its own unlock level.
            if (furnitureDictionary.ContainsKey(furniture.StreamingBundleFilename)) {
                Debug.LogError(string.Format(" duplicated furniture id : {0} , boutique id:{1} ,unlock level:{2} ,StreamingBundleFilename:{3}",furniture.FurnitureId, furniture.BoutiqueId, furniture.UnlockLevel, furniture.StreamingBundleFilename));
                continue;
            }

            furnitureDictionary.Add(furniture.StreamingBundleFilename, furniture);

            int unlockLevel = furniture.UnlockLevel;

            BundleDownloadInfo s2 = new BundleDownloadInfo();
            s2.AssetType = AssetType.furniture_thumbnail.ToString();
            s2.UnlockLevel = furniture.UnlockLevel;
            s2.FileName = furniture.Thumbnail;
            s2.Create();

            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.furniture_asset_bundle.ToString();
            s.UnlockLevel = furniture.UnlockLevel;
            s.FileName = furniture.StreamingBundleFilename;
            s.Create();
        }
    }


    /// <summary>
    /// Covers furniture that a boutique places by default, at the lower of the furniture's and the
    /// boutique's unlock levels. It skips any bundle filename already in furnitureDictionary,
    /// including those registered by _setupFurniture.
    /// </summary>
    private void _setupBoutiqueDefaultFurniture()
    {
        var boutiqueDefaults = connection.Table<BoutiqueDefaultFurniture>().ToList();

        foreach (var df in boutiqueDefaults) {
            // Both lookups use First() with no fallback, so a default entry whose furniture or
            // boutique row does not exist ends the run with an exception.
            Furniture furniture = connection.Table<Furniture>().Where(x => x.FurnitureId == df.FurnitureId).First();
            Boutique boutique = connection.Table<Boutique>().Where(x => x.BoutiqueId == df.BoutiqueId).First();
            if(furnitureDictionary.ContainsKey(furniture.StreamingBundleFilename))
            {
                continue;
            }
            furnitureDictionary.Add(furniture.StreamingBundleFilename, furniture);
            // Takes the lower of the two levels. For example, furniture level 12 in a boutique at
            // level 5 gives 5, and furniture level 3 in a boutique at level 5 gives 3.
            int unlockLevel = furniture.UnlockLevel >= boutique.UnlockLevel ? boutique.UnlockLevel : furniture.UnlockLevel;

            BundleDownloadInfo s2 = new BundleDownloadInfo();
            s2.AssetType = AssetType.furniture_thumbnail.ToString();
            s2.UnlockLevel = unlockLevel;
            s2.FileName = furniture.Thumbnail;
            s2.Create();

            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.furniture_asset_bundle.ToString();
            s.UnlockLevel = unlockLevel;
            s.FileName = furniture.StreamingBundleFilename;
            s.Create();
        }
    }

    /// <summary>
    /// Adds a thumbnail row and a bundle row per wallpaper, at a level lowered to match any
    /// boutique that uses the wallpaper as its default.
    /// </summary>
    private void _setupWallpaper () {

        var wallpapers = connection.Table<Wallpaper>().ToList();

        foreach (var wallpaper in wallpapers) {

            // Repeats are detected by ResourcePath, although the bundle row records
            // StreamingBundleFilename. Two wallpapers with different paths but the same bundle
            // file both get rows.
            if (wallpaperDictionary.ContainsKey(wallpaper.ResourcePath))
            {
                Debug.LogError(" duplicated wallpaper id ! " + wallpaper.WallpaperId);
                continue;
            }
            wallpaperDictionary.Add(wallpaper.ResourcePath, wallpaper);

            // Runs one query per wallpaper to find every boutique that uses it as its default.
            List<Boutique> boutiques = connection.Table<Boutique>().Where(x => x.DefaultWallpaperId == wallpaper.WallpaperId).ToList();

            // Takes the lowest level among the wallpaper and those boutiques. For example, a
            // wallpaper at level 20 used by boutiques at levels 8 and 15 gets level 8. With no
            // such boutiques, it keeps its own level.
            int unlockLevel = wallpaper.UnlockLevel;
            foreach (Boutique boutique in boutiques) {
                if (boutique.UnlockLevel < unlockLevel) {
                    unlockLevel = boutique.UnlockLevel;
                }
            }

            BundleDownloadInfo s2 = new BundleDownloadInfo();
            s2.AssetType = AssetType.wallpaper_thumbnail.ToString();
            s2.UnlockLevel = unlockLevel;
            s2.FileName = wallpaper.Thumbnail;
            s2.Create();

            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.wallpaper_asset_bundle.ToString();
            s.UnlockLevel = unlockLevel;
            s.FileName = wallpaper.StreamingBundleFilename;
            s.Create();
        }
    }

    /// <summary>
    /// Adds thumbnail rows only, at each tile's own level. There is no duplicate check.
    /// </summary>
    private void _setupFloorTile(){

        var floorTiles = connection.Table<FloorTile>().ToList();

        foreach (var floorTile in floorTiles) {
            BundleDownloadInfo s2 = new BundleDownloadInfo();
            s2.AssetType = AssetType.floor_tile_thumbnail.ToString();
            s2.UnlockLevel = floorTile.UnlockLevel;
            s2.FileName = floorTile.Thumbnail;
            s2.Create();
        }
    }

    /// <summary>
    /// RewardGreatValue is used as an item id here. Contests whose reward item is missing get no
    /// item thumbnail or solvavo row, but still get their images. Every row carries the contest's Brand
    /// and BundleId.
    /// </summary>
    private void _setupContest () {
        var contests = connection.Table<Contest>().ToList();


        foreach (var contest in contests) {
            
            int itemId = contest.RewardGreatValue;
            
            if (!itemDictionary.ContainsKey(itemId))
            {
                Debug.Log("Item Not Found : ID: " + itemId + " Contest: " + contest.ContestId);
                continue;
            }

            Item item = itemDictionary[itemId];

            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.contest_item_thumbnail.ToString();
            s.UnlockLevel = contest.UnlockLevel;
            // solvavo items use their solvavo thumbnail; every other asset type uses the JSON thumbnail.
            s.FileName = item.AssetType == "solvavo"? item.SolvavoThumbnailFileName:item.JsonThumbnailFileName;
            s.Brand = contest.Brand;
            s.BundleId = contest.BundleId;
            s.Create();
        }
        // Second pass: only solvavo reward items get an extra row, for their SolvavoFileName, in
        // addition to the thumbnail from the first pass.
        foreach (var contest in contests) {

            int itemId = contest.RewardGreatValue;

            if (!itemDictionary.ContainsKey(itemId))
            {
                Debug.Log("Item Not Found : ID: " + itemId + " Contest: " + contest.ContestId);
                continue;
            }

            Item item = itemDictionary[itemId];
            if(item.AssetType == "solvavo")
            {
                BundleDownloadInfo s = new BundleDownloadInfo();
                s.AssetType = AssetType.contest_item_solvavo.ToString();
                s.UnlockLevel = contest.UnlockLevel;
                s.FileName = item.SolvavoFileName;
                s.Brand = contest.Brand;
                s.BundleId = contest.BundleId;
                s.Create();
            }
        }
        // Every contest gets a moodboard row, with no check on the reward item and no check for an
        // empty MoodboardBg.
        foreach (var contest in contests)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.contest_image_moodboard.ToString();
            s.UnlockLevel = contest.UnlockLevel;
            s.FileName = contest.MoodboardBg;
            s.Brand = contest.Brand;
            s.BundleId = contest.BundleId;
            s.Create();
        }
        foreach(var contest in contests){

            // Only contests marked IsFashionContest get a fashion background row.
            if(contest.IsFashionContest){
                BundleDownloadInfo s = new BundleDownloadInfo();
                s.AssetType = AssetType.contest_image_fashion_bg.ToString();
                s.UnlockLevel = contest.UnlockLevel;
                s.FileName = contest.FashionBg;
                s.Brand = contest.Brand;
                s.BundleId = contest.BundleId;
                s.Create();
            }

        }
        // Every contest gets a tip image row. Each pass covers all contests, so rows are grouped
        // by asset type rather than by contest.
        foreach(var contest in contests){
            
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.contest_image_tip.ToString();
            s.UnlockLevel = contest.UnlockLevel;
            s.FileName = contest.TipImage;
            s.Brand = contest.Brand;
            s.BundleId = contest.BundleId;
            s.Create();
        }
    }

    /// <summary>
    /// Adds four rows per boutique, one pass per asset type: shop prefab, floor-tile bundle,
    /// loading screen and dress-up screen. Each row carries the boutique's unlock level and
    /// BoutiqueId as BundleId. No field is checked for emptiness.
    /// </summary>
    private void _setupBoutique()
    {
        var boutiques = connection.Table<Boutique>().ToList();

        foreach (var boutique in boutiques)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.boutique_asset_bundle.ToString();
            s.UnlockLevel = boutique.UnlockLevel;
            s.FileName = boutique.ShopPrefab;
            s.BundleId = boutique.BoutiqueId;
            s.Create();
        }
        foreach (var boutique in boutiques)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.boutique_floor_tile_asset_bundle.ToString();
            s.UnlockLevel = boutique.UnlockLevel;
            s.FileName = boutique.StreamingBundleFilename;
            s.BundleId = boutique.BoutiqueId;
            s.Create();
        }

        foreach (var boutique in boutiques)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.boutique_shop_loading_screen.ToString();
            s.UnlockLevel = boutique.UnlockLevel;
            s.FileName = boutique.LoadingScreenFileName;
            s.BundleId = boutique.BoutiqueId;
            s.Create();
        }

        foreach (var boutique in boutiques)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.boutique_shop_dressup_screen.ToString();
            s.UnlockLevel = boutique.UnlockLevel;
            s.FileName = boutique.DressupScreenFileName;
            s.BundleId = boutique.BoutiqueId;
            s.Create();
        }
    }

    /// <summary>
    /// Adds a thumbnail row per character, then an item row for every item the character wears.
    /// Item rows use the character's level, not the item's own.
    /// </summary>
    private void _setupCharacters()
    {
        var characters = connection.Table<Character>().ToList();

        foreach (var character in characters) {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.character_thumbnail.ToString();
            // A level of 0 is raised to 1. For example, a character at level 0 gives 1 and a
            // character at level 7 gives 7. The item rows below use the same rule.
            s.UnlockLevel = character.UnlockLevel != 0 ? character.UnlockLevel : 1;
            s.FileName = character.Thumbnail;
            s.Create();
        }
            

        foreach (var character in characters) {
            
            // Runs one query per character. An item worn by several characters gets one row for
            // each of them.
            var items = connection.Table<CharacterItem>().Where(x => x.CharacterId == character.CharacterId).ToList();


            foreach (var item in items)
            {
                int itemId = item.ItemId;

                if (!itemDictionary.ContainsKey(itemId))
                {
                    Debug.Log("Item Not Found : ID: " + itemId + " CharacterItem: " + item.CharacterItemId + " Character: " + character.CharacterId);
                    continue;
                }

                Item itemData = itemDictionary[itemId];
                
                BundleDownloadInfo s = new BundleDownloadInfo();
                s.AssetType = AssetType.item.ToString();
                s.UnlockLevel = character.UnlockLevel != 0 ? character.UnlockLevel : 1;
                s.FileName = itemData.AssetType;
                s.BundleId = itemData.ItemId;
                s.Create();
            }
        }

       
    }

    /// <summary>
    /// Adds one thumbnail row per occasion. A Level of 0 is raised to 1, as for characters.
    /// </summary>
    private void _setupOccasions() {
    	var occasions = connection.Table<Occasions>().ToList();

    	foreach(var occasion in occasions) {
    		BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.occasions_thumbnail.ToString();
            s.UnlockLevel = occasion.Level != 0? occasion.Level : 1;
            s.FileName = occasion.Thumbnail;
            s.Create();
    	}
    }

    /// <summary>
    /// Adds four fixed background files at level 1, taken from constants on
    /// DailySpecialPanelViewModel. They do not depend on any table.
    /// </summary>
    private void _setupDailySpecial() {
    	BundleDownloadInfo s = new BundleDownloadInfo();
        s.AssetType = AssetType.daily_special.ToString();
        s.UnlockLevel = 1;
        s.FileName = DailySpecialPanelViewModel.DAILY_SPECIAL_BG;
        s.Create();

        s = new BundleDownloadInfo();
        s.AssetType = AssetType.daily_special.ToString();
        s.UnlockLevel = 1;
        s.FileName = DailySpecialPanelViewModel.ON_SALE_BG;
        s.Create();

        s = new BundleDownloadInfo();
        s.AssetType = AssetType.daily_special.ToString();
        s.UnlockLevel = 1;
        s.FileName = DailySpecialPanelViewModel.DAILY_SPECIAL_DRESSUP_BG;
        s.Create();

        s = new BundleDownloadInfo();
        s.AssetType = AssetType.daily_special.ToString();
        s.UnlockLevel = 1;
        s.FileName = DailySpecialPanelViewModel.ON_SALE_DRESSUP_BG;
        s.Create();
    }

    /// <summary>
    /// First adds a fixed list of animations at level 1. It then finds the animations used in quest
    /// dialogs and records each at the lowest RequiredLevel of the quests that use it.
    /// </summary>
    private void _setupDialogAnimations()
    {

        int[] assetLibraryIds = {
            337,
            633,
            611,
            610,
            639,
            640,
            689,
            7,
            8,
            9,
            10,
        };
        // The indexer is used without ContainsKey, so if any listed id is not in the lookup, the
        // run stops with KeyNotFoundException.
        foreach (int id in assetLibraryIds) {
            global::SellaZo.Models.DB.Animation a = animationDictionary[id];
            
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.animation.ToString();
            s.UnlockLevel = 1;
            s.FileName = a.FileName;
            s.BundleId = a.AssetLibraryAnimationId;
            s.Create();
        }

        var slides = connection.Table<Slide>().ToList();

        var slideshows =  connection.Table<Slideshow>().ToDictionary(x => x.SlideshowId); //dictionary !

        Dictionary<int, int> unlockLevels = new Dictionary<int,int>(); //animation id to unlockLevel


        foreach (var slide in slides)
        {
            
            //query quest that uses this slideshow!
            var quest = connection.Query<Quest>("select * from quest where open_dialog_id = ? or close_dialog_id = ? ", slide.SlideshowId, slide.SlideshowId).FirstOrDefault();            

            // Only the first quest whose open or close dialog matches the slide's slideshow is
            // used; other quests on the same slideshow do not affect the level. Slides that no
            // quest uses are ignored.
            if (quest != null)
            {

                // A zero id is only logged here; it is still recorded below and then reported
                // again in the output loop.
                if (slide.FaceAnimationAssetId == 0) {
                    Debug.LogError("face animation is 0 !? , content " + slide.Content);
                }
                if (slide.BodyAnimationAssetId == 0) {
                    Debug.LogError("body animation is 0 !? , content " + slide.Content);
                }

                // Keeps the minimum level per animation, starting from NO_UNLOCK_LEVEL. For
                // example, an animation used by quests at levels 7 and then 3 ends at 3. A quest
                // at level 1000 or above leaves the sentinel in place, so that animation gets no
                // row.
                if (!unlockLevels.ContainsKey(slide.FaceAnimationAssetId)){
                    unlockLevels.Add(slide.FaceAnimationAssetId, NO_UNLOCK_LEVEL);
                }
                if (quest.RequiredLevel < unlockLevels[slide.FaceAnimationAssetId])
                {
                    unlockLevels[slide.FaceAnimationAssetId] = quest.RequiredLevel;
                }

                if (!unlockLevels.ContainsKey(slide.BodyAnimationAssetId))
                {
                    unlockLevels.Add(slide.BodyAnimationAssetId, NO_UNLOCK_LEVEL);
                }
                if (quest.RequiredLevel < unlockLevels[slide.BodyAnimationAssetId])
                {
                    unlockLevels[slide.BodyAnimationAssetId] = quest.RequiredLevel;
                }
            }
        }

        // Only animations whose level fell below the sentinel get a row. An id missing from the
        // lookup, such as 0, is logged and skipped.
        foreach(int animationId in unlockLevels.Keys)
        {
            int unlockLevel = unlockLevels[animationId];

            if (unlockLevel != NO_UNLOCK_LEVEL)
            {

                if (!animationDictionary.ContainsKey(animationId)) {
                    Debug.LogError("Animation not found, ID: " + animationId + " " + ((animationId == 0) ? " - must not be 0" : ""));
                    continue;
                }

                global::SellaZo.Models.DB.Animation a = animationDictionary[animationId];
                BundleDownloadInfo s = new BundleDownloadInfo();
                s.AssetType = AssetType.animation.ToString();
                s.UnlockLevel = unlockLevel;
                s.FileName = a.FileName;
                s.BundleId = a.AssetLibraryAnimationId;
                s.Create();
            }
        }

    }

    /// <summary>
    /// Adds an item row for each test asset at a fixed level of 2000. Missing items get a warning
    /// rather than an error.
    /// </summary>
    private void _setupTestAssets() {
    	var tests = connection.Table<TestAsset>().ToList();
        Item item = null;
    	foreach(var test in tests) {
            if (itemDictionary.ContainsKey(test.ItemId)) {
               
                item = itemDictionary[test.ItemId];

                BundleDownloadInfo s = new BundleDownloadInfo();
                s.AssetType = AssetType.item.ToString();
                s.UnlockLevel = 2000;
                s.FileName = item.AssetType;
                s.BundleId = item.ItemId;
                s.Create();
            } 
            else {
                Debug.LogWarning("ItemId not found in test asset, ItemId: " + test.ItemId);
            }
    	}
    }

    /// <summary>
    /// Adds two rows per deal, the deal image and its icon, both at the deal's MinBundleLevel.
    /// </summary>
    private void _setupSpecialDeals() {
    	var datas = connection.Table<SpecialDeal>().ToList();
    	foreach(var data in datas) {
    		BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.special_deal_image.ToString();
            s.UnlockLevel = data.MinBundleLevel;
            s.FileName = data.DealImage;
            s.Create();

            s = new BundleDownloadInfo();
            s.AssetType = AssetType.special_deal_icon.ToString();
            s.UnlockLevel = data.MinBundleLevel;
            s.FileName = data.Thumbnail;
            s.Create();
    	}
    }

    /// <summary>
    /// Adds one thumbnail row per feature tag at level 1.
    /// </summary>
    private void _setupFeatureTags() {
    	var datas = connection.Table<FeatureTag>().ToList();
    	foreach(var data in datas) {
    		BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.feature_tag_thumbnail.ToString();
            s.UnlockLevel = 1;
            s.FileName = data.Thumbnail;
            s.Create();
    	}
    }

    /// <summary>
    /// Adds one image row per VIP level config at level 1, regardless of the VIP level itself.
    /// </summary>
    private void _setupVipLevelConfig() {
    	var datas = connection.Table<VIPLevelConfig>().ToList();
    	foreach(var data in datas) {
    		BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.vip_level.ToString();
            s.UnlockLevel = 1;
            s.FileName = data.ImagePath;
            s.Create();
    	}
    }

    /// <summary>
    /// Adds the image and the icon of each mystery set, both at a level 15 below the set's unlock
    /// level.
    /// </summary>
    private void _setupMysterySetConfig(){
        var datas = connection.Table<MysterySet>().ToList();
        foreach(var data in datas)
        {
            // The lowered level is never below 1. For example, level 40 gives 25, and levels 15
            // and 12 both give 1, because 0 and -3 are not above 0.
            int level = data.UnlockLevel - 15 <= 0? 1 : data.UnlockLevel - 15;
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.mystery_set.ToString();
            s.UnlockLevel = level;
            s.FileName = data.ImagePath;
            s.Create();

            s = new BundleDownloadInfo();
            s.AssetType = AssetType.mystery_set.ToString();
            s.UnlockLevel = level;
            s.FileName = data.IconPath;
            s.Create();
        }
    }

    /// <summary>
    /// Uses the row's Level as it is; unlike characters and occasions, a level of 0 is not raised
    /// to 1.
    /// </summary>
    private void _setupSlideBGConfig(){
        var datas = connection.Table<SlideBG>().ToList();
        foreach(var data in datas)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.slide_bg.ToString();
            s.UnlockLevel = data.Level;
            s.FileName = data.ImagePathName;
            s.Create();
        }
    }

    /// <summary>
    /// Adds one image row per category at level 1.
    /// </summary>
    private void _setupCategoryConfig() {
        var datas = connection.Table<Category>().ToList();
        foreach(var data in datas)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.category.ToString();
            s.UnlockLevel = 1;
            s.FileName = data.ImagePath;
            s.Create();
        }
    }

    /// <summary>
    /// Adds one image row per meta category at level 1.
    /// </summary>
    private void _setupMetaCategoryConfig() {
        var datas = connection.Table<MetaCategory>().ToList();
        foreach(var data in datas)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.meta_category.ToString();
            s.UnlockLevel = 1;
            s.FileName = data.ImagePath;
            s.Create();
        }
    }

    /// <summary>
    /// Adds one image row per furniture type at level 1.
    /// </summary>
    private void _setupFurnitureTypeConfig(){
        var datas = connection.Table<FurnitureType>().ToList();
        foreach(var data in datas)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.furnitureType.ToString();
            s.UnlockLevel = 1;
            s.FileName = data.ImagePath;
            s.Create();
        }
    }

    /// <summary>
    /// Adds two rows per brand at level 1, one for the full image and one for the small image.
    /// </summary>
    private void _setupBrandConfig(){
        var datas = connection.Table<Brand>().ToList();
        foreach(var data in datas)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            s.AssetType = AssetType.brand.ToString();
            s.UnlockLevel = 1;
            s.FileName = data.ImagePath;
            s.Create();
            s = new BundleDownloadInfo();
            s.AssetType = AssetType.brand.ToString();
            s.UnlockLevel = 1;
            s.FileName = data.SmallImagePath;
            s.Create();
        }
    }

    /// <summary>
    /// Adds three rows per reward deal set at the set's unlock level: the image, the icon and the
    /// colorless icon.
    /// </summary>
    private void _setupRewardDealSetConfig(){
        var datas = connection.Table<RewardDealSet>().ToList();
        foreach(var data in datas)
        {
            BundleDownloadInfo s = new BundleDownloadInfo();
            
            s.AssetType = AssetType.reward_deal_set.ToString();
            s.UnlockLevel = data.UnlockLevel;
            s.FileName = data.ImagePath;
            s.Create();

            s = new BundleDownloadInfo();
            s.AssetType = AssetType.reward_deal_set.ToString();
            s.UnlockLevel = data.UnlockLevel;
            s.FileName = data.IconPath;
            s.Create();

            s = new BundleDownloadInfo();
            s.AssetType = AssetType.reward_deal_set.ToString();
            s.UnlockLevel = data.UnlockLevel;
            s.FileName = data.ColorlessIconPath;
            s.Create();
        }
    }
}
