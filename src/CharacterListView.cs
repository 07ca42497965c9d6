/*
 * Binds the character collection view to CharacterListViewModel and clears the selection when the
 * camera is tapped away from a character. ViewDidLoad installs a CharacterListViewSource and binds
 * its items and selected item to the view model's List and SelectedItem. It also subscribes to the
 * camera singleton's Tap event, which Dispose removes.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using EvdaFen.Solvavo;
using EvdaFen.Simulation;
using DG.Tweening;
using UnityEngine;
using UIKit;

[MvxUnityView("Views/World/Characters/CharacterListView")]
public class CharacterListView : BaseCollectionViewController<CharacterListViewModel>
{
    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        var set = this.CreateBindingSet<CharacterListView, CharacterListViewModel>();
        var source = new CharacterListViewSource(CollectionView);
        CollectionView.Source = source;
        set.Bind(source).For(x => x.ItemsSource).To(vm => vm.List);
        set.Bind(source).For(x => x.SelectedItem).To(vm => vm.SelectedItem);
        set.Apply();
        // The singleton holds this handler, and with it the view, until Dispose unsubscribes.
        CameraController.Instance.Tap += OnCameraTap;
    }

    protected override void Dispose(bool disposing)
    {
        // Unity's bool conversion is false once the camera controller is destroyed, so teardown
        // skips the unsubscribe then.
        if (disposing && CameraController.Instance) {
            CameraController.Instance.Tap -= OnCameraTap;
        }
        base.Dispose(disposing);
    }

    private void OnCameraTap(Gesture gesture)
    {
        // Only finished taps count. A tap on anything under a CharacterView leaves the selection
        // alone, while a tap on empty space or any other object deselects every selected item with
        // animation.
        if (gesture.State == GestureRecognitionState.Ended) {
            GameObject selection = gesture.Selection;
            if (selection != null) {
                CharacterView characterView = selection.GetComponentInParent<CharacterView>();
                if (characterView != null) {
                    return;
                }
            }
            foreach (IndexPath indexPath in CollectionView.IndexPathsForSelectedItems)
                CollectionView.DeselectItem(indexPath, true, true);
        }
    }

    private void OnFingerTap(TapGesture gesture)
    {
        // Taps on objects with no CharacterView parent are ignored. A finished tap selects the
        // cell of the tapped character.
        GameObject selection = gesture.Selection;
        if (selection == null) {
            return;
        }
        var characterView = selection.GetComponentInParent<CharacterView>();
        if (characterView == null) {
            return;
        }
        if (gesture.State == GestureRecognitionState.Ended) {
            CollectionView.SelectItem(CollectionView.IndexPathForCell(characterView), true, Vector2.zero, true);
        }
    }

    private void OnFingerDrag(DragGesture gesture)
    {
    }

    private void OnFingerLongPress(LongPressGesture gesture)
    {
    }

    private void OnFingerHoldPress(HoldPressGesture gesture)
    {
    }
}
