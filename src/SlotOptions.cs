/*
 * Shows or hides a slot's movable options and close button together through IsShow. The other
 * buttons stay visible throughout.
 */
using UnityEngine;

public class SlotOptions : MonoBehaviour
{
	public UIButton RushButton;
	public UIButton SpeedButton;
	public UIButton RemoveButton;
	public UIButton CloseButton;
	public GameObject MoveableOptions;
	public UILabel RushCostLabel;
	public UIGrid ButtonGrid;

    private bool _IsShow;
    public bool IsShow
    {
        get
        {
            return _IsShow;
        }
        set
        {
            // Assigning the current value does nothing, so Show and Hide run only on a real
            // change.
            if (_IsShow == value)
            {
                return;
            }

            _IsShow = value;

            if(_IsShow)
            {
                Show();
            }else
            {
                Hide();
            }
        }
    }

    public void Start()
    {
		// Hidden at start to match _IsShow's default of false, so the first assignment of true
		// does call Show.
		MoveableOptions.gameObject.SetActive (false);
        CloseButton.gameObject.SetActive(false);

    }
    void Show()
    {
 	MoveableOptions.gameObject.SetActive (true);
        CloseButton.gameObject.SetActive(true);
    }
    void Hide()
    {
 	MoveableOptions.gameObject.SetActive (false);
        CloseButton.gameObject.SetActive(false);
    }
}
