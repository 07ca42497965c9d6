using System.Collections.Generic;
using UnityEngine;
using Xunit;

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
        public void AnOptionalTopTakesOffDefaultBottomsButDefaultItemsWearTogether()
        {
            var defaultBottoms = Item(2);
            var defaultShoes = Item(3);
            var top = Item(1);
            var defaults = new[] { defaultBottoms, defaultShoes };

            Assert.True(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(top, defaultBottoms, defaults));
            Assert.True(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(defaultShoes, Item(3), defaults));
            Assert.False(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(defaultBottoms, defaultShoes, defaults));
        }

        [Fact]
        public void JsonAssetsConflictOnlyWithinTheirCategory()
        {
            Assert.True(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(Item(10, "json"), Item(10)));
            Assert.False(SellaZo.Services.IEquipmentControllerExtensions.IsItemConflictedFull(Item(10, "json"), Item(11)));
        }
    }
}
