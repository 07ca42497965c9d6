/*
 * Sort button that cycles through sort directions on click and reports each new direction to a
 * callback. It sets the arrow sprite to match, and resets to None when its toggle is switched off.
 */
using UnityEngine;
using System;

public enum SortOrder{
	None,
	Ascending,
	Descending,
}

[RequireComponent(typeof(UIButton))]
[RequireComponent(typeof(UIToggle))]
public class SortButton : MonoBehaviour {
	
	public SortType SortType;
	private UIToggle _toggle;
	private UIButton _button;
    public UISprite DownArrow;
	public Action<SortType,SortOrder> OnSelectCallback{get;set;}

	public void Start () {
		_button=GetComponent<UIButton>();
		_toggle =GetComponent<UIToggle> ();
	}


    SortOrder _sortOrder;
	public SortOrder SortOrder {
		get {
			return _sortOrder;
		}
		set {
			_sortOrder = value;

            if (DownArrow != null)
            {
                switch (_sortOrder)
                {
                    case SortOrder.None:
                        DownArrow.gameObject.SetActive(false);
                        break;
                    case SortOrder.Ascending:
                        DownArrow.gameObject.SetActive(true);
                        // Ascending shows the arrow unflipped and Descending shows it flipped
                        // vertically. None hides it. With no DownArrow, only the value is stored.
                        DownArrow.flip = UIBasicSprite.Flip.Nothing;
                        break;
                    case SortOrder.Descending:
                        DownArrow.gameObject.SetActive(true);
                        DownArrow.flip = UIBasicSprite.Flip.Vertically;
                        break;
                }
            }

		}
	}

	public void OnClick(){

		// Clicking never returns the button to None; a click from None gives Ascending, and later
		// clicks alternate between Descending and Ascending. Only OnValueChange with the toggle
		// off resets the button to None.
		switch (this.SortOrder) {
		case SortOrder.None:
			this.SortOrder=SortOrder.Ascending;
			break;
		case SortOrder.Ascending:
			this.SortOrder=SortOrder.Descending;
			break;
		case SortOrder.Descending:
			this.SortOrder=SortOrder.Ascending;
			break;
		}
		if (OnSelectCallback!=null) {
			// The callback runs after the state has changed, so it receives the new direction.
			OnSelectCallback(this.SortType,this.SortOrder);
		}
		
	}

	public void OnValueChange(){
		// _toggle is assigned in Start, so this handler relies on Start having run first.
		if (_toggle.value == false) {
			this.SortOrder=SortOrder.None;
		}
		
	}

}
