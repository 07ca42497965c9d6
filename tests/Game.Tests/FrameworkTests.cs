using System;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Unity.Views.Presenters;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using EvdaFen.Threading;
using UIKit;
using UnityEngine;
using Object = UnityEngine.Object;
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

        [Fact]
        public void ShownViewModelGetsItsViewMadeBoundShownAndClosedByThePresenter()
        {
            new GameObject("UIThreadDispatcher").AddComponent<UIThreadDispatcherRunner>();
            var setup = new FrameworkTestSetup();
            setup.Initialize();
            var dispatcher = Mvx.Resolve<IMvxViewDispatcher>();
            var presenter = setup.CreatedPresenter;

            dispatcher.ShowViewModel(new MvxViewModelRequest(typeof(GreetingViewModel), null, null, null));
            EngineHost.RunFrames(3);
            var greeting = Object.FindObjectOfType<GreetingView>();
            // Made from its (blank) prefab, bound once its view loaded, and shown as the root.
            Assert.Equal("Hello shop", greeting.Label.text);
            Assert.Same(greeting.ViewModel, presenter.GetVisibleViewModel());

            dispatcher.ShowViewModel(new MvxViewModelRequest(typeof(NoticeViewModel), null, null, null));
            EngineHost.RunFrames(30);
            var notice = Object.FindObjectOfType<NoticeView>();
            var noticeViewModel = notice.ViewModel;
            Assert.Same(noticeViewModel, presenter.GetVisibleViewModel());
            Assert.True(notice.gameObject.activeInHierarchy);

            // Its close button runs the view model's CloseCommand: the presenter takes the modal
            // down, the view goes and disposes the view model it was made for.
            Assert.True(NGUIHost.Click(notice.CloseButton.gameObject));
            EngineHost.RunFrames(30);
            Assert.Null(Object.FindObjectOfType<NoticeView>());
            Assert.True(noticeViewModel.IsDisposed);
            Assert.Same(greeting.ViewModel, presenter.GetVisibleViewModel());
        }
    }

    public class FrameworkTestApp : MvxApplication
    {
    }

    public class FrameworkTestSetup : EvdaFen.MvvmCross.Unity.Platform.BaseSetup
    {
        public BaseViewPresenter CreatedPresenter;

        public FrameworkTestSetup() : base(null)
        {
        }

        protected override IMvxApplication CreateApp()
        {
            return new FrameworkTestApp();
        }

        protected override IMvxUnityViewPresenter CreatePresenter()
        {
            CreatedPresenter = new BaseViewPresenter(ApplicationDelegate);
            return CreatedPresenter;
        }
    }

    public class GreetingViewModel : EvdaFen.MvvmCross.ViewModels.BaseViewModel
    {
        public string Greeting { get { return "Hello shop"; } }
    }

    [MvxUnityView("Views/UI/GreetingView")]
    public class GreetingView : BaseViewController<GreetingViewModel>
    {
        public UILabel Label;

        protected override void ViewDidLoad()
        {
            base.ViewDidLoad();
            var set = this.CreateBindingSet<GreetingView, GreetingViewModel>();
            set.Bind(Label).To(vm => vm.Greeting);
            set.Apply();
        }
    }

    public class NoticeViewModel : EvdaFen.MvvmCross.ViewModels.BaseViewModel
    {
        public bool IsDisposed;

        protected override void Dispose(bool disposing)
        {
            IsDisposed = true;
            base.Dispose(disposing);
        }
    }

    [MvxUnityView("Views/UI/NoticeView")]
    public class NoticeView : BaseViewController<NoticeViewModel>, IMvxModalUnityView
    {
        public UIButton CloseButton;

        protected override void ViewDidLoad()
        {
            base.ViewDidLoad();
            var set = this.CreateBindingSet<NoticeView, NoticeViewModel>();
            set.Bind(CloseButton).To(vm => vm.CloseCommand);
            set.Apply();
        }
    }
}
