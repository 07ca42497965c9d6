// The start: does the engine player's part and no more. It builds the boot scene (the objects and
// components that the game's first scene holds, AppDelegate first), runs the frame loop, prints the
// log, and reads typed lines that stand in for the screen and the touches:
//   tree | click PATH | tap PATH | tapat X Y | hold PATH | drag PATH X1 Y1 X2 Y2 | type PATH TEXT | add PATH COMPONENT | menu PATH ITEM | set PATH COMPONENT FIELD VALUE
//   | inspect PATH | gui [TEXT | LABEL = TEXT] | frames N | quit
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        const float FrameTime = 1f / 30f;

        public static int Main(string[] args)
        {
            Configure();
            BuildBootScene();
            BuildAppDb();
            RunFrames(5);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (parts[0])
                    {
                        case "quit": return 0;
                        case "tree": PrintTree(); break;
                        case "frames": RunFrames(parts.Length > 1 ? int.Parse(parts[1]) : 1); break;
                        case "tap": Report(FingerGestures.Tap(Find(line.Substring(4).Trim()), Vector2.zero), line); RunFrames(2); break;
                        case "tapat": { string[] xy = line.Substring(6).Trim().Split(' '); Report(FingerGestures.Tap(null, new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture))), line); RunFrames(2); break; }
                        case "drag": { string[] a = line.Substring(5).Trim().Split(' '); float[] n = a.Skip(a.Length - 4).Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray(); Report(FingerGestures.Drag(Find(string.Join(" ", a.Take(a.Length - 4))), new Vector2(n[0], n[1]), new Vector2(n[2], n[3])), line); RunFrames(2); break; }
                        case "hold": { GameObject held = Find(line.Substring(5).Trim()); Report(FingerGestures.LongPress(held, Vector2.zero) & FingerGestures.HoldPress(held, Vector2.zero, 3f), line); RunFrames(2); break; }
                        case "click": Report(NGUIHost.Click(Find(line.Substring(6).Trim())), line); RunFrames(2); break;
                        case "type": Report(NGUIHost.Type(Find(parts[1]), parts.Length > 2 ? parts[2] : ""), line); RunFrames(2); break;
                        case "add": Add(parts[1], parts[2]); RunFrames(2); break;
                        case "menu": Menu(Find(parts[1]), parts[2]); RunFrames(2); break;
                        case "set": SetField(Find(parts[1]), parts[2]); RunFrames(2); break;
                        case "inspect": Inspect(Find(line.Substring(8).Trim())); break;
                        case "gui": Gui(line.Substring(3).Trim(), line); RunFrames(2); break;
                        default: Console.WriteLine("commands: tree | click PATH | tap PATH | tapat X Y | hold PATH | drag PATH X1 Y1 X2 Y2 | type PATH TEXT | add PATH COMPONENT | menu PATH ITEM | set PATH COMPONENT FIELD VALUE | inspect PATH | gui [TEXT | LABEL = TEXT] | frames N | quit"); break;
                    }
                }
                catch (Exception e) { Console.WriteLine("player: " + e.Message); }
                if (EngineHost.QuitRequested) { Console.WriteLine("player: the game quit"); return 0; }
            }
            return 0;
        }

        /// <summary>
        /// Frames at the engine player's pace, one each FrameTime of real time, so that the work
        /// the game hands to its own threads (downloads, databases) goes on between them.
        /// </summary>
        static void RunFrames(int n)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < n; i++)
            {
                EngineHost.RunFrames(1, FrameTime);
                int wait = (int)((i + 1) * FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0) System.Threading.Thread.Sleep(wait);
            }
        }

        /// <summary>
        /// The settings the engine's player takes from its surroundings: the assets folder (the
        /// repository's src/Assets unless GAME_ASSETS_DIR is set) and the game servers' address
        /// (GAME_SERVER_URL, this machine by default, where the game-server stand-in is started
        /// when nothing listens there yet).
        /// </summary>
        internal static void Configure()
        {
            if (Environment.GetEnvironmentVariable("GAME_ASSETS_DIR") == null)
            {
                for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "player", "Player.csproj")) && Directory.Exists(Path.Combine(dir.FullName, "src", "Assets")))
                    {
                        Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", Path.Combine(dir.FullName, "src", "Assets"));
                        break;
                    }
            }
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_URL")))
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameServerStandIn.GameServer.DefaultUrl);
            Console.WriteLine("player: assets " + Environment.GetEnvironmentVariable("GAME_ASSETS_DIR") + ", servers " + Environment.GetEnvironmentVariable("GAME_SERVER_URL"));
            if (GameServerStandIn.GameServer.StartFromSetting() != null)
                Console.WriteLine("player: game-server stand-in started at " + Environment.GetEnvironmentVariable("GAME_SERVER_URL"));
        }

        /// <summary>
        /// The content database ships in the streaming assets; as the editor did, it is built from
        /// the balancing CSV files when it is not there.
        /// </summary>
        internal static void BuildAppDb()
        {
            string appDb = Path.Combine(Application.streamingAssetsPath, "app.db");
            if (File.Exists(appDb)) return;
            Type manager = Type.GetType("DatabaseManager, Game");
            if (manager == null) { Console.WriteLine("player: DatabaseManager is not in the build yet, app.db not built"); return; }
            Directory.CreateDirectory(Application.streamingAssetsPath);
            Console.WriteLine("player: building " + appDb);
            // As in the editor: the importers find the CSV files through the storage paths, and the
            // exporter writes its scripts into the working folder (here the data folder).
            EvdaFen.IO.StoragePath.Instantiate();
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Application.persistentDataPath);
            try { manager.GetMethod("CreateAppDb").Invoke(Activator.CreateInstance(manager), new object[] { appDb }); }
            finally { Directory.SetCurrentDirectory(cwd); }
        }

        /// <summary>
        /// The boot scene as the game's first scene holds it: AppDelegate first, with its settings,
        /// then the objects the code finds by name, tag or type.
        /// </summary>
        internal static void BuildBootScene()
        {
            GameObject app = NewObject("AppDelegate", "AppDelegate", "Untagged", go =>
            {
                Component appDelegate = go.GetComponent("AppDelegate");
                Set(appDelegate, "ApplicationSkin", "EvdaFen");
                Set(appDelegate, "LoadLocation", "EvdaFen");
                FieldInfo settings = appDelegate.GetType().GetField("ApplicationDetailsSettings");
                Type details = settings.FieldType.GetElementType();
                Array perSkin = Array.CreateInstance(details, Enum.GetValues(typeof(ApplicationSkin)).Length);
                foreach (ApplicationSkin skin in Enum.GetValues(typeof(ApplicationSkin)))
                {
                    var d = (EvdaFen.ApplicationDetails)Serialized(details);
                    d.AppCode = skin.ToString();
                    d.ApplicationVersion = Application.version;
                    d.AndroidInfo.DisplayName = "Boutique";
                    d.AndroidInfo.ApplicationName = d.AndroidInfo.AppId = "org.example.boutique";
                    d.AndroidInfo.FolderName = "Boutique";
                    PluginInfo plugins = ((EvdaFenApplicationDetails)d).AndroidPluginInfo;
                    plugins.PolljoyInfo.AppId = plugins.ChartboostInfo.AppId = "boutique";
                    plugins.ChartboostInfo.AppSignature = "boutique";
                    perSkin.SetValue(d, (int)skin);
                }
                settings.SetValue(appDelegate, perSkin);
            });
            if (app == null) Console.WriteLine("player: see README for what keeps AppDelegate out of the build");
            NewObject("CrashReporter", "EvdaFen.Diagnostics.EvdaFenCrashReporter, Game", "Untagged");
            NewObject("UIThreadDispatcher", "EvdaFen.Threading.UIThreadDispatcherRunner, Game", "Untagged");
            NewObject("VersionController", "VersionController", "VersionController", go =>
            {
                Component controller = go.GetComponent("VersionController");
                foreach (string field in new[] { "AndroidVersionControlObject", "AmazonVersionControlObject", "IOSVersionControlObject" })
                {
                    FieldInfo f = controller.GetType().GetField(field);
                    f.SetValue(controller, Serialized(f.FieldType));
                }
            });
            NewObject("NotificationController", "NotificationController", "NotificationController");
            NewObject("DevManager", "DevManager", "Untagged");
            NewObject("GAv4", "GoogleAnalyticsV4, Stubs", "GA", go => go.AddComponent<SellaZo.Services.OmgGoogleAnalyticsService>());
            GameObject ui = NewObject("UI Root", "UIRoot, Stubs", "Untagged");
            GameObject uiCamera = NewObject("Camera", "UICamera, Stubs", "Untagged", go => go.AddComponent<Camera>());
            uiCamera.transform.parent = ui.transform;
            // The main camera's controller, with the screen raycaster that its touches go through and its long and hold press recognizers.
            NewObject("Main Camera", "UnityEngine.Camera, Stubs", "MainCamera", go =>
            {
                go.AddComponent<ScreenRaycaster>();
                go.AddComponent<LongPressRecognizer>();
                go.AddComponent<HoldPressRecognizer>();
                go.AddComponent<CameraController>();
                // It looks straight down on the boutique's floor from 12 units above its middle.
                go.transform.position = new Vector3(5f, 12f, 5f);
                go.transform.eulerAngles = new Vector3(90f, 0f, 0f);
            });
            NewObject("WorldOverlayCamera", "UnityEngine.Camera, Stubs", "WorldOverlayCamera");
            GameObject dialogCamera = NewObject("DialogCamera", "UnityEngine.Camera, Stubs", "DialogCamera");
            GameObject capturer = NewObject("ScreenCapturer", "EvdaFen.ScreenCapturer, Game", "Untagged", go => go.AddComponent<Camera>());
            GameObject orthographicCapturer = NewObject("OthographicScreenCapturer", "EvdaFen.ScreenCapturer, Game", "Untagged", go => go.AddComponent<Camera>());
            // The first boutique's scene: its grid of 10 by 10 squares (its row in the content) holds a tile system a layer.
            NewObject("GridSystem", "BaseGridSystem", "Untagged", go =>
            {
                var grid = go.GetComponent<BaseGridSystem>();
                grid.Grid = go.AddComponent<GFRectGrid>();
                foreach (string layer in new[] { "OccupiedMatrix", "RugMatrix", "DecorationMatrix", "ContainerMatrix", "WallDecorationMatrix", "PersonMatrix" })
                {
                    var tiles = Child<Rotorz.Tile.TileSystem>(go, layer);
                    tiles.CreateSystem(10, 10);
                    typeof(BaseGridSystem).GetField(layer).SetValue(grid, tiles);
                }
                // Its floor, which a dragged piece's ray meets (on the grid's own layer).
                go.layer = LayerMask.NameToLayer("Grid");
                var floor = go.AddComponent<BoxCollider>();
                floor.center = new Vector3(5f, 0f, 5f);
                floor.size = new Vector3(10f, 0.01f, 10f);
            });
            // Its four walls, each a wall face that a tap selects (on the walls' layer, which the wallpaper controller takes taps from).
            int wallLayer = LayerMask.NameToLayer("Wall");
            GameObject boutique = NewObject("Boutique", "BoutiqueIndexer", "Untagged", go => go.GetComponent<BoutiqueIndexer>().Walls = Enumerable.Range(0, 4).Select(i =>
            {
                var wall = Child<Wall>(go, "Wall" + i);
                wall.WallIndex = i;
                Child<BoxCollider>(wall.gameObject, "Face").gameObject.layer = wallLayer;
                return wall;
            }).ToArray());
            NewObject("WallpaperController", "WallpaperController", "Untagged", go =>
            {
                go.AddComponent<WallpaperMaterialChanger>();
                go.GetComponent<WallpaperController>().BoutiqueIndexer = boutique.GetComponent<BoutiqueIndexer>();
                go.GetComponent<WallpaperController>().CullingMask = 1 << wallLayer;
            });
            // The close-up camera and the stage that a product shown in close-up turns on.
            NewObject("CloseUpCameraController", "CloseUpCameraController", "Untagged", go =>
            {
                var closeUp = go.GetComponent<CloseUpCameraController>();
                closeUp.Camera = Child<Camera>(go, "Camera");
                closeUp.Stage = new GameObject("Stage");
                closeUp.Stage.transform.parent = go.transform;
            });
            NewObject("GameController", "GameController", "Untagged", go =>
            {
                var controller = go.GetComponent<GameController>();
                controller.DialogCamera = dialogCamera.GetComponent<Camera>();
                controller.ScreenCapturer = capturer.GetComponent<EvdaFen.ScreenCapturer>();
                controller.OthographicScreenCapturer = orthographicCapturer.GetComponent<EvdaFen.ScreenCapturer>();
                controller.Entrance = new GameObject("Entrance").transform;
                controller.SpawnPoint = new GameObject("SpawnPoint").transform;
                controller.Entrance.parent = controller.SpawnPoint.parent = go.transform;
                // Customers come from the street in front of the grid and walk in through the door of its front row.
                controller.SpawnPoint.position = new Vector3(5f, 0f, -2.5f);
                controller.Entrance.position = new Vector3(5f, 0f, 0.5f);
                controller.TileController = Child<TileController>(go, "TileController");
                // The boutique's floor of 10 by 10 squares that the floor tiles are painted on.
                controller.TileController.Floor = Child<Rotorz.Tile.TileSystem>(controller.TileController.gameObject, "Floor");
                controller.TileController.Floor.CreateSystem(10, 10);
                controller.AssetSolvavoService = Child<SellaZo.Services.AssetSolvavoService>(go, "AssetSolvavoService");
                controller.OrthographicCameraSetup = Child<OrthographicCameraSetup>(go, "OrthographicCameraSetup");
                // The dialog and dressing room camera, with the root the characters stand under.
                controller.OrthographicCameraSetup.Camera = Child<Camera>(controller.OrthographicCameraSetup.gameObject, "Camera");
                controller.OrthographicCameraSetup.CharacterRoot = new GameObject("CharacterRoot").transform;
                controller.OrthographicCameraSetup.CharacterRoot.parent = controller.OrthographicCameraSetup.transform;
                // The scene's advice dialog; the main menu gives it its view model when it binds.
                var advice = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("AskForAdviceView"));
                advice.name = "AskForAdviceView";
                advice.transform.parent = go.transform;
                controller.AskForAdviceViewObject = advice.GetComponent<AskForAdviceView>();
                // The dialog's picture, message, buttons and labels sit in its container, which the view shows while the dialog is enabled.
                var dialog = controller.AskForAdviceViewObject;
                foreach (Component part in new Component[] { dialog.NameInput, dialog.CloseBtn, dialog.SendBtn, dialog.EditNameBtn, dialog.Title, dialog.SendBtnText, dialog.Texture })
                    part.transform.parent = dialog.SelfContainer.transform;
            });
            NewObject("SpawnPool (Asset)", "PathologicalGames.SpawnPool, Stubs", "Untagged");
            NewObject("SpawnPool (Baked)", "PathologicalGames.SpawnPool, Stubs", "Untagged");
            // The characters' pool holds the three character prefabs, kept inactive under it.
            NewObject("SpawnPool (Character)", "PathologicalGames.SpawnPool, Stubs", "Untagged", go =>
            {
                foreach (string name in new[] { "CharacterComponentCustomer", "CharacterComponentStaff", "CharacterComponentDialog" })
                {
                    var prefab = new GameObject(name);
                    prefab.SetActive(false);
                    prefab.transform.parent = go.transform;
                    prefab.AddComponent<EvdaFen.Solvavo.CharacterComponent>();
                    go.GetComponent<PathologicalGames.SpawnPool>().CreatePrefabPool(new PathologicalGames.PrefabPool(prefab.transform));
                }
            });
            // The furniture list's prefab holds a furniture cell as its collection's cell prefab; the
            // cell gets its mannequin parts at run time, for mannequins only.
            var furnitureList = Resources.Load<FurnitureListView>("Views/World/Furnitures/FurnitureListView");
            var cell = ((GameObject)Resources.Load("FurnitureView")).GetComponent<FurnitureView>();
            UnityEngine.Object.DestroyImmediate(cell.EquipmentController.gameObject);
            UnityEngine.Object.DestroyImmediate(cell.MannequinComponent.gameObject);
            cell.EquipmentController = null;
            cell.MannequinComponent = null;
            // The furniture's art sits on the cell's content view, which holds the art loader and the
            // furniture controller: the loaded art (or, when it fails to load, the placeholder) becomes
            // its first child, which the furniture sets itself up from.
            Transform content = cell.FurnitureController.transform;
            foreach (Transform part in new[] { cell.FurnitureController.ArtRoot, cell.FurnitureController.ArtModel, cell.ContentView, cell.ArtLoader.transform })
                UnityEngine.Object.DestroyImmediate(part.gameObject);
            foreach (Transform part in content.Cast<Transform>().ToArray()) part.parent = cell.transform;
            content.name = "ContentView";
            cell.ContentView = content;
            cell.ArtLoader = content.gameObject.AddComponent<ArtLoader>();
            // The loader's events are the prefab's own (kept with it): a cell may load before it wakes.
            UnityEditor.Events.UnityEventTools.AddPersistentListener(cell.ArtLoader.Loaded, cell.OnArtLoaded);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(cell.ArtLoader.LoadError, cell.OnArtLoadError);
            FootprintSpots.BuildPlaceholder();
            cell.gameObject.AddComponent<FurnitureViewEvents>();
            SetCellPrefab(furnitureList.CollectionView, cell);
            // The character list's cells are character views, each standing for one character in the boutique.
            var characterList = Resources.Load<CharacterListView>("Views/World/Characters/CharacterListView");
            SetCellPrefab(characterList.CollectionView, ((GameObject)Resources.Load("CharacterView")).GetComponent<CharacterView>());
            // The world's lists place their cells where their items stand in the boutique: no grid lays them out.
            foreach (UIKit.UICollectionView list in new[] { furnitureList.CollectionView, characterList.CollectionView })
            {
                UnityEngine.Object.DestroyImmediate(list.Grid.gameObject);
                list.Grid = null;
            }
            // The quest panel's quest, task and completed-quest lists, and the dialog's answer lines, have their cells.
            var questPanel = Resources.Load<QuestPanelView>("Views/UI/NewQuestPanelView");
            questPanel.QuestList.CellPrefab = ((GameObject)Resources.Load("QuestElementView")).GetComponent<QuestElementView>();
            questPanel.TaskList.CellPrefab = ((GameObject)Resources.Load("TaskElementView")).GetComponent<TaskElementView>();
            questPanel.QuestCompletedList.CellPrefab = ((GameObject)Resources.Load("QuestCompletedElementView")).GetComponent<QuestCompletedElementView>();
            Resources.Load<SingleAvatarDialogView>("Views/UI/SingleAvatarDialogView").CollectionView.CellPrefab = ((GameObject)Resources.Load("DialogLineElementView")).GetComponent<DialogLineElementView>();
            // The quest panel's pages: the quest list on the quest page, the task list and the reward grid on the task page. That grid, and the quest
            // reward popup's, holds a row a reward (coins, XP, gems, tickets), which the views hide when the reward is 0.
            questPanel.QuestList.transform.parent = questPanel.QuestPanel.transform;
            questPanel.TaskList.transform.parent = questPanel.Grid.transform.parent = questPanel.TaskPanel.transform;
            var questReward = Resources.Load<QuestRewardView>("Views/UI/NewQuestRewardView");
            foreach (var (grid, rewards) in new[] { (questPanel.Grid, new[] { questPanel.LabelQuestRewardCoins, questPanel.LabelQuestRewardExp, questPanel.LabelQuestRewardGems, questPanel.LabelQuestRewardTickets }),
                (questReward.Grid, new[] { questReward.LabelQuestRewardCoins, questReward.LabelQuestRewardExp, questReward.LabelQuestRewardGems, questReward.LabelQuestRewardTickets }) })
                foreach (UILabel reward in rewards)
                    reward.transform.parent = Child<UIWidget>(grid.gameObject, reward.name.Replace("LabelQuestReward", "") + "Row").transform;
            // The completed quests' and the contest entries' wrapped lists lie in clipped scroll panels.
            var completedPanel = Child<UIPanel>(questPanel.gameObject, "CompletedPanel");
            questPanel.QuestCompletedWrapContent.transform.parent = completedPanel.transform;
            // One column that the panel scrolls up and down, its cells wrapped as it scrolls.
            completedPanel.gameObject.AddComponent<UIScrollView>().movement = UIScrollView.Movement.Vertical;
            questPanel.QuestCompletedWrapContent.gameObject.AddComponent<UIGrid>().maxPerLine = 1;
            var contest = Resources.Load<ContestView>("Views/UI/ContestView");
            contest.ScrollView.gameObject.AddComponent<UIPanel>();
            contest.WrapContent.transform.parent = contest.ScrollView.transform;
            (contest.WrapContent.GetComponent<UIGrid>() ?? contest.WrapContent.gameObject.AddComponent<UIGrid>()).arrangement = UIGrid.Arrangement.Horizontal;   // its grid, a row
            // The contest lists' cells: the contests (main menu and results), the requirements' preview lines and the requirement panel's lines (their go button with its collider).
            var contestCell = ((GameObject)Resources.Load("ContestElementView")).GetComponent<ContestElementView>();
            SetCellPrefab(contest.MainMenuContestList, contestCell);
            SetCellPrefab(contest.ResultContestList, contestCell);
            SetCellPrefab(contest.previewRequirement, ((GameObject)Resources.Load("ContestRequirementPreviewElementView")).GetComponent<ContestRequirementPreviewElementView>());
            var requirementLine = ((GameObject)Resources.Load("ContestRequirementElementView")).GetComponent<ContestRequirementElementView>();
            requirementLine.BtnGo.gameObject.AddComponent<BoxCollider>();
            SetCellPrefab(Resources.Load<ContestRequirementPanelView>("Views/UI/ContestRequirementPanelView").CollectionView, requirementLine);
            // The back buttons are sprites the screen anchors to its inner view.
            contest.BtnBack.gameObject.AddComponent<UISprite>();
            contest.BtnResultBack.gameObject.AddComponent<UISprite>();
            // The voting and result tab buttons have their colliders (the screen switches them on and off).
            foreach (UIButton vote in new[] { contest.BtnVote1, contest.BtnVote2, contest.BtnSkipVote, contest.BtnAll, contest.BtnJoined })
                vote.gameObject.AddComponent<BoxCollider>();
            // The dress-up screen's lists: category and brand buttons, the catalogue's items, the daily specials.
            var dressup = Resources.Load<DressupView>("Views/UI/DressupView");
            dressup.CategoryCollectionView.CellPrefab = ((GameObject)Resources.Load("DressupCategoryElementView")).GetComponent<DressupCategoryElementView>();
            dressup.BrandCollectionView.CellPrefab = ((GameObject)Resources.Load("DressupBrandElementView")).GetComponent<DressupBrandElementView>();
            dressup.ProductCollectionView.CellPrefab = ((GameObject)Resources.Load("DressupAssetElementView")).GetComponent<DressupAssetElementView>();
            dressup.TodaySpecialCollectionView.CellPrefab = dressup.OnSaleCollectionView.CellPrefab = ((GameObject)Resources.Load("DailySpecialElementView")).GetComponent<DailySpecialElementView>();
            foreach (TabButton tab in new[] { dressup.FashionTab, dressup.DailySpecialTab, dressup.BeautyTab, dressup.BrandTab, dressup.WornTab, dressup.ContestTab, dressup.VipShopTab })
            {
                tab.transform.parent = dressup.TabGrid.transform;
                tab.gameObject.AddComponent<UIWidget>();
            }
            // The catalogue's cells sit in the scroll view on a wrapping grid, which hands each cell its item as the list scrolls.
            dressup.ProductCollectionView.transform.parent = dressup.ScrollView.transform;
            UnityEngine.Object.DestroyImmediate(dressup.WrapContent.gameObject);
            UnityEngine.Object.DestroyImmediate(dressup.Grid.gameObject);
            dressup.Grid = dressup.ProductCollectionView.Grid;
            dressup.WrapContent = dressup.Grid.gameObject.AddComponent<UIWrapGridContent>();
            dressup.WrapContent.itemSize = (int)dressup.Grid.cellWidth;
            // The back button is a sprite the screen anchors; the coin and gem labels sit in a group the screen hides.
            dressup.BackButton.gameObject.AddComponent<UISprite>();
            var currencies = new GameObject("CurrencyGroup").transform;
            currencies.parent = dressup.transform;
            dressup.LabelCoin.transform.parent = dressup.LabelGem.transform.parent = currencies;
            // The advice dialog is the scene's, on the game controller (the main menu gives it its view model); the dress-up prefab holds none.
            UnityEngine.Object.DestroyImmediate(dressup.AskForAdviceView.gameObject);
            dressup.AskForAdviceView = null;
            // Its sort buttons (level, cost, recent): the options of one radio group, each with its arrow.
            dressup.SortButtons = new[] { SortType.Level, SortType.Cost, SortType.Recent }.Select(type =>
            {
                var sort = Child<SortButton>(dressup.gameObject, "Sort" + type);
                sort.SortType = type;
                sort.GetComponent<UIToggle>().group = 21;
                sort.DownArrow = Child<UISprite>(sort.gameObject, "DownArrow");
                sort.DownArrow.gameObject.SetActive(false);   // shown with an order
                sort.gameObject.AddComponent<SortButtonToggle>();
                return sort;
            }).ToArray();
            // The filter panel's lists: its filter types, and the chosen type's tags in a scroll view.
            var filter = Resources.Load<FilterView>("Views/UI/FilterView");
            filter.ElementCollectionView.CellPrefab = ((GameObject)Resources.Load("FilterElementView")).GetComponent<FilterElementView>();
            var tag = ((GameObject)Resources.Load("FilterSubElementView")).GetComponent<FilterSubElementView>();
            tag.Input.transform.parent = tag.NameContainer.transform;   // the name search's input shows with the name tag only
            filter.SubElementCollectionView.CellPrefab = tag;
            filter.SubElementScrollView.gameObject.AddComponent<UIPanel>();
            filter.SubElementCollectionView.transform.parent = filter.SubElementScrollView.transform;
            // The share button belongs to the snapshot's preview panel, which the screen shows only while a snapshot is held.
            dressup.BtnShare.transform.parent = dressup.PreviewPanel.transform;
            AIPrefabs.Build();
            // The decorate screen's category and brand lists are lists of element cells, its build
            // list one of decorate element cells; its sort toggles carry their sort buttons.
            var decorate = Resources.Load<DecorateView>("Views/UI/NewDecorateView");
            var element = ((GameObject)Resources.Load("ElementView")).GetComponent<Assets.Project.Views.UI.ElementView>();
            decorate.FurnitureGroups.CategoryCollectionView.CellPrefab = element;
            decorate.FurnitureGroups.BrandCollectionView.CellPrefab = element;
            decorate.BuildView.ElementCollectionView.CellPrefab = ((GameObject)Resources.Load("DecorateElementView")).GetComponent<DecorateElementView>();
            // The category and brand lists each lie in their own panel, which the groups switch.
            decorate.FurnitureGroups.CategoryCollectionView.transform.parent = Child<UIPanel>(decorate.FurnitureGroups.gameObject, "CategoryPanel").transform;
            decorate.FurnitureGroups.BrandCollectionView.transform.parent = Child<UIPanel>(decorate.FurnitureGroups.gameObject, "BrandPanel").transform;
            // Its three group toggles (furniture, walls and floors, displays), one radio group, tell the groups which was chosen.
            // They are parts of the prefab (made as assets, so that they start, and report their first value, only in the copy on screen).
            foreach (string name in new[] { "ToggleFurniture", "ToggleWallFloor", "ToggleDisplays" })
            {
                var toggle = Resources.Load<GameObject>(name).AddComponent<UIToggle>();
                toggle.transform.parent = decorate.FurnitureGroups.transform;
                toggle.group = 15;
                toggle.value = name == "ToggleFurniture";
                toggle.gameObject.AddComponent<AssetGroupToggle>();
            }
            // The build list's wrap content lies in its clipped scroll view.
            decorate.BuildView.ScrollView.gameObject.AddComponent<UIPanel>();
            decorate.BuildView.WrapContent.transform.parent = decorate.BuildView.ScrollView.transform;
            // Its grid (a row of cells) is on the wrap content's own object.
            UnityEngine.Object.DestroyImmediate(decorate.BuildView.WrapContent.mGrid.gameObject);
            decorate.BuildView.WrapContent.mGrid = decorate.BuildView.WrapContent.gameObject.AddComponent<UIGrid>();
            decorate.BuildView.WrapContent.mGrid.arrangement = UIGrid.Arrangement.Horizontal;
            // The build list's cells are the wrap content's items (on its grid), which it hands their elements as the list scrolls.
            UnityEngine.Object.DestroyImmediate(decorate.BuildView.ElementCollectionView.Grid.gameObject);
            decorate.BuildView.ElementCollectionView.Grid = decorate.BuildView.WrapContent.mGrid;
            foreach (UIToggle toggle in new[] { decorate.SortByRecentButton, decorate.SortByAreaButton, decorate.SortByCostButton, decorate.SortByLevelButton })
                toggle.gameObject.AddComponent<SortButton>();
            // Its capacity list: a capacity cell (racks, tables) each.
            SetCellPrefab(decorate.FurnitureCapacityView.CollectionView, ((GameObject)Resources.Load("FurnitureCapacityElementView")).GetComponent<FurnitureCapacityElementView>());
            // The furniture edit view holds a colour button (a toggle) and swatch for each of the four colours a furniture view model offers.
            var edit = Resources.Load<GameObject>("Views/WorldOverlay/FurnitureEditView").GetComponent<FurnitureEditView>();
            edit.ColorVariationButtons = new UIButton[4];
            edit.ColorVariations = new UISprite[4];
            for (int i = 0; i < 4; i++)
            {
                edit.ColorVariationButtons[i] = Child<UIButton>(edit.ColorVariationView, "ColorVariationButton" + i);
                edit.ColorVariationButtons[i].gameObject.AddComponent<UIToggle>();
                edit.ColorVariations[i] = Child<UISprite>(edit.ColorVariationButtons[i].gameObject, "ColorVariation" + i);
            }
            // The order view's tabs: a toggle a category group in its tab grid, among the asset groups' widgets; each tells the groups when chosen.
            var orderView = Resources.Load<OrderView>("Views/UI/NewOrderView");
            orderView.ToggleGrid.transform.SetParent(orderView.AssetGroups.UIContainer.transform, false);
            foreach (string tab in new[] { "ToggleFashion", "ToggleAccessory", "ToggleBeauty", "ToggleSpecial" })
            {
                var toggle = new GameObject(tab);
                toggle.transform.SetParent(orderView.ToggleGrid.transform, false);
                toggle.AddComponent<UIWidget>();
                toggle.AddComponent<UIToggle>().group = 1;
                toggle.AddComponent<AssetGroupToggle>();
            }
            // Its own and its design popup's info buttons are toggles (each view turns its off for each product, from level 4 when tag info shows),
            // whose changes show or hide the view's tag info: its info text, in its info container.
            foreach (UIButton info in new[] { orderView.InfoButton, orderView.DesignPopupView.InfoButton })
            {
                info.gameObject.AddComponent<UIToggle>();
                info.gameObject.AddComponent<InfoButtonToggle>();
            }
            orderView.InfoText.transform.parent = orderView.InfoContainer.transform;
            orderView.DesignPopupView.InfoText.transform.parent = orderView.DesignPopupView.InfoContainer.transform;
            // Its lists' cells: a product each, a category or a brand (an element) each; the category and the brand lists each in a panel of their own.
            SetCellPrefab(orderView.AssetList.AssetCollectionView, ((GameObject)Resources.Load("ProductElementView")).GetComponent<ProductElementView>());
            SetCellPrefab(orderView.AssetGroups.CategoryCollectionView, element);
            SetCellPrefab(orderView.AssetGroups.BrandCollectionView, element);
            orderView.AssetGroups.CategoryCollectionView.transform.parent = Child<UIPanel>(orderView.AssetGroups.gameObject, "CategoryPanel").transform;
            orderView.AssetGroups.BrandCollectionView.transform.parent = Child<UIPanel>(orderView.AssetGroups.gameObject, "BrandPanel").transform;
            // The product cells are the items of its wrapped list, which lies in its clipped scroll view; the list's grid is on the wrap content's own object.
            var orderScroll = Child<UIPanel>(orderView.gameObject, "ScrollView");
            orderScroll.gameObject.AddComponent<UIScrollView>();
            orderView.WrapContent.transform.parent = orderScroll.transform;
            UnityEngine.Object.DestroyImmediate(orderView.WrapContent.mGrid.gameObject);
            orderView.WrapContent.mGrid = orderView.WrapContent.gameObject.AddComponent<UIGrid>();
            UnityEngine.Object.DestroyImmediate(orderView.AssetList.AssetCollectionView.Grid.gameObject);
            orderView.AssetList.AssetCollectionView.Grid = orderView.WrapContent.mGrid;
            // The status bar makes its download progress view from its own prefab when it binds; its prefab holds none.
            var mainMenu = Resources.Load<SellaZo.Models.Document.UI.MainMenuView>("Views/UI/VIPMainMenuView");
            // Its slot panel's cells: a slot each.
            SetCellPrefab(mainMenu.SlotPanel.CollectionView, ((GameObject)Resources.Load("SlotElementView")).GetComponent<SlotElementView>());
            var statusBar = mainMenu.StatusBarView;
            UnityEngine.Object.DestroyImmediate(statusBar.DownloadProgress.gameObject);
            statusBar.DownloadProgress = null;
            // The store's packages: a package cell each.
            SetCellPrefab(Resources.Load<IapPanelView>("Views/UI/VIPIapPanelView").CollectionView, ((GameObject)Resources.Load("IapElementView")).GetComponent<IapElementView>());
            // The boutiques map's list: a boutique cell each.
            SetCellPrefab(Resources.Load<MultiBoutiquesPanelView>("Views/UI/MultiBoutiquesPanelView").BoutiqueCollectionView, ((GameObject)Resources.Load("MultiBoutiquesElementView")).GetComponent<MultiBoutiquesElementView>());
            // The VIP panel's lists: a level cell each, a bonus cell each.
            var vip = Resources.Load<VIPPanelView>("Views/UI/NewVIPPanelView");
            SetCellPrefab(vip.VIPLevelList, ((GameObject)Resources.Load("VIPLevelElementView")).GetComponent<VIPLevelElementView>());
            SetCellPrefab(vip.VIPBonusList, ((GameObject)Resources.Load("VIPBonusElementView")).GetComponent<VIPBonusElementView>());
            // The daily special panel's items: a daily special cell each.
            SetCellPrefab(Resources.Load<DailySpecialPanelView>("Views/UI/DailySpecialPanelView").CollectionView, ((GameObject)Resources.Load("DailySpecialElementView")).GetComponent<DailySpecialElementView>());
            // The special deal popup's contents: a content cell each.
            SetCellPrefab(Resources.Load<SpecialDealView>("Views/UI/SpecialDealView").SpecialDealItemList, ((GameObject)Resources.Load("SpecialDealElementView")).GetComponent<SpecialDealElementView>());
            // The deal collector's pages and their indicators: a page cell and an indicator each; the deal review's contents: a content cell each.
            var collector = Resources.Load<DealCollectorPanelView>("Views/UI/DealCollectorPanelView");
            SetCellPrefab(collector.DealCollectorCollection, ((GameObject)Resources.Load("DealCollectorElementView")).GetComponent<Assets.Project.Views.UI.DealCollectorElementView>());
            SetCellPrefab(collector.DealIndicatorCollection, ((GameObject)Resources.Load("DealCollectorIndicatorView")).GetComponent<Assets.Project.Views.UI.DealCollectorIndicatorView>());
            SetCellPrefab(Resources.Load<DealReviewPanelView>("Views/UI/DealReviewPanelView").SpecialDealItemList, ((GameObject)Resources.Load("SpecialDealElementView")).GetComponent<SpecialDealElementView>());
            // The level-up panel's unlocked products: an unlock cell each.
            SetCellPrefab(Resources.Load<LevelUpPanelView>("Views/UI/NewLevelUpPanelView").CollectionView, ((GameObject)Resources.Load("UnlockElementView")).GetComponent<UnlockElementView>());
            // The settings' style groups: a style group cell each; the list and its back button lie in the style groups' panel.
            var settingsView = Resources.Load<SettingsView>("Views/UI/NewSettingsView");
            SetCellPrefab(settingsView.StyleGroupCollectionView, ((GameObject)Resources.Load("StyleGroupElementView")).GetComponent<StyleGroupElementView>());
            settingsView.StyleGroupCollectionView.transform.parent = settingsView.StyleGroupsBackButton.transform.parent = settingsView.StyleGroupsPanel.transform;
            // The sales report's and the returning sales report's income lists: a boutique's income cell each; their
            // graphs: a bar (its tag, bar and crown) for each of the seven days.
            var sales = Resources.Load<SalesReportPanelView>("Views/UI/SalesReportPanelView");
            var returning = Resources.Load<ReturningSalesReportPanelView>("Views/UI/ReturningSalesReportPanelView");
            foreach (var (incomeList, graph) in new[] { (sales.CollectionView, sales.SalesGraphContainer), (returning.CollectionView, returning.SalesGraphContainer) })
            {
                SetCellPrefab(incomeList, ((GameObject)Resources.Load("BoutiqueIncomeElementView")).GetComponent<BoutiqueIncomeElementView>());
                graph.SalesGraphBars = Enumerable.Range(0, 7).Select(day => UnityEngine.Object.Instantiate(Resources.Load<SalesGraphBar>("SalesGraphBar"), graph.transform)).ToArray();
            }
            // The contest winner items' list: an item cell each; the VIP level-up's: a bonus cell each.
            SetCellPrefab(Resources.Load<WinnerItemsPanelView>("Views/UI/WinnerItemsPanelView").CollectionView, ((GameObject)Resources.Load("WinnerItemsElementView")).GetComponent<WinnerItemsElementView>());
            SetCellPrefab(Resources.Load<VIPLevelUpPanelView>("Views/UI/NewVIPLevelUpPanelView").CollectionView, ((GameObject)Resources.Load("VipLevelUpElementView")).GetComponent<VipLevelUpElementView>());
            // The mystery panel's lists (boxes, sets, a set's contents) have their cells; its tabs are toggle
            // items, each with the container of its list: BOX and COLLECTION with their buttons, and a set's
            // contents (COLLECTION_CONTENT, which the panel turns to itself) with its back button.
            var mystery = Resources.Load<MysteryPanelView>("Views/UI/MysteryPanelView");
            SetCellPrefab(mystery.MysteryBoxList, ((GameObject)Resources.Load("MysteryBoxElementView")).GetComponent<MysteryBoxElementView>());
            SetCellPrefab(mystery.MysterySetList, ((GameObject)Resources.Load("MysterySetElementView")).GetComponent<MysterySetElementView>());
            SetCellPrefab(mystery.MysterySetContentList, ((GameObject)Resources.Load("MysteryContentElementView")).GetComponent<MysteryContentElementView>());
            Toggle(mystery.ToggleManager, "BOX", true, mystery.gameObject, mystery.MysteryBoxList.gameObject);
            Toggle(mystery.ToggleManager, "COLLECTION", true, mystery.gameObject, mystery.MysterySetList.gameObject);
            Toggle(mystery.ToggleManager, "COLLECTION_CONTENT", false, mystery.gameObject, mystery.MysterySetContentList.gameObject, mystery.ContentBackBtn.gameObject);
            // Its club chat's cells: a message each, whose delete button (shown by a leader's swipe) has its touch area.
            var chatCell = ((GameObject)Resources.Load("ChatElementView")).GetComponent<ChatElementView>();
            chatCell.DeleteButton.gameObject.AddComponent<BoxCollider>();
            SetCellPrefab(statusBar.ChatList, chatCell);
            // The club search panel's cells: a club each. Its search bar has two states, one shown at a time: the
            // plain bar with its search button (shown first), and the name input with its edit and cancel buttons.
            var clubFind = Resources.Load<ClubFindPanelView>("Views/UI/ClubFindPanelView");
            SetCellPrefab(clubFind.ClubList, ((GameObject)Resources.Load("ClubElementView")).GetComponent<ClubElementView>());
            var searchBar = new GameObject("SearchBar");
            var searchInput = new GameObject("SearchInput");
            searchBar.transform.parent = searchInput.transform.parent = clubFind.transform;
            clubFind.SearchBtn.transform.parent = searchBar.transform;
            foreach (Component part in new Component[] { clubFind.Input, clubFind.SearchEditButton, clubFind.SearchSendButton, clubFind.CancelButton })
                part.transform.parent = searchInput.transform;
            clubFind.SearchToggleList = new System.Collections.Generic.List<GameObject> { searchBar, searchInput };
            // The club info panel's member and join-request lists: a player's profile each.
            var clubInfo = Resources.Load<ClubInfoPanelView>("Views/UI/ClubInfoPanelView");
            var profileCell = ((GameObject)Resources.Load("ProfileElementView")).GetComponent<ProfileElementView>();
            SetCellPrefab(clubInfo.MemberList, profileCell);
            SetCellPrefab(clubInfo.RequestList, profileCell);
            // The profile panel makes its progress view from its own prefab when it binds; its prefab holds none.
            var profile = Resources.Load<ProfilePanelView>("Views/UI/ProfilePanelView");
            UnityEngine.Object.DestroyImmediate(profile.DownloadProgress.gameObject);
            profile.DownloadProgress = null;
            // Its lists' cells: the status lines and the portfolio's entries.
            var statusCell = ((GameObject)Resources.Load("ProfileStatusElementView")).GetComponent<ProfileStatusElementView>();
            SetCellPrefab(profile.ProfileStatusList, statusCell);
            // A multi-row status line's rows are copies of its row prefab (a MultiStatusBehaviour with its parts).
            UnityEngine.Object.DestroyImmediate(statusCell.InfomationTemplete);
            statusCell.InfomationTemplete = (GameObject)Resources.Load("MultiStatusBehaviour");
            SetCellPrefab(profile.PorfolioList, ((GameObject)Resources.Load("PortfolioElementView")).GetComponent<PortfolioElementView>());
            // Its toggles: the two tabs (Profile: the status lines; Portfolio: the entry types and their pages), the
            // portfolio's entry types, and what the portfolio shows (the entries, or each type's note that there are none).
            Toggle(profile.MainToggles, "Profile", true, profile.gameObject, profile.ProfileStatusList.gameObject, profile.ProfileStatusTable.gameObject);
            var portfolioTab = Toggle(profile.MainToggles, "Portfolio", true, profile.gameObject, profile.PorfolioTypeToggles.gameObject, profile.PorfolioContainerToggles.gameObject, profile.PageContainer.gameObject);
            foreach (string type in new[] { "Dress", "Shop", "Makeup", "Daily" })
                Toggle(profile.PorfolioTypeToggles, type, true, portfolioTab);
            Toggle(profile.PorfolioContainerToggles, "HasPorfolio", false, portfolioTab, profile.PorfolioList.gameObject, profile.HasPorfolioGrid.gameObject);
            foreach (string note in new[] { "NoFashion", "NoBoutique", "NoMakeup", "NoDaily" })
                Toggle(profile.PorfolioContainerToggles, note, false, portfolioTab);
        }

        /// <summary>
        /// A toggle manager's item: its container under PARENT holding the given parts, and either its button (NAME,
        /// with its label) under the manager or, for a toggle the code switches, its label in the container.
        /// Returns the container.
        /// </summary>
        static GameObject Toggle(ToggleManager toggles, string name, bool button, GameObject parent, params GameObject[] parts)
        {
            var container = new GameObject(name + "Container");
            container.transform.parent = parent.transform;
            foreach (GameObject part in parts) part.transform.parent = container.transform;
            var tap = button ? Child<UIButton>(toggles.gameObject, name) : null;
            toggles.ToggleItemList.Add(new ToggleItem { Name = name, Button = tap, Container = container, Label = Child<UILabel>(button ? tap.gameObject : container, "Label") });
            return container;
        }

        /// <summary>A list's cell prefab (a prefab of its own in place of the blank cell the list's prefab held).</summary>
        static void SetCellPrefab(UIKit.UICollectionView list, UIKit.UICollectionViewCell cell)
        {
            if (list.CellPrefab != null && list.CellPrefab.transform.IsChildOf(list.transform)) UnityEngine.Object.DestroyImmediate(list.CellPrefab.gameObject);
            list.CellPrefab = cell;
        }

        /// <summary>
        /// An object with a component of the named type, given its settings before it wakes, as a
        /// scene's objects are. Null when the type is not in the build.
        /// </summary>
        static GameObject NewObject(string name, string typeName, string tag, Action<GameObject> settings = null)
        {
            Type type = Type.GetType(typeName.Contains(",") ? typeName : typeName + ", Game");
            if (type == null)
            {
                Console.WriteLine("player: " + typeName + " is not in the build yet; " + name + " left out of the scene");
                return null;
            }
            var go = new GameObject(name);
            go.SetActive(false);
            go.tag = tag;
            go.AddComponent(type);
            if (settings != null) settings(go);
            go.SetActive(true);
            return go;
        }

        /// <summary>A child object holding a component of the given type, as the scene places the controller's parts.</summary>
        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }

        static void Set(object target, string field, string enumValue)
        {
            FieldInfo f = target.GetType().GetField(field);
            f.SetValue(target, Enum.Parse(f.FieldType, enumValue));
        }

        /// <summary>
        /// A settings object as the engine reads it from a scene: its serializable class fields
        /// hold objects (never null), its arrays are empty and its strings are empty.
        /// </summary>
        static object Serialized(Type type)
        {
            object o = Activator.CreateInstance(type);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.GetValue(o) != null) continue;
                if (f.FieldType == typeof(string)) f.SetValue(o, "");
                else if (f.FieldType.IsArray) f.SetValue(o, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) f.SetValue(o, Serialized(f.FieldType));
            }
            return o;
        }

        /// <summary>The active object at PATH, under the first active root of its first name through which the whole path resolves.</summary>
        static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            foreach (GameObject root in EngineHost.RootObjects.Where(g => g.name == names[0] && g.activeInHierarchy).ToArray())
            {
                GameObject go = root;
                for (int i = 1; go != null && i < names.Length; i++)
                {
                    Transform child = Enumerable.Range(0, go.transform.childCount).Select(go.transform.GetChild)
                        .FirstOrDefault(t => t.name == names[i] && t.gameObject.activeInHierarchy);
                    go = child == null ? null : child.gameObject;
                }
                if (go != null) return go;
            }
            throw new ArgumentException("no active object at " + path);
        }

        /// <summary>
        /// A developer's component (a tester, a debugger) put on the object at PATH, created when
        /// missing, as the editor does when it is dropped on an object.
        /// </summary>
        static void Add(string path, string typeName)
        {
            Type type = Assembly.Load("Game").GetTypes().FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.FullName == typeName || t.Name == typeName));
            if (type == null) throw new ArgumentException("no component " + typeName + " in the build");
            GameObject go = null;
            foreach (string name in path.Split('/'))
            {
                Transform t = go == null ? EngineHost.RootObjects.Select(g => g.transform).FirstOrDefault(r => r.name == name) : go.transform.Find(name);
                if (t == null) { t = new GameObject(name).transform; if (go != null) t.parent = go.transform; }
                go = t.gameObject;
            }
            go.AddComponent(type);
            Console.WriteLine("player: added " + type.FullName + " to " + path);
        }

        /// <summary>
        /// A developer's context-menu item on a component of the object, as the editor runs it.
        /// </summary>
        static void Menu(GameObject go, string item)
        {
            foreach (Component c in go.GetComponents(typeof(MonoBehaviour)))
                foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    if (m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == item)) { Console.WriteLine("player: menu " + item); m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null); return; }
            throw new ArgumentException("no menu item " + item);
        }

        /// <summary>
        /// A public field of a component of the object given a value, as the editor's inspector
        /// does (the developers' testers take their settings and actions there).
        /// </summary>
        static void SetField(GameObject go, string rest)
        {
            string[] a = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            Component c = go.GetComponents(typeof(MonoBehaviour)).FirstOrDefault(x => x.GetType().Name == a[0] || x.GetType().FullName == a[0]);
            FieldInfo f = c == null ? null : c.GetType().GetField(a[1], BindingFlags.Public | BindingFlags.Instance);
            if (f == null) throw new ArgumentException("no field " + a[1] + " on " + a[0]);
            object value = Value(a.Length > 2 ? a[2] : "", f.FieldType);
            f.SetValue(c, value);
            Console.WriteLine("player: " + a[0] + "." + a[1] + " = " + Show(value));
        }

        /// <summary>
        /// A typed value: text, numbers, booleans, enum names, arrays as comma lists; for an object
        /// or component field the scene object at that path, else the asset at that Resources path
        /// (for a material not there, a new material with the shader of that name, as the editor's
        /// Create > Material).
        /// </summary>
        static object Value(string text, Type t)
        {
            if (t == typeof(string)) return text;
            if (t.IsEnum) return Enum.Parse(t, text);
            if (t.IsArray)
            {
                string[] items = text.Length == 0 ? new string[0] : text.Split(',');
                Array array = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(Value(items[i], t.GetElementType()), i);
                return array;
            }
            if (!typeof(UnityEngine.Object).IsAssignableFrom(t)) return Convert.ChangeType(text, t, System.Globalization.CultureInfo.InvariantCulture);
            GameObject go = EngineHost.RootObjects.Any(r => r.name == text.Split('/')[0]) ? Find(text) : null;
            if (go != null && t == typeof(GameObject)) return go;
            if (go != null && typeof(Component).IsAssignableFrom(t)) return go.GetComponent(t);
            return Resources.Load(text, t) ?? (t == typeof(Material) ? new Material(Shader.Find(text)) : null);
        }

        /// <summary>The public fields of the object's components, as the editor's inspector shows them.</summary>
        static void Inspect(GameObject go)
        {
            Console.WriteLine("Transform\n  position = " + go.transform.position + "\n  localPosition = " + go.transform.localPosition);
            foreach (Component c in go.GetComponents(typeof(MonoBehaviour)))
            {
                Console.WriteLine(c.GetType().FullName);
                foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    Console.WriteLine("  " + f.Name + " = " + Show(f.GetValue(c)));
            }
        }

        static string Show(object value)
        {
            if (value is Array array) return "[" + string.Join(", ", array.Cast<object>().Select(Show)) + "]";
            if (value == null || (value is UnityEngine.Object o && o == null)) return "null";
            return value is UnityEngine.Object named ? named.name : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        static void Report(bool handled, string line)
        {
            Console.WriteLine(handled ? "player: " + line : "player: nothing took " + line);
        }

        /// <summary>gui: the controls of the last OnGUI pass; gui TEXT presses the button with that text; gui LABEL = TEXT types into the field under that label.</summary>
        static void Gui(string rest, string line)
        {
            int eq = rest.IndexOf(" = ", StringComparison.Ordinal);
            if (rest.Length == 0) foreach (string control in EngineHost.GUIControls) Console.WriteLine(control);
            else Report(eq < 0 ? EngineHost.PressGUIButton(rest) : EngineHost.TypeGUIField(rest.Substring(0, eq), rest.Substring(eq + 3)), line);
        }

        static void PrintTree()
        {
            foreach (GameObject root in EngineHost.RootObjects) Print(root.transform, 0);
        }

        static void Print(Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var sb = new StringBuilder(new string(' ', depth * 2)).Append(t.name);
            UILabel label = t.GetComponent<UILabel>();
            if (label != null) sb.Append(" \"").Append(label.text).Append('"');
            UIToggle toggle = t.GetComponent<UIToggle>();
            if (toggle != null) sb.Append(toggle.value ? " [on]" : " [off]");
            Console.WriteLine(sb.ToString());
            for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1);
        }
    }
}
