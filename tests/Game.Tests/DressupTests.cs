using System.Collections.Generic;
using System.Linq;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using Xunit;
using static Game.Tests.FrameLoop;

namespace Game.Tests
{
    public class DressupTests
    {
        // An asset list with one sort button of each given type; every order it reports is collected.
        static AssetList ListWithButtons(List<AssetSortOrder> reported, params SortType[] types)
        {
            EngineHost.Reset();
            var go = new GameObject("AssetList");
            go.SetActive(false);
            var list = go.AddComponent<AssetList>();
            list.SortButtons = new SortButton[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                var button = new GameObject("Sort" + types[i]).AddComponent<SortButton>();
                button.transform.parent = go.transform;
                button.SortType = types[i];
                list.SortButtons[i] = button;
            }
            list.OnAssetSortOrderChanged += reported.Add;
            go.SetActive(true);
            return list;
        }

        // A new player's first start, past the welcome dialog and the quest panel it opens.
        const string Next = "click UINavigationController/ContentView/SingleAvatarDialogView/BtnNextMessage\nframes 20\n";
        internal const string Welcome = "frames 150\n" + Next + Next + Next + "click UINavigationController/ContentView/QuestPanelView/BtnClose\nframes 150\n";

        // From the player: dress up for Anna, tops, two items tried on, the blouse designed (its
        // coins spent) and worn, Back saves and leaves; reopened, the blouse is worn.
        [Fact]
        public void FromThePlayerADesignedTopIsWornSavedAndWornAgainWhenDressUpReopens()
        {
            const string dressup = "UINavigationController/ContentView/MainMenuView/UINavigationController/ContentView/DressupView/";
            const string cells = dressup + "ScrollView/ProductCollectionView/Grid/DressupAssetElementView ";
            string open = "tap UINavigationController/ContentView/CharacterListView/CollectionView/CharacterView 0/ContentView\nframes 60\n"
                + "click " + dressup + "TabGrid/FashionTab/Button\nframes 40\nclick " + dressup + "CategoryCollectionView/Grid/DressupCategoryElementView 1/Button\nframes 40\n";
            string output = BootTests.Play(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dressup-" + System.Guid.NewGuid().ToString("N")),
                Welcome + open
                + "click " + cells + "2/AssetButton\nframes 40\nclick " + cells + "1/AssetButton\nframes 40\nclick " + cells + "1/UnlockButton\nframes 300\n"
                + "click " + dressup + "BackButton\nframes 60\ntree\n" + open + "tree\nquit\n");
            string tree = output.Substring(output.LastIndexOf("\nAppDelegate\n"));
            // Back leaves the dress-up tab: the main menu shows no dress up until it is opened again.
            string afterBack = output.Substring(0, output.Length - tree.Length);
            Assert.DoesNotContain(" DressupView\n", afterBack.Substring(afterBack.IndexOf("\nAppDelegate\n")));
            Assert.Contains(" DressupView\n", tree);
            // The blouse's price is the day's (it may be the daily sale); the coins fell by it.
            Assert.InRange(int.Parse(System.Text.RegularExpressions.Regex.Match(tree, "CoinLabel \"(\\d+)\"").Groups[1].Value), 1900, 1999);
            string list = tree.Substring(tree.IndexOf("ProductCollectionView"));
            string blouse = list.Substring(0, list.IndexOf("CellPrefab")).Split("DressupAssetElementView ").Single(cell => cell.Contains("AssetNameLabel \"White Blouse\""));
            Assert.Contains("WornSprite", blouse);
        }

