/*
 * Slides a side menu container between two anchor x positions and switches between brand and
 * category collection panels when their toggles are tapped. Show and Hide move UIContainer to
 * LeftAnchor's or RightAnchor's x, either tweened over half a second or at once, and hide the
 * expand button while the menu is open. OnTapSelected is the toggle entry point: it activates the
 * matching panel, raises OnPanelSelected, and recolours the labels of every toggle in the tapped
 * toggle's group.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UIKit;

public class AssetGroups : MonoBehaviour
{
    public UICollectionView CategoryCollectionView;
    public UICollectionView BrandCollectionView;
    public UIPanel StartPanel;
    public UIButton ExpandButton;
    public UIWidget UIContainer;
    public UIWidget LeftAnchor;
    public UIWidget RightAnchor;

    /// <summary>
    /// Raised with the tapped toggle object; the label recolouring in OnTapSelected runs only when
    /// this has a subscriber.
    /// </summary>
    public Action<GameObject> OnPanelSelected;

    public Color InactiveColor = Color.gray;
    public Color ActiveColor = Color.white;

    /// <summary>
    /// Declared but not read or written by the methods here.
    /// </summary>
    GameObject SelectedPanel;

    public void Show(bool animate = true)
    {
        // Only x changes, so the container keeps its current y and z.
        var targetPos = UIContainer.transform.localPosition;
        targetPos.x = LeftAnchor.transform.localPosition.x;
        if (animate)
        {
            DOTween.To(() => UIContainer.transform.localPosition, x => UIContainer.transform.localPosition = x, targetPos, 0.5f);
        }
        else
        {
            UIContainer.transform.localPosition = targetPos;
        }
        // The expand button is hidden while the menu is open and shown again by Hide, so only one
        // control is visible at a time.
        ExpandButton.gameObject.SetActive(false);
    }
    
    public void Hide(bool animate = true)
    {
        var targetPos = UIContainer.transform.localPosition;
        targetPos.x = RightAnchor.transform.localPosition.x;
        if (animate)
        {
            DOTween.To(() => UIContainer.transform.localPosition, x => UIContainer.transform.localPosition = x, targetPos, 0.5f);
        }
        else
        {
            UIContainer.transform.localPosition = targetPos;
        }
        ExpandButton.gameObject.SetActive(true);
    }

    public void ShowOrHidePanel(GameObject panel, bool value)
    {
        if (value)
        {
            _showPanel(panel);
        }
        else
        {
            _hidePanel(panel);
        }
    }

    /// <summary>
    /// Does nothing when value is false, so a toggle being switched off leaves panels and colours
    /// as they are.
    /// </summary>
    public void OnTapSelected(GameObject targetPanel, GameObject self, bool value)
    {
        if (value)
        {
            _OnPanelSelected(self);
            if (OnPanelSelected != null)
            {
                // If self has no UIToggle, uiToggle stays null and no label in UIToggle.list is
                // recoloured, though the event still fires.
                UIToggle uiToggle = self.GetComponent<UIToggle>();
                OnPanelSelected.Invoke(self);
                // Walks every toggle in UIToggle.list, so toggles in other groups are skipped and
                // keep their colours.
                foreach (var u in UIToggle.list)
                {
                    if (uiToggle != null && u.group == uiToggle.group)
                    {
                        if (u.gameObject != self)
                        {
                            SetLabelColor(u.gameObject, InactiveColor);
                        }
                        else
                        {
                            SetLabelColor(self, ActiveColor);
                        }
                    }
                }
            }
        }

    }

    void SetLabelColor(GameObject go, Color color)
    {
        var labels = go.GetComponentsInChildren<UILabel>(true);
        // With no UILabel children the array is empty and nothing changes.
        if (labels != null && labels.Length > 0)
        {
            foreach (var l in labels)
            {
                l.color = color;
            }
        }
    }

    /// <summary>
    /// Only the exact name "ToggleBrand" selects the brand view; any other name, such as a category
    /// toggle, shows the category view. The parent objects are toggled rather than the collection
    /// views.
    /// </summary>
    void _OnPanelSelected(GameObject self)
    {
        if (self.name == "ToggleBrand")
        {
            _showPanel(BrandCollectionView.gameObject.transform.parent.gameObject);
            _hidePanel(CategoryCollectionView.gameObject.transform.parent.gameObject);
        }
        else
        {
            _showPanel(CategoryCollectionView.gameObject.transform.parent.gameObject);
            _hidePanel(BrandCollectionView.gameObject.transform.parent.gameObject);
        }
    }
    
    void _showPanel(GameObject panel)
    {
        panel.SetActive(true);
    }

    void _hidePanel(GameObject panel)
    {
        panel.SetActive(false);
    }
    
}
