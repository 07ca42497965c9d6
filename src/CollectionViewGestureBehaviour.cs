using UIKit;

/// <summary>
/// Turns the gestures that a collection view's owner receives into actions on its collection view;
/// each gesture does nothing unless a mode's behaviour overrides it.
/// </summary>
public abstract class CollectionViewGestureBehaviour
{
    public CollectionViewGestureBehaviour(UICollectionView collectionView)
    {
        CollectionView = collectionView;
    }

    public UICollectionView CollectionView { get; private set; }

    public virtual void OnCameraTap(Gesture gesture)
    {
    }

    public virtual void OnFingerTap(TapGesture gesture)
    {
    }

    public virtual void OnFingerDrag(DragGesture gesture)
    {
    }

    public virtual void OnFingerLongPress(LongPressGesture gesture)
    {
    }

    public virtual void OnFingerHoldPress(HoldPressGesture gesture)
    {
    }
}