        // A mannequin from the player: bought (level 2 and a ready order of Blue Shirts stand in
        // for the play before it), stocked, dressed in the top designed in its dress up, saved by Back;
        // reopened, the top is worn.
        [Fact]
        public void FromThePlayerAMannequinIsDressedAndItsOutfitSavedAndWornWhenReopened()
        {
            const string menu = "UINavigationController/ContentView/MainMenuView/UINavigationController/ContentView/";
            const string cell = menu + "DressupView/ScrollView/ProductCollectionView/Grid/DressupAssetElementView 0/";
            const string mannequin = "tap UINavigationController/ContentView/FurnitureListView/CollectionView/FurnitureView 5/ContentView\n";
            string data = BootTests.SavedUser("mannequin", saved =>
            {
                saved.Execute("update user_data set user_level = ?, user_coin = ?", 2, 5000);
                saved.Execute("update user_slot set product_id = ?, receive_time = ? where slot_id = ?", 1, 0, 1);
            });
            string userDb = System.IO.Path.Combine(data, "persistent", "user.db");
            string output = BootTests.Play(data, Welcome
                + "click MenuBarContainerPrefabB(Clone)/DecorateButton\nframes 60\nclick " + menu + "DecorateView/FurnitureGroups/ToggleFurniture\nframes 60\n"
                + "click " + menu + "DecorateView/FurnitureGroups/CategoryPanel/CategoryCollectionView/Grid/ElementView 5/Button\nframes 60\n"
                + "click " + menu + "DecorateView/BuildView/ScrollView/WrapContent/000/FurnitureButton\nframes 60\n"
                + "click WorldOverlayCamera/FurnitureEditView(Clone)/BuyButton\nframes 90\ntapat 20 20\nframes 90\n"
                + "click UINavigationController/ContentView/MainMenuView/SlotPanel/CollectionView/Grid/SlotElementView 0/AnimatedSlot/Button\nframes 30\n"
                + mannequin + "frames 600\n" + mannequin + "frames 90\nclick " + cell + "AssetButton\nframes 40\nclick " + cell + "UnlockButton\nframes 300\n"
                + "click " + menu + "DressupView/BackButton\nframes 90\ntapat 20 20\nframes 30\n" + mannequin + "frames 90\ntree\nquit\n");
            Assert.Contains("event Unlock/BuyFurniture/White Mannequin", output);
            Assert.Contains("event GameAction/Dressup_Mannequin", output);
            using (var saved = new SQLite.SQLiteConnection(userDb, false))
                Assert.Equal(101, saved.ExecuteScalar<int>("select w.item_id from user_mannequin_worn_item w join user_furniture f on f.user_furniture_id = w.user_furniture_id where f.furniture_id = ?", 7));
            string tree = output.Substring(output.LastIndexOf("\nAppDelegate\n"));
            Assert.Contains("CharacterNameLabel \"White Mannequin\"", tree);
            string shirt = tree.Substring(tree.IndexOf("DressupAssetElementView 0\n"));
            Assert.Contains("WornSprite", shirt.Substring(0, shirt.IndexOf("AssetNameLabel \"Blue Shirt\"")));
        }

        [Fact]
        public void SortButtonsToggleTheirOrderAndTheListReportsTheMatchingAssetSortOrder()
        {
            var reported = new List<AssetSortOrder>();
            var list = ListWithButtons(reported, SortType.Level, SortType.Cost, SortType.Time);
            var level = list.SortButtons[0];
            var cost = list.SortButtons[1];
            var time = list.SortButtons[2];

            // Enabling the list starts level buttons descending, so the first click turns them ascending.
            Assert.Equal(SortOrder.Descending, level.SortOrder);
            Assert.Equal(SortOrder.None, cost.SortOrder);

            NGUIHost.Click(level.gameObject);
            NGUIHost.Click(cost.gameObject);
            NGUIHost.Click(cost.gameObject);
            NGUIHost.Click(time.gameObject);

            Assert.Equal(new[]
            {
                AssetSortOrder.LevelAscending,
                AssetSortOrder.CostAscending,
                AssetSortOrder.CostDescending,
                AssetSortOrder.TimeAscending,
            }, reported);
        }

        [Fact]
        public void RecentSortsNewestFirstWhateverTheOrderAndUnlistedTypesFallBackToLevel()
        {
            var reported = new List<AssetSortOrder>();
            var list = ListWithButtons(reported);

            list.Sort(SortType.Recent, SortOrder.Ascending);
            list.Sort(SortType.Recent, SortOrder.Descending);
            list.Sort(SortType.Area, SortOrder.Descending);

            Assert.Equal(new[] { AssetSortOrder.RecentDescending, AssetSortOrder.RecentDescending, AssetSortOrder.LevelAscending }, reported);
        }

        static SellaZo.Models.DB.Item Item(int categoryId, string assetType = "solvavo")
        {
            return new SellaZo.Models.DB.Item { CategoryId = categoryId, AssetType = assetType };
        }

