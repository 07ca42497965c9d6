/*
 * Collection view source for characters that manages world-overlay views. While a cell is
 * displayed, a staff member gets a type popover and a customer gets an action popover, and the
 * selected customer gets an info view. Views are instantiated from Resources under the overlay
 * camera and destroyed when their cell stops displaying or the selection clears. Selecting a
 * customer runs its action when allowed and otherwise opens the info view; selecting staff
 * switches to a dress-up state through StateService.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Unity.Views;
using EvdaFen.Solvavo;
using DG.Tweening;
using UIKit;
using UnityEngine;

public class CharacterListViewSource : MvxCollectionViewSource
{
    protected Camera WorldOverlayCamera;
    private CharacterTypePopover characterTypePopover;
    private Dictionary<CharacterView, CharacterTypePopover> characterTypePopovers = new Dictionary<CharacterView, CharacterTypePopover>();
    private CharacterActionPopover characterActionPopover;
    private CharacterInfoView CurrentInfoView;

    public CharacterListViewSource(UICollectionView collectionView) : base(collectionView)
    {
        // A GameObject tagged WorldOverlayCamera must exist at construction; otherwise
        // FindGameObjectWithTag returns null and the GetComponent call throws.
        WorldOverlayCamera = GameObject.FindGameObjectWithTag("WorldOverlayCamera").GetComponent<Camera>();
    }

    protected T SpawnView<T>() where T : BaseView
    {
        // The prefab path comes from the type name, e.g. T = CharacterInfoView loads
        // "Views/WorldOverlay/CharacterInfoView".
        var go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Views/WorldOverlay/" + typeof(T).Name));
        go.transform.parent = WorldOverlayCamera.transform;
        go.transform.localPosition = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        // Returns null if the spawned object has no T component.
        return go.GetComponent<T>();
    }

    protected void DespawnView(GameObject go)
    {
        GameObject.Destroy(go);
    }

    public override void WillDisplayCell (UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath)
    {
        base.WillDisplayCell(collectionView, cell, indexPath);
        var characterView = (CharacterView) cell;
        // Staff get a type popover, kept in characterTypePopovers, and customers an action popover,
        // stored on the cell; each is removed when the cell goes away.
        if (characterView.Character.IsStaff()) {
            characterTypePopover = SpawnView<CharacterTypePopover>();
            // The field holds only the latest popover; the dictionary, keyed by cell, is what lets
            // CellDisplayingEnded find each cell's popover.
            characterTypePopovers[characterView] = characterTypePopover;
            // Each popover follows the cell's BoundsTop anchor with zero offset and shares the
            // cell's view model as its data context.
            characterTypePopover.Follow.Offset = new Vector3(0, 0, 0);
            characterTypePopover.Follow.Target = characterView.BoundsTop;
            characterTypePopover.DataContext = characterView.ViewModel;
        } else if (characterView.Character.IsCustomer()) {
            characterActionPopover = SpawnView<CharacterActionPopover>();
            characterView.CharacterActionPopover = characterActionPopover;
            characterActionPopover.Follow.Offset = new Vector3(0, 0, 0);
            characterActionPopover.Follow.Target = characterView.BoundsTop;
            characterActionPopover.DataContext = characterView.ViewModel;
        }
    }

    public override void CellDisplayingEnded (UIKit.UICollectionView collectionView, UIKit.UICollectionViewCell cell, UIKit.IndexPath indexPath)
    {
        base.CellDisplayingEnded(collectionView, cell, indexPath);
        var characterView = (CharacterView) cell;
        // A cell that leaves display is deselected without animation, so its selection does not
        // outlast it.
        if (characterView.Selected) {
            collectionView.DeselectItem(indexPath, false, true);
        }
        CharacterActionPopover view = characterView.CharacterActionPopover;
        // Target and data context are cleared before the object is destroyed, detaching it from
        // the character and view model.
        if (view) {
            view.Follow.Target = null;
            view.DataContext = null;
            DespawnView(view.gameObject);
            view = null;
        }
        CharacterTypePopover typeView;
        // The entry is removed even if its popover was already destroyed, so the map never keeps a
        // cell that has ended display.
        if (characterTypePopovers.TryGetValue(characterView, out typeView)) {
            characterTypePopovers.Remove(characterView);
            if (typeView) {
                typeView.Follow.Target = null;
                typeView.DataContext = null;
                DespawnView(typeView.gameObject);
            }
        }
        // Lets the cell unregister itself from GameController.
        characterView.CellDisplayingEnded();
    }

    public override void ItemDeselected(UIKit.UICollectionView collectionView, UIKit.IndexPath indexPath)
    {
        base.ItemDeselected(collectionView, indexPath);
        var characterView = GetCharacterViewByIndexPath(collectionView, indexPath);
        // Any deselection closes the single info view, whichever item was deselected, and clears
        // GameController's reference to it.
        if (CurrentInfoView != null) {
            CurrentInfoView.DataContext = null;
            CurrentInfoView.Follow.Target = null;
            DespawnView(CurrentInfoView.gameObject);
            CurrentInfoView = null;
            GameController.Instance.CurrentCharacterInfoView = null;
        }
    }

    public override void ItemSelected(UIKit.UICollectionView collectionView, UIKit.IndexPath indexPath)
    {
        base.ItemSelected(collectionView, indexPath);
        var characterView = GetCharacterViewByIndexPath(collectionView, indexPath);
        // The base call has already run, but nothing else happens when the cell is missing or the
        // character service disallows selection.
        if (characterView == null || !GameController.Instance.CharacterService.CanSelectCharacter) {
            return;
        }
        if (characterView.Character.IsCustomer()) {
            // For a customer, the action runs if the view model allows it; otherwise an info view
            // opens, but only when none is open, and GameController is told about it.
            if (CanPerformAction(CollectionView, null, indexPath, this)) {
                PerformAction(CollectionView, null, indexPath, this);
            } else if (CurrentInfoView == null) {
                CurrentInfoView = SpawnView<CharacterInfoView>();
                CurrentInfoView.Follow.Offset = new Vector3(0, 0, 0);
                CurrentInfoView.Follow.Target = characterView.BoundsTop;
                CurrentInfoView.DataContext = characterView.ViewModel;
                GameController.Instance.CurrentCharacterInfoView = CurrentInfoView;
            }
        } else if (characterView.Character.IsStaff()) {
            // Staff do nothing while the decorate tab is open. They go to the daily special
            // dress-up only when daily special items exist and today's panel is still waiting to
            // show; otherwise they go to fashion dress-up with zeros.
            if (!GameController.Instance.IsDecorateTabOpen) {
                if (GameController.Instance.MainMenuViewModel.UserDataService.DailySpecialItems.Count > 0 && GameController.Instance.MainMenuViewModel.UserDataService.IsWaitingToShowDailyDressupPanelForToday) {
                    Mvx.Resolve<SellaZo.Services.StateService>().GoToDailySpecialDressupStaffState(characterView.Character);
                } else {
                    Mvx.Resolve<SellaZo.Services.StateService>().GoToFashionDressUpStaffState(characterView.Character, 0, 0, 0);
                }
            }
        }
    }

    public override bool ShouldSelectItem(UIKit.UICollectionView collectionView, UIKit.IndexPath indexPath)
    {
        var characterView = GetCharacterViewByIndexPath(collectionView, indexPath);
        // Selecting is allowed only for an unselected cell and deselecting only for a selected
        // one, so repeat taps do not fire again.
        return characterView != null && !characterView.Selected;
    }

    public override bool ShouldDeselectItem(UIKit.UICollectionView collectionView, UIKit.IndexPath indexPath)
    {
        var characterView = GetCharacterViewByIndexPath(collectionView, indexPath);
        return characterView != null && characterView.Selected;
    }

    protected CharacterView GetCharacterViewByIndexPath(UIKit.UICollectionView collectionView, UIKit.IndexPath indexPath)
    {
        // The index is checked against the count of child cells; e.g. with 3 children, index 3
        // gives null.
        if (collectionView.ChildList.Count > indexPath.Index) {
            return (CharacterView) collectionView.CellForItem(indexPath);
        } else {
            return null;
        }
    }

    public override bool CanPerformAction(UIKit.UICollectionView collectionView, Action action, UIKit.IndexPath indexPath, object sender)
    {
        CharacterView characterView = GetCharacterViewByIndexPath(collectionView, indexPath);
        // Expects indexPath to resolve to a displayed cell; ItemSelected checks this before
        // calling.
        return characterView.ViewModel.CanPerformAction;
    }

    public override void PerformAction(UIKit.UICollectionView collectionView, System.Action action, UIKit.IndexPath indexPath, object sender)
    {
        base.PerformAction(collectionView, action, indexPath, sender);
        CharacterView characterView = GetCharacterViewByIndexPath(collectionView, indexPath);
        // Runs the character's action command with a null parameter.
        characterView.ViewModel.ActionCommand.Execute(null);
    }
}
