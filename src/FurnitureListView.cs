/*
 * Collection view for furniture whose behaviour depends on the view model's Mode. Each mode change
 * installs a matching delegate and gesture behaviour and allows multiple selection only in Stock
 * mode. It also applies side effects: showing or hiding characters, or preselecting empty
 * furniture. The camera tap and finger gestures are passed to the current behaviour only while
 * FurnitureService allows furniture selection.
 */
using System.Linq;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using UIKit;
using EvdaFen.Solvavo;
using EvdaFen.Simulation;
using UnityEngine;

[MvxUnityView("Views/World/Furnitures/FurnitureListView")]
public class FurnitureListView : BaseCollectionViewController<FurnitureListViewModel>
{
    //  Core  ==================================================
    public CollectionViewGestureBehaviour GestureBehaviour { get; set; }

    private void OnCameraTap(Gesture gesture)
    {
        if (GameController.Instance.FurnitureService.CanSelectFurniture) {
            GestureBehaviour.OnCameraTap(gesture);
        }
    }

    private void OnFingerTap(TapGesture gesture)
    {
        if (GameController.Instance.FurnitureService.CanSelectFurniture) {
            GestureBehaviour.OnFingerTap(gesture);
        }
    }

    private void OnFingerDrag(DragGesture gesture)
    {
        if (GameController.Instance.FurnitureService.CanSelectFurniture) {
            GestureBehaviour.OnFingerDrag(gesture);
        }
    }

    private void OnFingerLongPress(LongPressGesture gesture)
    {
        if (GameController.Instance.FurnitureService.CanSelectFurniture) {
            GestureBehaviour.OnFingerLongPress(gesture);
        }
    }

    private void OnFingerHoldPress(HoldPressGesture gesture)
    {
        if (GameController.Instance.FurnitureService.CanSelectFurniture) {
            GestureBehaviour.OnFingerHoldPress(gesture);
        }
    }

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        var set = this.CreateBindingSet<FurnitureListView, FurnitureListViewModel>();
        // A plain source is used here; the mode-specific behaviour lives in the delegate that
        // OnChangeMode sets.
        var source = new MvxCollectionViewSource(CollectionView);
        CollectionView.Source = source;
        set.Bind(source).For(x => x.ItemsSource).To(vm => vm.List);
        set.Bind(source).For(x => x.SelectedItem).To(vm => vm.SelectedItem);
        set.Apply();

        // The weak subscription is disposed with the view. Calling OnChangeMode once applies the
        // initial mode, which also gives GestureBehaviour its first value.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.Mode, OnChangeMode));
        OnChangeMode();
        CameraController.Instance.Tap += OnCameraTap;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && CameraController.Instance) {
            CameraController.Instance.Tap -= OnCameraTap;
        }
        base.Dispose(disposing);
    }

    private void OnChangeMode(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        // The delegate wraps CollectionView.Source, so the source has to be set before the first
        // mode change.
        CollectionView.Delegate = CreateDelegate(ViewModel.Mode, CollectionView);
        GestureBehaviour = CreateGestureBehaviour(ViewModel.Mode, CollectionView);
        CollectionView.AllowsMultipleSelection = ViewModel.Mode == FurnitureCollectionViewMode.Stock;
        switch (ViewModel.Mode) {
            case FurnitureCollectionViewMode.Normal:
                // Normal shows characters unless the decorate tab is open, and Move hides them.
                // Build has no case here, so character visibility stays as it was.
                if (!GameController.Instance.IsDecorateTabOpen) {
                    GameController.Instance.CharacterService.ShowCharacters(true);
                }
                break;
            case FurnitureCollectionViewMode.Move:
                GameController.Instance.CharacterService.HideCharacters();
                break;
            case FurnitureCollectionViewMode.Stock:
                // Stock preselects, with animation, every cell whose FurnitureNew is in
                // EmptyFurnitures.
                foreach (var g in CollectionView.ChildList) {
                    var furnitureView = g.GetComponent<FurnitureView>();
                    if (ViewModel.EmptyFurnitures.Contains(furnitureView.FurnitureNew)) {
                        CollectionView.SelectItem(CollectionView.IndexPathForCell(furnitureView), true, Vector2.one, true);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Both factories cover the same four modes. Any other value throws ArgumentException for
    /// "mode", which propagates out of OnChangeMode.
    /// </summary>
    public IUICollectionViewDelegate CreateDelegate(FurnitureCollectionViewMode mode, UICollectionView collectionView)
    {
        switch (mode) {
            case FurnitureCollectionViewMode.Normal:
                return new NormalModeViewDelegate(collectionView.Source);
            case FurnitureCollectionViewMode.Move:
                return new MoveModeViewDelegate(collectionView.Source);
            case FurnitureCollectionViewMode.Build:
                return new BuildModeViewDelegate(collectionView.Source);
            case FurnitureCollectionViewMode.Stock:
                return new StockModeViewDelegate(collectionView.Source);
            default:
                throw new System.ArgumentException(string.Format("Unsupported mode {0}", mode), "mode");
        }
    }

    public CollectionViewGestureBehaviour CreateGestureBehaviour(FurnitureCollectionViewMode mode, UICollectionView collectionView)
    {
        switch (mode) {
            case FurnitureCollectionViewMode.Normal:
                return new NormalModeGestureBehaviour(collectionView);
            case FurnitureCollectionViewMode.Move:
                return new MoveModeGestureBehaviour(collectionView);
            case FurnitureCollectionViewMode.Build:
                return new BuildModeGestureBehaviour(collectionView);
            case FurnitureCollectionViewMode.Stock:
                return new StockModeGestureBehaviour(collectionView);
            default:
                throw new System.ArgumentException(string.Format("Unsupported mode {0}", mode), "mode");
        }
    }
}
