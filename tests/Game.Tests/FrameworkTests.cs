using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Unity.Views.Presenters;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using UIKit;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Uses the engine and the MVVM container, both static: runs alone.
    [CollectionDefinition("Framework", DisableParallelization = true)]
    public class FrameworkCollection
    {
    }

    [Collection("Framework")]
    public class FrameworkTests : IDisposable
    {
        public FrameworkTests()
        {
            EngineHost.Reset();
        }

        public void Dispose()
        {
            EngineHost.Reset();
        }

        [Fact]
        public void CollectionViewShowsOneCellPerItemAndRefillsWhenTheListChanges()
        {
            var template = new GameObject("ItemCell");
            template.AddComponent<MvxCollectionViewCell>();
            var collectionView = new GameObject("List").AddComponent<UICollectionView>();
            collectionView.CellPrefab = template.GetComponent<UICollectionViewCell>();

            var items = new ObservableCollection<string> { "coat", "hat", "shoes" };
            var source = new MvxCollectionViewSource(collectionView);
            collectionView.Source = source;
            source.ItemsSource = items;

            Assert.Equal(new[] { "coat", "hat", "shoes" }, Contexts(collectionView));

            items.Add("scarf");
            items.RemoveAt(0);
            Assert.Equal(new[] { "hat", "shoes", "scarf" }, Contexts(collectionView));

            items.Clear();
            Assert.Empty(collectionView.ChildList);
        }

        static string[] Contexts(UICollectionView collectionView)
        {
            return collectionView.ChildList.Select(cell => (string)cell.GetComponent<MvxCollectionViewCell>().DataContext).ToArray();
        }
    }
}
