using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvdaFen.Data;
using EvdaFen.IO;
using EvdaFen.Threading;
using SellaZo.CSVImporters;
using SellaZo.Models.DB;
using SQLite;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Builds the content database from the shipped balancing CSVs (src/Assets/Project/CSV), as
    /// the game does, and reads it back.
    /// </summary>
    public class CsvTests
    {
        static string Setup()
        {
            string data = Path.Combine(Path.GetTempPath(), "csv-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", AssetsDir());
            StoragePath.Instantiate();
            if (!UIThreadDispatcher.Instantiated)
                UIThreadDispatcher.Instantiate();
            return data;
        }

        static string AssetsDir()
        {
            string set = Environment.GetEnvironmentVariable("GAME_ASSETS_DIR");
            if (set != null && Directory.Exists(Path.Combine(set, "Project", "CSV")))
                return set;
            return TestAssets.Dir();
        }

        /// <summary>
        /// CreateAppDb writes the exporter's scripts into the working directory, so it runs in the
        /// test's data folder.
        /// </summary>
        static string BuildAppDb(string data)
        {
            string path = Path.Combine(data, "app.db");
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(data);
            try { new DatabaseManager().CreateAppDb(path); }
            finally { Directory.SetCurrentDirectory(cwd); }
            return path;
        }

        [Fact]
        public void CreateAppDbFillsTheContentTablesFromTheShippedCsvs()
        {
            string path = BuildAppDb(Setup());
            using (var c = new SQLiteConnection(path, false))
            {
                Assert.Equal(9, c.Table<Product>().Count());
                Assert.Equal(14, c.Table<Item>().Count());
                Assert.Equal(11, c.Table<Furniture>().Count());
                Assert.Equal(14, c.Table<FurnitureColor>().Count());
                Assert.Equal(16, c.Table<Quest>().Count());
                Assert.Equal(19, c.Table<Task>().Count());
                Assert.Equal(8, c.Table<Slide>().Count());
                Assert.Equal(4, c.Table<VIPLevelConfig>().Count());
                Assert.Equal(12, c.Table<LevelConfig>().Count());
                Assert.Equal(1, c.Table<Contest>().Count());
                Assert.Equal(9, c.Table<BoutiqueDefaultFurniture>().Count());

                // The denim skirt: product 7 of brand 1 in category 2 (meta 1), the first content
                // of mystery set 1, template 3002 whose layer 2 renders at 3002.
                Item skirt = c.Table<Item>().Where(x => x.ItemId == 109).First();
                Assert.Equal("Product,MysterySet,", skirt.ItemType);
                Assert.Equal(1, skirt.CollectionId);
                Assert.Equal(1, skirt.BrandId);
                Assert.Equal(1, skirt.MetaCategoryId);
                Assert.Equal(3002, skirt.RenderQueue);

                // The contest names its reward by asset library id 1006, the red dress.
                Assert.Equal(108, c.Table<Contest>().First().RewardGreatValue);
                Assert.True(c.Table<Item>().Where(x => x.ItemId == 108).First().IsAwardItem);

                // The welcome quest: dialogs by tag, owner by name, tasks by code, unlock by id.
                Quest quest = c.Table<Quest>().Where(x => x.QuestId == 4001).First();
                Assert.Equal("furniture", quest.UnlockType);
                Assert.Equal(5, quest.UnlockId);
                Assert.Equal(4, quest.QuestOwnerId);
                int talkDialog = c.Table<Slideshow>().Where(x => x.Code == "task_talk").First().SlideshowId;
                Task talk = c.Table<Task>().Where(x => x.Code == "T_TALK").First();
                Assert.Equal(4001, talk.QuestId);
                Assert.Equal(talkDialog, talk.VariableX);
                Assert.Equal(4001, c.Table<QuestPrerequisite>().Where(x => x.QuestId == 4002).First().PreValue);

                // Dress up lists the bag category's products as wearables: the bag has its item there.
                int bag = c.Table<Product>().Where(x => x.CategoryId == 6).First().ItemId;
                Assert.Equal(6, c.Table<Item>().Where(x => x.ItemId == bag).First().CategoryId);

                // The deal's product content is stored as its item.
                Assert.Equal(110, c.Table<SpecialDealContent>().Where(x => x.ContentDealId == 1 && x.UnlockType == "item").First().UnlockId);
            }
        }

        [Fact]
        public void BalancingExporterListsBundlesAndWritesTheUpdateScripts()
        {
            string data = Setup();
            string path = BuildAppDb(data);
            foreach (var script in new[] { "sql_update.sql", "sql_contest_update.sql" })
                File.Delete(Path.Combine(data, script));

            string cwd = Directory.GetCurrentDirectory();
            ISQLiteConnection backup = IDataAccessObjectExtensionMethods.Connection;
            using (var c = new SQLiteConnection(path, false))
            {
                IDataAccessObjectExtensionMethods.Connection = c;
                Directory.SetCurrentDirectory(data);
                try
                {
                    c.Execute("delete from bundle_download_info");
                    // Content with no slide backgrounds, and a feature tag's and the contest's names
                    // ending with a backslash.
                    c.Execute("delete from slide_bg");
                    c.Execute("update feature_tag set display_name = ? where feature_tag_id = 1", @"Casual\");
                    c.Execute("update contest set title = ? where contest_id = 30001", @"City Walk\");
                    var brands = new List<ContestBrand> { new ContestBrand(1, "Basic Line", "casual") };
                    new BalancingExporter().GenerateBundlingTable(c, brands);
                }
                finally
                {
                    Directory.SetCurrentDirectory(cwd);
                    IDataAccessObjectExtensionMethods.Connection = backup;
                }

                var rack = c.Table<BundleDownloadInfo>().Where(x => x.FileName == "furniture.Rack16").First();
                Assert.Equal("furniture_asset_bundle", rack.AssetType);
                Assert.Equal(1, rack.UnlockLevel);
            }

            string update = File.ReadAllText(Path.Combine(data, "sql_update.sql"));
            Assert.Contains("REPLACE INTO product", update);
            Assert.Contains("'Blue Shirt'", update);
            // An empty table writes no statement, and MySQL reads the backslash doubled as one.
            Assert.DoesNotContain("REPLACE INTO slide_bg", update);
            Assert.Contains(@"('1','Casual\\')", update);
            string contest = File.ReadAllText(Path.Combine(data, "sql_contest_update.sql"));
            Assert.Contains("INSERT INTO contest", contest);
            Assert.Contains("'30001'", contest);
            Assert.Contains(@"title = 'City Walk\\'", contest);
        }

        [Fact]
        public void ImportersApplyTheirRowRules()
        {
            string path = BuildAppDb(Setup());
            using (var c = new SQLiteConnection(path, false))
            {
                // Empty optional cells take defaults: no offset, no gem price, not hidden.
                Product sneakers = c.Table<Product>().Where(x => x.ProductId == 5).First();
                Assert.Equal(0f, sneakers.OffsetY);
                Assert.Equal(0, sneakers.GemOrderCost);
                Assert.False(c.Table<Wallpaper>().Where(x => x.WallpaperId == 2).First().IsHidden);

                // A product id that no product has is logged and its mystery set content left out.
                Assert.Equal(3, c.Table<MysterySetContent>().Count());
                // An unknown quest event name gives 0 and the tile is still imported.
                Assert.Equal(0, c.Table<FloorTile>().Where(x => x.FloorTileId == 3).First().QuestEventId);
            }
        }

        [Fact]
        public void DailyItemCountsOfProductsAndLooksAreSummedPerProductDate()
        {
            string data = Setup();
            ISQLiteConnection backup = IDataAccessObjectExtensionMethods.Connection;
            using (var c = new SQLiteConnection(Path.Combine(data, "daily.db"), false))
            {
                IDataAccessObjectExtensionMethods.Connection = c;
                try
                {
                    c.CreateTable<ColorTag>();
                    c.CreateTable<FeatureTag>();
                    c.CreateTable<Item>();
                    c.CreateTable<Props>();
                    c.CreateTable<Product>();
                    c.CreateTable<YouCustomization>();
                    new ColorTagImporter("OMG Balancing - Color.csv").Import();
                    new FeatureTagImporter("OMG Balancing - Feature.csv").Import();
                    var items = new ItemImporter("Item - OMG - Item.csv");
                    items.Import();
                    var questEvents = new Dictionary<string, int> { { "Spring Fair", 1 } };
                    var products = new AssetImporter("Product - OMG - Product.csv", new Dictionary<string, int>(), questEvents);
                    ImportWith(products, c);
                    var looks = new YouCustomizationImporter("OMG Balancing - Look.csv", questEvents, items.ImportedAssetId, items.ImportedJsonId);
                    ImportWith(looks, c);

                    // The sum CreateAppDb makes: products {Jan 5: 1, Jan 6: 1} and looks
                    // {Jan 5: 1, Jan 7: 1} give {Jan 5: 2, Jan 6: 1}.
                    var sum = products.DailyItemCount.ToDictionary(pair => pair.Key, pair => pair.Value + (looks.DailyItemCount.ContainsKey(pair.Key) ? looks.DailyItemCount[pair.Key] : 0));
                    Assert.Equal(2, sum.Count);
                    Assert.Equal(2, sum[new DateTime(2026, 1, 5)]);
                    Assert.Equal(1, sum[new DateTime(2026, 1, 6)]);
                }
                finally
                {
                    IDataAccessObjectExtensionMethods.Connection = backup;
                }
            }
        }

        // Contest reward item tags: a colour name that no colour tag has (a typo) is logged like an
        // unknown feature; its row keeps its other tags and the rows after it are still read.
        [Fact]
        public void RewardItemTagsSkipAnUnknownColourAndReadOn()
        {
            string data = Setup();
            string csv = Path.Combine(data, "Assets", "Project", "CSV");
            Directory.CreateDirectory(csv);
            File.WriteAllText(Path.Combine(csv, "OMG Challenges - AwardTags.csv"), "Import,ItemId,Feature1,Feature2,Feature3,Feature4,Feature5,Color1,Color2,Color3,AssetId,RewardItemName\n"
                + "Y,108,Formal,,,,,Rde,,,1006,Red Dress\nY,109,,,,,,Red,,,1007,Red Skirt\n");
            string assets = Environment.GetEnvironmentVariable("GAME_ASSETS_DIR");
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", Path.Combine(data, "Assets"));
            ISQLiteConnection backup = IDataAccessObjectExtensionMethods.Connection;
            using (var c = new SQLiteConnection(Path.Combine(data, "tags.db"), false))
            {
                IDataAccessObjectExtensionMethods.Connection = c;
                try
                {
                    c.CreateTable<ColorTag>();
                    c.CreateTable<FeatureTag>();
                    c.CreateTable<Item>();
                    c.Insert(new ColorTag { ColorTagId = 1, DisplayName = "Red" });
                    c.Insert(new FeatureTag { FeatureTagId = 4, DisplayName = "Formal" });
                    c.Insert(new Item { ItemId = 108, AppLibrary3DAssetId = 1006 });
                    c.Insert(new Item { ItemId = 109, AppLibrary3DAssetId = 1007 });
                    ImportWith(new ContestRewardItemTagImporter("OMG Challenges - AwardTags.csv"), c);
                    Item dress = c.Table<Item>().Where(x => x.ItemId == 108).First();
                    Assert.Equal((0, 4), (dress.ColorTagId1, dress.FeatureTagId1));
                    Assert.Equal(1, c.Table<Item>().Where(x => x.ItemId == 109).First().ColorTagId1);
                }
                finally
                {
                    IDataAccessObjectExtensionMethods.Connection = backup;
                    Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", assets);
                }
            }
        }

        /// <summary>
        /// These importers read only through their internal overload that takes the connection.
        /// </summary>
        static void ImportWith(CsvImporter importer, SQLiteConnection connection)
        {
            importer.GetType().GetMethod("Import", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(SQLiteConnection) }, null)
                .Invoke(importer, new object[] { connection });
        }
    }
}
