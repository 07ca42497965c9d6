// Event links that the engine keeps in prefabs (an object's event calling a method of another):
// here a part of the prefab makes them when the object wakes.
//
// The furniture view prefab's links: its art loader's end
// (loaded or failed) and its grid controller's changes of intersection, place and turn go to the
// furniture view (its set-up, its view model and the squares it occupies); a finger dragging it
// moves its grid controller to the floor point under the finger.
using UnityEngine;

namespace Player
{
    public class FurnitureViewEvents : MonoBehaviour
    {
        void Awake()
        {
            var view = GetComponent<FurnitureView>();
            var grid = view.GridController;
            grid.IsIntersectChanged.AddListener(view.UpdateViewModelIsIntersect);
            grid.PositionChanged.AddListener(view.UpdateOccupiedOnPositionChanged);
            grid.PositionChanged.AddListener(view.UpdateViewModelPosition);
            grid.RotationChanged.AddListener(view.UpdateOccupiedOnRotationChanged);
            grid.RotationChanged.AddListener(view.UpdateViewModelRotation);
            grid.FingerDragged.AddListener(grid.OnFingerDragged);
        }
    }

    /// <summary>A group toggle of the decorate screen or a tab of the order screen: its change tells the screen's groups which toggle it is.</summary>
    public class AssetGroupToggle : MonoBehaviour
    {
        void Awake()
        {
            var toggle = GetComponent<UIToggle>();
            EventDelegate.Add(toggle.onChange, () => GetComponentInParent<AssetGroups>().OnTapSelected(null, gameObject, toggle.value));
        }
    }

    /// <summary>The info button's toggle of the order view or of its design popup: its change shows or hides that view's tag info.</summary>
    public class InfoButtonToggle : MonoBehaviour
    {
        void Awake()
        {
            var toggle = GetComponent<UIToggle>();
            var popup = GetComponentInParent<DesignPopupView>();
            System.Action<bool> clicked = popup != null ? popup.OnInfoButtonClicked : GetComponentInParent<OrderView>().OnInfoButtonClicked;
            EventDelegate.Add(toggle.onChange, () => clicked(toggle.value));
        }
    }

    /// <summary>
    /// A sort button's toggle: its changes tell the button (turned off, it forgets its order); from
    /// when both have started (the toggle reports its first value on its start, before the button has its toggle).
    /// </summary>
    public class SortButtonToggle : MonoBehaviour
    {
        void Start()
        {
            EventDelegate.Add(GetComponent<UIToggle>().onChange, GetComponent<SortButton>().OnValueChange);
        }
    }
}
