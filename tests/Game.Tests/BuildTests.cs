using System;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using EvdaFen.IO;
using EvdaFen.Simulation;
using EvdaFen.Threading;
using Rotorz.Tile;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BuildTests : IDisposable
    {
        public BuildTests() { EngineHost.Reset(); GridSystem.Instance = null; }

        /// <summary>The game controller left running would go on with its delayed work in later test classes.</summary>
        public void Dispose()
        {
            if (GameController.Instance != null)
                UnityEngine.Object.DestroyImmediate(GameController.Instance.gameObject);
        }

        const int WallLayer = 9;
        // The occupied marks of a furniture view: a piece being edited marks its squares free (1), a placed piece registered (2).
        const int Editing = 1, Placed = 2;

        /// <summary>
        /// The start as the game joins it for the boutique: app.db from the CSVs, a new user.db
        /// (or the one of an earlier start in the same data folder), the scene's boutique grid,
        /// walls, floor and overlay camera, the game controller's services on the user data, and
        /// the first boutique loaded.
        /// </summary>
        static UserDataService Start(string data = null)
        {
            bool restart = data != null;
            data = data ?? Path.Combine(Path.GetTempPath(), "build-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", TestAssets.Dir());
            StoragePath.Instantiate();
            StoragePath.Instance.SetupFolders();
            UIThreadDispatcher.Instantiate();
            if (!EvdaFen.ApplicationDetails.Has(ApplicationSkin.Evnenor))
                EvdaFen.ApplicationDetails.Add(ApplicationSkin.Evnenor, new EvdaFenApplicationDetails { ApplicationVersion = "4.34.0" });
            EvdaFen.ApplicationDetails.CurrentSkin = ApplicationSkin.Evnenor;
            Preferences.Instantiate(StoragePath.Instance, EvdaFen.ApplicationDetails.CurrentDetails);
            string logs = StoragePath.Instance.GetSecureDocumentPath() + "/";
            AppDelegate.CoinLog = new AppDelegate.TransactionLog("CoinTransactionLog", logs + "CoinTransactionLog.dk");
            AppDelegate.GemLog = new AppDelegate.TransactionLog("GemTransactionLog", logs + "GemTransactionLog.dk");
            AppDelegate.TimeLog = new AppDelegate.TransactionLog("TimeLog", logs + "TimeLog.dk");
            if (!restart)
            {
                string cwd = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(data);
                try { new DatabaseManager().CreateAppDb(StoragePath.Instance.GetStreamingAssetsPath("app.db")); }
                finally { Directory.SetCurrentDirectory(cwd); }
                new DatabaseManager().CreateUserDb(StoragePath.Instance.GetSecureDocumentPath("user.db"));
            }

            Mvx.RegisterSingleton(new StatisticsService(new EvdaFen.Diagnostics.IStatisticsCollectable[0], new EvdaFen.Diagnostics.IEventLoggable[0]));
            Mvx.RegisterSingleton(new StateService());
            Mvx.RegisterSingleton<Cirrious.MvvmCross.Plugins.UserInteraction.IMvxUserInteraction>(new EvdaFen.MvvmCross.Unity.Platform.MvxUnityUserInteraction());
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            var user = new UserDataService { UserStatLogger = new UserStatLogger() };
            Mvx.RegisterSingleton(user);
            var db = new DatabaseManager { Name = "user.db", AttachmentNames = new[] { "app.db" } };
            db.Connected += c => { EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = c; user.Connection = c; };
            db.Connect();
            db.Upgrade(new int[0]);
            user.Init();

            // The scene: the boutique's grid of 10 x 10 squares, a tile system a layer; its four
            // walls (a tappable collider each); the floor the tiles are painted on; the cameras.
            var grid = new GameObject("GridSystem");
            var boutiqueGrid = grid.AddComponent<BaseGridSystem>();
            boutiqueGrid.Grid = grid.AddComponent<GFRectGrid>();
            foreach (string layer in new[] { "OccupiedMatrix", "RugMatrix", "DecorationMatrix", "ContainerMatrix", "WallDecorationMatrix", "PersonMatrix" })
            {
                var tiles = new GameObject(layer).AddComponent<TileSystem>();
                tiles.CreateSystem(10, 10);
                typeof(BaseGridSystem).GetField(layer).SetValue(boutiqueGrid, tiles);
            }
            var boutique = new GameObject("Boutique").AddComponent<BoutiqueIndexer>();
            boutique.Walls = Enumerable.Range(0, 4).Select(i =>
            {
                var wall = new GameObject("Wall" + i).AddComponent<Wall>();
                wall.WallIndex = i;
                wall.transform.parent = boutique.transform;
                var face = new GameObject("Face");
                face.layer = WallLayer;
                face.AddComponent<BoxCollider>();
                face.transform.parent = wall.transform;
                return wall;
            }).ToArray();
            var wallpapers = new GameObject("WallpaperController");
            wallpapers.AddComponent<WallpaperMaterialChanger>();
            var wallpaperController = wallpapers.AddComponent<WallpaperController>();
            wallpaperController.BoutiqueIndexer = boutique;
            wallpaperController.CullingMask = 1 << WallLayer;
            var overlay = new GameObject("WorldOverlayCamera") { tag = "WorldOverlayCamera" };
            overlay.AddComponent<Camera>();
            if (UnityEngine.Object.FindObjectOfType<CloseUpCameraController>() == null)
            {
                var closeUp = new GameObject("CloseUpCameraController").AddComponent<CloseUpCameraController>();
                closeUp.Camera = new GameObject("Camera").AddComponent<Camera>();
            }
            if (OmgGoogleAnalyticsService.Instance == null)
                new GameObject("GAv4").AddComponent<OmgGoogleAnalyticsService>();
            var controller = new GameObject("GameController").AddComponent<GameController>();
            controller.TileController = new GameObject("TileController").AddComponent<TileController>();
            controller.TileController.Floor = new GameObject("Floor").AddComponent<TileSystem>();
            controller.TileController.Floor.CreateSystem(10, 10);
            controller.OmgBundleUpdateService = new OmgBundleUpdateService();
            controller.Init(user);
            controller.SetCurrentBoutiqueId(1);
            // The shop's load (LoadWholeShop) less its staff: walls, floor and furniture.
            controller.WallpaperService.Init(1);
            controller.FloorTileService.Init(1);
            controller.FloorTileService.PreloadTiles(loaded => { });
            controller.FurnitureService.AddFurnituresByBoutiqueId(1);
            RunQueued();
            return user;
        }

        static void RunQueued()
        {
            UIThreadDispatcher.Instance.UseDispatchThreshold = false;
            for (int i = 0; i < 10; i++) { UIThreadDispatcher.Instance.Run(); EngineHost.RunFrames(1, 0.1f); }
        }

        static int Scalar(UserDataService user, string sql, params object[] args)
        {
            return user.Connection.ExecuteScalar<int>(sql, args);
        }

        /// <summary>
        /// What a tap on a furniture row of the build list does: a placeholder on free squares
        /// near the camera's target, turned when only the turned footprint fits, and build mode
        /// with it selected.
        /// </summary>
        static FurnitureViewModel Choose(FurnitureListViewModel list, int furnitureId, Vector3 near)
        {
            FurnitureService shop = GameController.Instance.FurnitureService;
            Furniture info = GameController.Instance.UserDataService.GetFurniture(furnitureId);
            Vector3 free;
            bool rotate;
            Assert.True(shop.SearchForEmptyLocations(near, info, out free, out rotate));
            OmgFurniture f = shop.AddPlaceHolderFurniture(furnitureId, free.x, free.z, rotate ? 90 : 0);
            Mvx.Resolve<IMvxMessenger>().Publish(FurnitureCollectionViewChangeModeMessage.ChangeToBuildMode(list, f));
            Assert.Equal(FurnitureCollectionViewMode.Build, list.Mode);
            Assert.Same(f, list.SelectedItem.FurnitureNew);
            return list.SelectedItem;
        }

        /// <summary>What the furniture view does once a piece stands on the grid: its footprint's squares count as occupied.</summary>
        static void Occupy(FurnitureViewModel f)
        {
            Furniture info = f.FurnitureNew.FurnitureInfo;
            Vector3 scale = f.FurnitureNew.UserFurniture.RotationY % 180 == 0 ? new Vector3(info.SizeX, 0, info.SizeZ) : new Vector3(info.SizeZ, 0, info.SizeX);
            BaseGridSystem.Instance.AddOccupied(new Vector3(f.FurnitureNew.UserFurniture.PositionX, 0, f.FurnitureNew.UserFurniture.PositionZ), scale, info.OccupiedLayer, Placed);
        }

        [Fact]
        public void BuildModeBuysTwoPiecesOnFreeSquaresThenMovesTurnsStoresAndPlacesOneFromStock()
        {
            UserDataService user = Start();
            var list = new FurnitureListViewModel(user);
            list.Init();
            int startPieces = Scalar(user, "select count(*) from user_furniture");

            // With coins: an Oak Rack (a second one: 500 x 1.5^2) and a Potted Fern (a third: 100 x 1.5^3, cut to 337).
            user.UserData.UserCoin = 0;   // (past the opening balance)
            user.EarnCoin(3000);
            FurnitureViewModel rack = Choose(list, 1, new Vector3(5, 0, 5));
            rack.BuyFurnitureCommand.Execute(null);
            Assert.True(rack.FurnitureNew.IsOwnedFurniture);
            Assert.Equal(FurnitureCollectionViewMode.Normal, list.Mode);
            Assert.Equal(3000 - 1125, Scalar(user, "select user_coin from user_data"));
            Occupy(rack);
            FurnitureViewModel fern = Choose(list, 3, new Vector3(rack.FurnitureNew.UserFurniture.PositionX, 0, rack.FurnitureNew.UserFurniture.PositionZ));
            Assert.False(BaseGridSystem.Instance.IsOccupied(new Vector3(fern.FurnitureNew.UserFurniture.PositionX, 0, fern.FurnitureNew.UserFurniture.PositionZ), new Vector3(1, 0, 1), 1));
            fern.BuyFurnitureCommand.Execute(null);
            Assert.Equal(3000 - 1125 - 337, user.UserData.UserCoin);
            Assert.Equal(startPieces + 2, Scalar(user, "select count(*) from user_furniture"));
            Assert.Equal(2, Scalar(user, "select quantity from user_furniture_inventory where furniture_id = 1"));

            // Moved and turned: the row keeps the new place and the turn snapped to a quarter.
            int id = rack.FurnitureNew.UserFurniture.UserFurnitureId;
            rack = list.List.First(x => x.FurnitureNew.UserFurniture.UserFurnitureId == id);
            rack.Position = new Vector3(7.5f, 0, 6f);
            rack.Rotation = new Vector3(0, 100, 0);
            rack.SaveFurnitureLocationCommand.Execute(null);
            Assert.Equal(7.5f, user.Connection.ExecuteScalar<float>("select position_x from user_furniture where user_furniture_id = ?", id));
            Assert.Equal(90, Scalar(user, "select rotation_y from user_furniture where user_furniture_id = ?", id));

            // Stored: the piece leaves the boutique, the inventory keeps it, and placing it again costs nothing.
            rack.RemoveFurniture();
            Assert.Equal(0, Scalar(user, "select count(*) from user_furniture where user_furniture_id = ?", id));
            Assert.Equal(2, Scalar(user, "select quantity from user_furniture_inventory where furniture_id = 1"));
            int coins = user.UserData.UserCoin;
            FurnitureViewModel again = Choose(list, 1, new Vector3(2, 0, 7));
            Assert.True(again.FurnitureNew.CanTakeFromStock);
            again.PlaceFurnitureCommand.Execute(null);
            Assert.True(again.FurnitureNew.IsOwnedFurniture);
            Assert.Equal(coins, user.UserData.UserCoin);
            Assert.Equal(startPieces + 2, Scalar(user, "select count(*) from user_furniture"));
        }

        // A boutique grid of rows x columns squares of one unit, its origin at the object's position.
        static BasicGridSystem MakeGrid(int rows, int columns, Vector3 origin)
        {
            var go = new GameObject("Grid");
            go.transform.position = origin;
            var rectGrid = go.AddComponent<GFRectGrid>();
            var tiles = new GameObject("OccupiedMatrix").AddComponent<TileSystem>();
            tiles.CreateSystem(rows, columns);
            var grid = go.AddComponent<BasicGridSystem>();
            grid.Grid = rectGrid;
            grid.OccupiedMatrix = tiles;
            return grid;
        }

        // The boutique's grid: its furniture layer of rows x columns squares at the origin.
        static BaseGridSystem MakeBoutiqueGrid(int rows, int columns)
        {
            var go = new GameObject("BoutiqueGrid");
            var grid = go.AddComponent<BaseGridSystem>();
            grid.Grid = go.AddComponent<GFRectGrid>();
            grid.OccupiedMatrix = new GameObject("OccupiedMatrix").AddComponent<TileSystem>();
            grid.OccupiedMatrix.CreateSystem(rows, columns);
            return grid;
        }

        static string Squares(GridSystem grid, Vector3 position, Vector3 scale)
        {
            return string.Join(" ", grid.BreakUpObstacle(position, scale).Select(s => s[0] + "," + s[1]));
        }

        /// <summary>The decorate catalogue's row of the element with that id, bought (unlocked) from the row as the player does.</summary>
        static DecorateElementViewModel Buy(DecorateViewModel decorate, int id)
        {
            DecorateElementViewModel row = decorate.BuildViewModel.Elements.First(e => e.displayObject.Id == id);
            Assert.Equal(DecorateElementState.NotDesigned, row.State);
            row.OnSelectedCommand.Execute(null);
            Assert.True(row.ShowUnlockButton);
            row.UnlockCommand.Execute(null);
            // The unlock popup's close updates the row.
            row.UpdateElement();
            Assert.Equal(DecorateElementState.Designed, row.State);
            return row;
        }

        static TileApplierViewModel Popover()
        {
            return (TileApplierViewModel)UnityEngine.Object.FindObjectsOfType<TileApplierPopover>().Single().DataContext;
        }

        [Fact]
        public void AFloorTileAndAWallpaperBoughtFromTheDecorateCatalogueAreAppliedAndStayAfterARestart()
        {
            UserDataService user = Start();
            // The main menu's popups are recorded; the menu itself stays unbuilt (its constructor loads the staff's AI).
            var screens = new QuestTests.Screens();
            Mvx.RegisterSingleton<Cirrious.MvvmCross.Views.IMvxViewDispatcher>(screens);
            GameController.Instance.MainMenuViewModel = (MainMenuViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(MainMenuViewModel));
            string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
            Assert.NotEqual("", user.Connection.ExecuteScalar<string>("select floor_tile_id_grid from user_boutique where boutique_id = 1") ?? "");
            user.UserData.UserLevel = 2;
            user.UserData.UserCoin = 0;   // (past the opening balance)
            user.EarnCoin(500);
            var decorate = new DecorateViewModel(user);
            decorate.Init();

            // The wallpaper catalogue: the Blue Stripes Wall (60 coins) bought, then put on two of the four walls.
            decorate.OnFurnitureTypeSelected(10);
            DecorateElementViewModel stripes = Buy(decorate, 2);
            Assert.Equal(440, user.UserData.UserCoin);
            Assert.Equal(typeof(UnlockPopupViewModel), screens.Shown.Last().ViewModelType);
            stripes.OnSelectedCommand.Execute(null);
            Wall[] walls = UnityEngine.Object.FindObjectOfType<BoutiqueIndexer>().Walls;
            FingerGestures.Tap(walls[0].transform.GetChild(0).gameObject, Vector2.zero);
            FingerGestures.Tap(walls[1].transform.GetChild(0).gameObject, Vector2.zero);
            Assert.Equal(2, GameController.Instance.WallpaperService.GetWallPaperCount(2));
            Popover().ApplyCommand.Execute(null);
            Assert.Equal("[2,2,1,1]", user.Connection.ExecuteScalar<string>("select wallpaper_id_grid from user_boutique where boutique_id = 1"));
            EngineHost.RunFrames(1, 0.1f);

            // The floor tile catalogue: the Marble Floor (50 coins) bought, then painted on two squares.
            decorate.OnFurnitureTypeSelected(9);
            DecorateElementViewModel marble = Buy(decorate, 2);
            Assert.Equal(390, user.UserData.UserCoin);
            marble.OnSelectedCommand.Execute(null);
            GameController.Instance.FloorTileService.OnTileSelected(3, 4, new Vector3(3.5f, 0, 4.5f));
            GameController.Instance.FloorTileService.OnTileSelected(4, 4, new Vector3(4.5f, 0, 4.5f));
            Popover().ApplyCommand.Execute(null);
            Assert.Equal(1, GameController.Instance.TileController.Floor.GetTile(3, 4).tilesetIndex);
            Assert.Equal(390, user.UserData.UserCoin);

            // The next start loads both from the user's boutique.
            Dispose();
            EngineHost.Reset();
            GridSystem.Instance = null;
            user = Start(data);
            Assert.True(user.HasUserUnlockItem(GameController.Instance.WallpaperService.GetOmgWallpaper(2)));
            walls = UnityEngine.Object.FindObjectOfType<BoutiqueIndexer>().Walls;
            Assert.Equal(new[] { 2, 2, 1, 1 }, walls.Select(w => w.OmgWallpaper.Wallpaper.WallpaperId));
            TileSystem floor = GameController.Instance.TileController.Floor;
            Assert.Equal(1, floor.GetTile(3, 4).tilesetIndex);
            Assert.Equal(1, floor.GetTile(4, 4).tilesetIndex);
            Assert.Equal(0, floor.GetTile(5, 4).tilesetIndex);
        }

        // Rules: placement validity.

        [Fact]
        public void APieceBeingEditedMeetsOnlyOtherPiecesAndTheSearchFindsTheNearestFreeOrTurnedPlace()
        {
            var grid = MakeBoutiqueGrid(6, 6);
            var square = new Vector3(1, 0, 1);
            // A placed piece (2) blocks; the edited piece's own free mark (1) does not, until it overlaps a placed one.
            grid.AddOccupied(new Vector3(2.5f, 0, 2.5f), square, 0, Placed);
            grid.AddOccupied(new Vector3(3.5f, 0, 2.5f), square, 0, Editing);
            Assert.True(grid.IsOccupied(new Vector3(2.5f, 0, 2.5f), square, 0));
            Assert.False(grid.IsOccupied(new Vector3(3.5f, 0, 2.5f), square, 0));
            grid.AddOccupied(new Vector3(2.5f, 0, 2.5f), square, 0, Editing);
            Assert.Equal(3, grid.OccupiedMatrix.GetTile(2, 2).tilesetIndex);
            // Its removal frees the square again (the count back to 0).
            grid.SubtractOccupied(new Vector3(2.5f, 0, 2.5f), square, 0, Placed + Editing);
            Assert.False(grid.IsOccupied(new Vector3(2.5f, 0, 2.5f), square, 0));

            // The build list's search: the nearest free place in the 5 x 5 around the camera's target.
            var shop = new FurnitureService(null);
            var fern = new Furniture { SizeX = 1, SizeZ = 1, OccupiedLayer = 0 };
            grid.AddOccupied(new Vector3(3.5f, 0, 3.5f), square, 0, Placed);
            Vector3 place;
            bool turned;
            Assert.True(shop.SearchForEmptyLocations(new Vector3(3.5f, 0, 3.5f), fern, out place, out turned));
            Assert.False(turned);
            Assert.False(grid.IsOccupied(place, square, 0));
            Assert.True(Mathf.Abs(place.x - 3.5f) <= 1 && Mathf.Abs(place.z - 3.5f) <= 1);

            // A 3 x 1 piece on a 6 x 1 strip fits only turned along it.
            EngineHost.Reset(); GridSystem.Instance = null;
            var strip = MakeBoutiqueGrid(1, 6);
            var bench = new Furniture { SizeX = 3, SizeZ = 1, OccupiedLayer = 0 };
            Assert.True(shop.SearchForEmptyLocations(new Vector3(0.5f, 0, 3f), bench, out place, out turned));
            Assert.True(turned);
            Assert.Equal("0,2 0,3 0,4", Squares(strip, place, new Vector3(1, 0, 3)));
            // With every square taken nothing is found.
            strip.AddOccupied(new Vector3(0.5f, 0, 3f), new Vector3(1, 0, 6), 0, Placed);
            Assert.False(shop.SearchForEmptyLocations(new Vector3(0.5f, 0, 3f), bench, out place, out turned));
        }

        // Rules: the buy price (the code sells no furniture back: a stored piece stays in the
        // inventory, and places again for nothing).

        [Fact]
        public void EachPieceOwnedRaisesTheNextPriceAndFromTheCapTheNextCostsGems()
        {
            UserDataService user = Start();
            bool gems;
            // Oak Rack: 500 coins, factor 1.5, cap 10, 5 gems past the cap; the new boutique holds one.
            Assert.Equal(1125, user.GetFurniturePrice(1, out gems));
            Assert.False(gems);
            user.IncrementUserFurnitureInventory(1);
            Assert.Equal(1687, user.GetFurniturePrice(1, out gems));
            while (user.GetUserFurnitureInventory(1).Quantity < 10)
                user.IncrementUserFurnitureInventory(1);
            Assert.Equal(5, user.GetFurniturePrice(1, out gems));
            Assert.True(gems);
        }

        // The dress-up's mannequin save: an item of the outfit that no piece stocks is left out, and the
        // stocked items after it are still saved.
        [Fact]
        public void AMannequinsOutfitSavesTheStockedItemsAfterOneThatIsNotStocked()
        {
            UserDataService user = Start();
            FurnitureService shop = GameController.Instance.FurnitureService;
            shop.AddProduct(shop.GetEmptyFurnituresByType(1).First(), user.GetProduct(1));
            var mannequin = new UserFurniture { FurnitureId = 7 };
            user.AddFurniture(mannequin);
            user.SaveUserMannequinWornItems(mannequin, new[] { user.GetItem(102), user.GetItem(101) });
            Assert.Equal(new[] { 101 }, user.GetUserMannequinWornItemList(mannequin.UserFurnitureId).Select(w => w.ItemId));
        }

        // Rules: floor tile and wallpaper counts.

        [Fact]
        public void PaintingCountsOnlyChangedSquaresAndASecondTapOnAWallOrSquareUndoesIt()
        {
            UserDataService user = Start();
            FloorTileService floor = GameController.Instance.FloorTileService;
            WallpaperService walls = GameController.Instance.WallpaperService;
            // The Marble Floor (50 a piece): two squares painted, one tapped again (undone), one already oak left alone.
            floor.SelectBrush(floor.GetOmgFloorTile(2), null);
            floor.OnTileSelected(1, 1, Vector3.zero);
            floor.OnTileSelected(2, 1, Vector3.zero);
            floor.OnTileSelected(2, 1, Vector3.zero);
            FloorTileDecorateCost cost = floor.CalculateCost();
            Assert.Equal(50, cost.TotalCoinCost);
            Assert.Equal(1, GameController.Instance.TileController.Floor.GetTile(1, 1).tilesetIndex);
            Assert.Equal(0, GameController.Instance.TileController.Floor.GetTile(2, 1).tilesetIndex);
            // Painting oak on oak costs nothing and changes nothing.
            floor.CancelBrush();
            floor.SelectBrush(floor.GetOmgFloorTile(1), null);
            floor.OnTileSelected(3, 3, Vector3.zero);
            Assert.Equal(0, floor.CalculateCost().TotalCoinCost);
            floor.CancelBrush();
            Assert.Equal(0, GameController.Instance.TileController.Floor.GetTile(1, 1).tilesetIndex);

            // Wallpaper: a wall tapped twice goes back to the default; only changed walls count.
            walls.StartChangeWallpaper(2, ok => { }, () => { });
            Wall[] faces = UnityEngine.Object.FindObjectOfType<BoutiqueIndexer>().Walls;
            FingerGestures.Tap(faces[2].transform.GetChild(0).gameObject, Vector2.zero);
            FingerGestures.Tap(faces[3].transform.GetChild(0).gameObject, Vector2.zero);
            FingerGestures.Tap(faces[3].transform.GetChild(0).gameObject, Vector2.zero);
            Assert.Equal(1, walls.GetWallPaperCount(2));
            Assert.Equal(1, faces[3].OmgWallpaper.Wallpaper.WallpaperId);
            walls.Cancel();
            Assert.Equal(0, walls.GetWallPaperCount(2));
            Assert.Equal(0, walls.GetWallPaperCount(1, 0));
        }

        [Fact]
        public void WorldPositionsAlignToWholeSquaresAndBreakUpIntoGridSquares()
        {
            var grid = MakeGrid(10, 10, Vector3.zero);
            // Even sizes snap to a grid line, odd sizes to a square centre; the height is kept.
            Assert.Equal(new Vector3(2f, 0.7f, 1.5f), grid.Align(new Vector3(2.2f, 0.7f, 1.3f), new Vector3(2, 0, 3)));
            Assert.Equal("1,0 1,1 1,2 2,0 2,1 2,2", Squares(grid, new Vector3(2f, 0, 1.5f), new Vector3(2, 0, 3)));

            // The same footprint on a grid moved by (10, 0, 4) lands on the same squares.
            EngineHost.Reset(); GridSystem.Instance = null;
            var moved = MakeGrid(10, 10, new Vector3(10, 0, 4));
            Assert.Equal("1,0 1,1 1,2 2,0 2,1 2,2", Squares(moved, new Vector3(12f, 0, 5.5f), new Vector3(2, 0, 3)));
        }

        [Fact]
        public void ARotatedFootprintOccupiesTheSwappedSquaresAndRefusesOverlaps()
        {
            var grid = MakeGrid(6, 6, Vector3.zero);
            var position = new Vector3(2.5f, 0, 2.5f);
            // A 1 x 3 piece turned a quarter covers 3 x 1 (what FurnitureService does for a rotated piece).
            var rotated = new Vector3(3, 0, 1);
            Assert.False(grid.IsOccupied(position, rotated));
            grid.SetOccupied(position, rotated, true, Placed);

            Assert.True(grid.IsOccupied(1, 2) && grid.IsOccupied(2, 2) && grid.IsOccupied(3, 2));
            Assert.False(grid.IsOccupied(2, 1));
            Assert.False(grid.IsOccupied(2, 3));
            // A second piece overlapping one square is refused; one beside it is not.
            Assert.True(grid.IsOccupied(new Vector3(3.5f, 0, 3.5f), new Vector3(1, 0, 3)));
            Assert.False(grid.IsOccupied(new Vector3(4.5f, 0, 3.5f), new Vector3(1, 0, 3)));
            // Squares off the grid count as occupied.
            Assert.True(grid.IsOccupied(new Vector3(5.5f, 0, 0.5f), new Vector3(2, 0, 1)));
        }

        [Fact]
        public void AMoveFreesTheOldSquaresThatTheNewPlaceDoesNotCover()
        {
            var grid = MakeGrid(6, 6, Vector3.zero);
            var scale = new Vector3(2, 0, 2);
            var from = new Vector3(2, 0, 2);
            var to = new Vector3(3, 0, 2);
            grid.SetOccupied(from, scale, true, Placed);

            grid.SetOccupied(from, scale, false);
            grid.SetOccupied(to, scale, true, Placed);

            Assert.False(grid.IsOccupied(1, 1));
            Assert.False(grid.IsOccupied(1, 2));
            Assert.True(grid.IsOccupied(2, 1) && grid.IsOccupied(2, 2) && grid.IsOccupied(3, 1) && grid.IsOccupied(3, 2));
            Assert.True(grid.OccupiedMatrix.GetTile(2, 1).solidFlag);
        }

        [Fact]
        public void BoutiqueLayersKeepTheirOwnSquaresAndAddedOccupancyCounts()
        {
            var go = new GameObject("BoutiqueGrid");
            var rectGrid = go.AddComponent<GFRectGrid>();
            var grid = go.AddComponent<BaseGridSystem>();
            grid.Grid = rectGrid;
            grid.OccupiedMatrix = new GameObject("Furniture").AddComponent<TileSystem>();
            grid.RugMatrix = new GameObject("Rugs").AddComponent<TileSystem>();
            grid.OccupiedMatrix.CreateSystem(4, 4);
            grid.RugMatrix.CreateSystem(4, 4);
            var position = new Vector3(1, 0, 1);
            var scale = new Vector3(2, 0, 2);

            grid.AddOccupied(position, scale, BaseGridSystem.RugLayer, Placed);
            Assert.True(grid.IsOccupied(position, scale, BaseGridSystem.GridLayerForRug));
            // A rug leaves the furniture layer free; a layer without tiles counts as occupied.
            Assert.False(grid.IsOccupied(position, scale, BaseGridSystem.OccupiedLayer));
            Assert.True(grid.IsOccupied(0, 0, BaseGridSystem.ContainerLayer));

            grid.AddOccupied(position, scale, BaseGridSystem.RugLayer, Placed);
            Assert.Equal(4, grid.RugMatrix.GetTile(0, 1).tilesetIndex);
            grid.SubtractOccupied(position, scale, BaseGridSystem.RugLayer, Placed);
            Assert.Equal(2, grid.RugMatrix.GetTile(1, 1).tilesetIndex);
        }
    }
}