        [Fact]
        public void ADressTakesOffDefaultBottomsButDefaultItemsWearTogether()
        {
            // The code's category ids: 1 a dress, 2 bottoms, 3 a top.
            var defaultBottoms = Item(2);
            var defaultTop = Item(3);
            var dress = Item(1);
            var defaults = new[] { defaultBottoms, defaultTop };

            Assert.True(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(dress, defaultBottoms, defaults));
            Assert.True(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(defaultTop, Item(3), defaults));
            Assert.False(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(defaultBottoms, defaultTop, defaults));
        }

        [Fact]
        public void JsonAssetsConflictOnlyWithinTheirCategory()
        {
            Assert.True(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(Item(16, "json"), Item(16)));
            Assert.False(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(Item(16, "json"), Item(18)));
        }

        /// <summary>The dress-up figure of a character, as the dress-up screen makes it in the dress-up camera.</summary>
        static DialogCharacter Figure(int characterId)
        {
            return GameController.Instance.CharacterService.CreateDialogCharacter(characterId, DialogCharacter.DialogPosition.Dressup);
        }

        static int[] Worn(UserDataService user, int characterId)
        {
            return user.GetUserCharacterWornItemList(user.GetUserCharacterByCharacterId(characterId)).Select(w => w.ItemId).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void ATopTriedOnReplacesTheDefaultTopKeepsTheDefaultTrousersAndSavingKeepsWhatIsWorn()
        {
            UserDataService user = QuestTests.Start().UserDataService;
            // Anna (character 1, the player's avatar) starts in her outfit: the blue shirt (101) and black trousers (103).
            Assert.Equal(new[] { 101, 103 }, Worn(user, 1));
            DialogCharacter figure = Figure(1);
            // Her default items, which dress up hands to every try-on.
            var defaults = user.GetItemListForCharacter(1).ToList();
            foreach (int itemId in Worn(user, 1))
                figure.EquipmentController.EquipItemChecked(user.GetItem(itemId), defaults, false);

            // The jacket (108, a top: upper body and outer layers) takes off the default shirt and
            // leaves the default trousers; the blouse (102, upper body) then takes the jacket off,
            // as upper body conflicts with outer.
            figure.EquipmentController.EquipItemChecked(user.GetItem(108), defaults, false);
            Assert.Equal(new[] { 103, 108 }, figure.EquipmentController.GetEquippedItems().Select(i => i.ItemId).OrderBy(i => i));
            figure.EquipmentController.EquipItemChecked(user.GetItem(102), defaults, false);
            Assert.Equal(new[] { 102, 103 }, figure.EquipmentController.GetEquippedItems().Select(i => i.ItemId).OrderBy(i => i));

            // Saved, the outfit is what she wears: the blouse and the trousers.
            user.SaveUserCharacterWornItems(user.GetUserCharacterByCharacterId(1), figure.EquipmentController.GetEquippedItems());
            Assert.Equal(new[] { 102, 103 }, Worn(user, 1));
        }

        [Fact]
        public void ALookBoughtWithCoinsIsTheUsersAndWornAfterTheSave()
        {
            UserDataService user = QuestTests.Start().UserDataService;
            EvdaFen.Diagnostics.StatisticsCollector.Instantiate(EvdaFen.ApplicationDetails.CurrentDetails);
            var screens = new QuestTests.Screens();
            Cirrious.CrossCore.Mvx.RegisterSingleton<Cirrious.MvvmCross.Views.IMvxViewDispatcher>(screens);
            // The main menu, which shows the unlock popup (the main menu itself is not made here).
            GameController.Instance.MainMenuViewModel = (MainMenuViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(MainMenuViewModel));
            var dressup = new DressupViewModel(user);
            YouCustomization shortHair = user.YouCustomizationDict.Values.Single(y => y.Name == "Short Hair");
            user.EarnCoin(500);
            int coins = user.UserData.UserCoin;
            Assert.False(user.HasUserUnlockItem(shortHair));

            bool? bought = null;
            dressup.UnlockOrBuy(shortHair, ok => bought = ok, TransactionPlace.DRESSUP);

            Assert.True(bought);
            Assert.Equal(coins - 100, user.UserData.UserCoin);
            Assert.True(user.HasUserUnlockItem(shortHair));
            Assert.Equal(typeof(UnlockPopupViewModel), screens.Shown.Last().ViewModelType);
            // The hair goes on the player's figure and the look is saved with the outfit.
            DialogCharacter figure = Figure(1);
            figure.EquipmentController.EquipItemChecked(user.GetItem(shortHair.GetItemId()), null, false);
            user.SaveUserCharacterWornItems(user.GetUserCharacterByCharacterId(1), figure.EquipmentController.GetEquippedItems());
            Assert.Contains(shortHair.GetItemId(), Worn(user, 1));
        }

        [Fact]
        public void AdviceAskedFromDressUpSendsTheOutfitPictureToTheServerEvenWithAnEmptyMessage()
        {
            if (!EvdaFen.Threading.UIThreadDispatcher.Instantiated)
                EvdaFen.Threading.UIThreadDispatcher.Instantiate();
            if (Object.FindObjectOfType<EvdaFen.Threading.UIThreadDispatcherRunner>() == null)
                new GameObject("Dispatcher").AddComponent<EvdaFen.Threading.UIThreadDispatcherRunner>();
            UserDataService user;
            DatabaseManager db;
            GameController game = ContestTests.Boot(out user, out db);
            // The main menu's parts that dress up uses: its advice dialog and the status bar (the menu itself is not made here).
            Cirrious.CrossCore.Mvx.RegisterSingleton(new StateService());
            Setup.PreRegisterSocialMediaService();
            game.OmgBundleUpdateService = new OmgBundleUpdateService();
            game.OmgBundleUpdateService.Init();
            game.MainMenuViewModel = (MainMenuViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(MainMenuViewModel));
            game.MainMenuViewModel.AskForAdvice = new AskForAdviceViewModel();
            new StatusBarViewModel(game.MainMenuViewModel).Init();
            // The player's club, whose chat the outfit is shared in, and a friend in the club listening to it.
            var clubs = Cirrious.CrossCore.Mvx.Resolve<ClubService>();
            clubs.MyClubInfo = new ClubInfo { ClubId = "club7", ClubDisplayName = "Tea Club" };
            clubs.ClubStatus = ClubStatus.YESCLUB;
            var chat = Cirrious.CrossCore.Mvx.Resolve<ChatService>();
            var friend = new ChatService();
            try
            {
                chat.Connect("dressup-player");
                friend.Connect("dressup-friend");
                var received = new List<ChatInfo>();
                WaitFor(() => chat.IsConnected && friend.IsConnected);
                friend.SubscribeChannel("club7", received.Add);
                WaitFor(() => friend.IsSubscribed("club7"));
                var dressup = new DressupViewModel(user);
                game.MainMenuViewModel.DressupViewModel = dressup;
                dressup.Init();
                dressup.OnEnter();
                AskForAdviceViewModel advice = dressup.AskForAdvice;
                Assert.Equal("Like this look?", advice.DefaultText);
                Assert.Equal("Share to Tea Club", advice.DefaultBtnText);

                int uploads = TestServer.Instance.WithState(() => TestServer.Instance.Uploads.Count);
                foreach (string message in new[] { "Like this look?", "" })
                {
                    // The snapshot taken for the share opens the dialog; sending uploads the picture and closes it.
                    dressup.SnapshotTex = new Texture2D(8, 8);
                    dressup.ShareSnapshotCommand.Execute(null);
                    Assert.True(advice.Enabled);
                    advice.SendAdviceCommand.Execute(message);
                    Assert.False(advice.Enabled);
                    Assert.Null(dressup.SnapshotTex);
                    Assert.Equal(message, advice.FinalText);
                }
                // Each picture reaches the server, and each message reaches the club's chat with the
                // picture's address as its outfit.
                WaitFor(() => received.Count == 2);
                Assert.Equal(uploads + 2, TestServer.Instance.WithState(() => TestServer.Instance.Uploads.Count));
                Assert.Equal(new[] { "", "Like this look?" }, received.Select(c => c.Message).OrderBy(m => m));
                Assert.All(received, c => Assert.Equal(ChatType.OUTFIT_MESSAGE, c.MessageType));
                Assert.All(received, c => Assert.StartsWith(TestServer.Instance.BaseUrl + "share/", c.OutfitList.Single()));
            }
            finally
            {
                friend.Disconnect();
                chat.Disconnect();
                clubs.ClubStatus = ClubStatus.DISCONNECTED;
                // The contest boot set the server's clock into the contest; it goes back.
                System.Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK", null);
            }
        }

        // Rules beside the jobs, on the shipped content.

        [Fact]
        public void LayerConflictsTakeOffTheItemOnTheLayerTheRecordNamesSecond()
        {
            UserDataService user = QuestTests.Start().UserDataService;
            Item trousers = user.GetItem(103), blouse = user.GetItem(102), jacket = user.GetItem(108), striped = user.GetItem(110);
            // The records (upper body, outer) and each layer against itself: a top on the upper body
            // conflicts with the jacket's outer layer and with another top; not with the trousers.
            Assert.True(IEquipmentControllerExtensions.IsItemConflictedFull(blouse, jacket));
            Assert.True(IEquipmentControllerExtensions.IsItemConflictedFull(striped, blouse));
            Assert.False(IEquipmentControllerExtensions.IsItemConflictedFull(striped, trousers));
        }

        [Fact]
        public void ItemsAboveTheLevelCostGemsByTheLevelGapAndLooksTheirOwnPrice()
        {
            UserDataService user = QuestTests.Start().UserDataService;
            bool gems;
            Assert.Equal(1, user.UserData.UserLevel);
            // One level short (the boots, level 2): ceil(200 / 60) = 4 gems above the base; two
            // levels short (the sneakers, level 3): ceil(400 / 60) = 7.
            int boots = user.GetUnlockItemCost(user.ProductList[4], out gems);
            Assert.True(gems);
            Assert.Equal(UserDataService.HideAssetLevel + 4, boots);
            Assert.Equal(UserDataService.HideAssetLevel + 7, user.GetUnlockItemCost(user.ProductList[5], out gems));
            // Looks at the player's level cost their coin price, or their gem price when they have one.
            Assert.Equal(100, user.GetUnlockItemCost(user.YouCustomizationDict.Values.Single(y => y.Name == "Short Hair"), out gems));
            Assert.False(gems);
            Assert.Equal(2, user.GetUnlockItemCost(user.YouCustomizationDict.Values.Single(y => y.Name == "Red Lipstick"), out gems));
            Assert.True(gems);
        }

        [Fact]
        public void TheFilterPanelOpenedFromDressUpShowsTheDressUpFilter()
        {
            UserDataService user = QuestTests.Start().UserDataService;
            var dressup = (DressupViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(DressupViewModel));
            dressup.FilterColorDict = new Dictionary<int, string> { { 3, "White" } };
            dressup.FilterFeatureDict = new Dictionary<int, string> { { 1, "Casual" }, { 2, "Formal" } };
            dressup.FilterCategoryList = new List<int>();
            dressup.FilterBrandList = new List<int>();
            GameController.Instance.MainMenuViewModel = (MainMenuViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(MainMenuViewModel));
            GameController.Instance.MainMenuViewModel.DressupViewModel = dressup;
            user.DressupFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);
            user.DressupFilterParm.featureIdDict.Add(2, "Formal");
            // Opened as the dress-up screen opens it (its position Dressup): the panel marks the
            // dress-up filter's feature and its Formal tag, which it lists first.
            var filter = new FilterViewModel();
            filter.Init(new FilterViewModel.Parameters { PositionType = FilterPosition.Dressup, ListType = FilterListType.Look });
            Assert.True(filter.Collection.Single(e => e.FilterDetail == "Feature").FilterEnabled);
            Assert.Equal(new[] { "Formal", "Casual" }, filter.SubElementCollection.Select(t => t.FilterName));
            Assert.True(filter.SubElementCollection[0].FilterEnabled);
        }

        [Fact]
        public void DressUpHidesPastDailyLooksSoEachShippedKindOfLookHasOneForSaleAnyDay()
        {
            UserDataService user = QuestTests.Start().UserDataService;
            EvdaFen.GameTime.StartGameServerTime = new System.DateTime(2026, 3, 1);
            // Short Hair is a daily look of Jan 5, which dress up's filter drops on other days.
            Assert.Contains(user.GetYouCustomizationListByCategory(16), y => y.Name == "Short Hair" && user.IsOutDatedDailyTItem(y));
            // Each kind of look (the categories only the player's look has: hair, make-up) has one sold every day.
            Assert.All(user.CategoryList.Values.Where(c => c.OnlyForYou), c =>
                Assert.Contains(user.GetYouCustomizationListByCategory(c.CategoryId), y => y.CoinCost > 0 && !user.IsOutDatedDailyTItem(y)));
        }
    }
}
