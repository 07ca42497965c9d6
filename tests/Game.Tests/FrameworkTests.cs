/*
 * Exercises the engine-hosted MVVM layer: a collection view fed by an observable list, the game's
 * presenter showing and closing a tip popup, and a scene-held view controller bound without the
 * presenter. Both the constructor and Dispose reset the engine, so every test starts and ends with
 * an empty scene and container. The popup tests first call StartGameSetup, which points storage at
 * a fresh temp directory, adds the UI thread dispatcher and runs FrameworkTestSetup's
 * initialization. Work that needs frames is driven by RunUntil or EngineHost.RunFrames, not by
 * real time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Unity;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Unity.Views.Presenters;
using EvdaFen.MvvmCross.Unity.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using EvdaFen.IO;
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
            // xUnit makes a new instance per test, so this reset runs before each one and clears
            // objects and registrations an earlier test left behind.
            EngineHost.Reset();
        }

        public void Dispose()
        {
            // Resetting again after the test leaves an empty engine for whatever runs next in the
            // collection.
            EngineHost.Reset();
        }

        /// <summary>A list's source that counts the selections its collection view reports to it.</summary>
        class CountingSource : MvxCollectionViewSource
        {
            /// <summary>
            /// Public so the test can read it after a tap; ItemSelected raises it by one per call.
            /// </summary>
            public int Selections;

            public CountingSource(UICollectionView collectionView) : base(collectionView)
            {
            }

            public override void ItemSelected(UICollectionView collectionView, IndexPath indexPath)
            {
                // The count is taken before the base call, and the base call still runs, because
                // the test also expects the base behaviour that sets SelectedItem.
                Selections++;
                base.ItemSelected(collectionView, indexPath);
            }
        }

        [Fact]
        public void CollectionViewShowsOneCellPerItemRefillsWhenTheListChangesAndReportsATapOnce()
        {
            var template = new GameObject("ItemCell");
            template.AddComponent<MvxCollectionViewCell>();
            var collectionView = new GameObject("List").AddComponent<UICollectionView>();
            // Set before the source and its items are attached, because cells for the first fill
            // are made from this template.
            collectionView.CellPrefab = template.GetComponent<UICollectionViewCell>();

            var items = new ObservableCollection<string> { "coat", "hat", "shoes" };
            var source = new CountingSource(collectionView);
            collectionView.Source = source;
            // Assigning ItemsSource after the source is on the view fills it: one cell per item,
            // in list order.
            source.ItemsSource = items;

            Assert.Equal(new[] { "coat", "hat", "shoes" }, Contexts(collectionView));

            // A tapped cell's item becomes the selected item; the list hears of the tap once.
            collectionView.SelectItem(new IndexPath { Index = 1, Row = 1 }, true, Vector2.zero, true);
            // Index 1 of ["coat", "hat", "shoes"] is "hat".
            Assert.Equal("hat", source.SelectedItem);
            // Exactly one: the override and the base selection together must report the tap only
            // once.
            Assert.Equal(1, source.Selections);

            items.Add("scarf");
            items.RemoveAt(0);
            // Adding "scarf" gives coat, hat, shoes, scarf; removing index 0 drops "coat", so the
            // cells must follow both changes.
            Assert.Equal(new[] { "hat", "shoes", "scarf" }, Contexts(collectionView));

            items.Clear();
            Assert.Empty(collectionView.ChildList);
        }

        static string[] Contexts(UICollectionView collectionView)
        {
            // Reads each cell's bound DataContext in child order; the cast assumes string items,
            // as every list in these tests holds.
            return collectionView.ChildList.Select(cell => (string)cell.GetComponent<MvxCollectionViewCell>().DataContext).ToArray();
        }

        /// <summary>The game's Setup with the MVVM part only (its services and server calls stay out):
        /// the views container, dispatcher, presenter and target bindings are the game's own.</summary>
        static BaseViewPresenter StartGameSetup()
        {
            // A GUID in "N" format gives 32 hex digits, so each call gets its own data directory.
            string data = Path.Combine(Path.GetTempPath(), "framework-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            // Called after the variable is set, so the storage paths it builds can use the new
            // directory.
            StoragePath.Instantiate();
            new GameObject("UIThreadDispatcher").AddComponent<UIThreadDispatcherRunner>();
            var appDelegate = new GameObject("AppDelegate");
            // In Unity a component added to an inactive object does not get Awake or Start, so the
            // AppDelegate exists only for the setup to hold.
            appDelegate.SetActive(false);
            var setup = new FrameworkTestSetup(appDelegate.AddComponent<AppDelegate>());
            setup.Initialize();
            // ShownBy is the presenter the setup just made, already cast to the game's type.
            return setup.ShownBy;
        }

        static void RunUntil(Func<bool> done)
        {
            // At most 300 frames of 1/30 s, ten simulated seconds; the condition is checked before
            // each frame. On timeout the loop just ends and the caller's assertions fail.
            for (int frame = 0; frame < 300 && !done(); frame++)
            {
                EngineHost.RunFrame(1f / 30f);
                // The 5 ms sleep gives work on other threads time to move on between frames.
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void TheGamesTipPopupIsMadeBoundShownAndClosedByTheGamesPresenter()
        {
            var presenter = StartGameSetup();
            string image = "Images/2x/contest_tip.png";
            string file = StoragePath.Instance.GetStreamingAssetsPath(image);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // An 8 by 4 blank texture saved as PNG at the path the view model will load; its width
            // of 8 is asserted later.
            File.WriteAllBytes(file, new Texture2D(8, 4).EncodeToPNG());

            // As the main menu shows it: the tip's parameters, and the caller's callback for its close.
            var parameters = new MvxBundle();
            parameters.Write(new ContestTipViewModel.Parameters { Title = "Spring Gala", TipImagePath = image });
            object closed = null;
            // The callback ignores its argument and only records that it ran.
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(ContestTipViewModel), parameters, null, new MvxRequestedBy { CallBack = a => closed = "closed" }));
            ContestTipView tip = null;
            // The assignment inside the condition leaves tip pointing at the found view once both
            // the view and its loaded texture exist.
            RunUntil(() => (tip = Object.FindObjectOfType<ContestTipView>()) != null && tip.TipImage.mainTexture != null);
            // Thirty more frames let the binding finish after the view first appears.
            EngineHost.RunFrames(30);

            // Made from its (blank) prefab, bound: the title label, and the image it names loaded into the texture.
            Assert.Equal("Spring Gala", tip.Title.text);
            Assert.Equal(8, tip.TipImage.mainTexture.width);
            // Same instance: the presenter reports the bound view model as the one on screen.
            Assert.Same(tip.ViewModel, presenter.GetVisibleViewModel());
            Assert.True(tip.gameObject.activeInHierarchy);

            // Its close button closes the view model: the presenter takes the modal down, the view goes
            // and disposes the view model, which answers its caller.
            Assert.True(NGUIHost.Click(tip.CloseButton.gameObject));
            EngineHost.RunFrames(30);
            Assert.Null(Object.FindObjectOfType<ContestTipView>());
            Assert.Equal("closed", closed);
            Assert.Null(presenter.GetVisibleViewModel());
        }

        [Fact]
        public void AViewControllerHeldOutsideThePresenterTakesItsViewModelFromItsOwner()
        {
            StartGameSetup();
            var errors = new List<string>();
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
            Application.logMessageReceived += log;
            try
            {
                // As the scene holds the advice dialog for the main menu, which binds its data context.
                new GameObject("GameController").AddComponent<GameController>();
                var advice = (GameObject)Object.Instantiate(Resources.Load("AskForAdviceView"));
                EngineHost.RunFrames(3);
                Assert.Empty(errors);

                var view = advice.GetComponent<AskForAdviceView>();
                view.DataContext = new AskForAdviceViewModel { DefaultTitle = "ASK A FRIEND" };
                Assert.Equal("ASK A FRIEND", view.Title.text);
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
        }
    }

    /// <summary>
    /// Runs the game's Setup with the app delegate it is given, showing views only from the game's
    /// assembly and registering just the Unity bindings and user interaction at the last stage, and
    /// exposes the presenter Setup made as ShownBy.
    /// </summary>
    public class FrameworkTestSetup : Setup
    {
        public FrameworkTestSetup(AppDelegate appDelegate) : base(appDelegate)
        {
        }

        public BaseViewPresenter ShownBy
        {
            // Throws InvalidCastException if Setup's presenter is not a BaseViewPresenter.
            get { return (BaseViewPresenter)Presenter; }
        }

        protected override System.Reflection.Assembly[] GetViewAssemblies()
        {
            // View types are looked up only in the assembly that holds Setup.
            return new[] { typeof(Setup).Assembly };
        }

        /// <summary>
        /// Overridden empty, so nothing Setup does at this stage runs.
        /// </summary>
        protected override void InitializeFirstChance()
        {
        }

        protected override void InitializeLastChance()
        {
            // Builds the Unity binding registrations from the setup's own target factories and
            // binding names, then registers the user interaction service the views resolve.
            new MvxUnityBindingBuilder(FillTargetFactories, FillBindingNames).DoRegistration();
            Mvx.RegisterSingleton<Cirrious.MvvmCross.Plugins.UserInteraction.IMvxUserInteraction>(new MvxUnityUserInteraction());
        }
    }
}
