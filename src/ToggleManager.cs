/*
 * Runs a group of tab-like toggles built from buttons, labels and content containers, where
 * turning one on turns the others off. Clicks come in through each item's event listener and are
 * routed by name, GameObject or button to OnClick(UIButton). That method either turns the item
 * off, when CanToggleOff allows, or calls SetOn, then raises OnToggleButtonClick. SetOn recolours
 * every button and label, activates only the chosen container and raises OnToggleEnabled. An item
 * counts as on when its container is active, so items that share a container are on together.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class ToggleManager : MonoBehaviour
{
    public delegate void ToggleButtonClickDelegate(UIButton button);

    public delegate void ToggleEnableDelegate(ToggleItem toggleItem);

    public List<ToggleItem> ToggleItemList = new List<ToggleItem>();
    public bool CanToggleOff;
    public Color ButtonActiveColor;
    public Color ButtonInactiveColor;
    public Color TextActiveColor;
    public Color TextInactiveColor;

    public ToggleButtonClickDelegate OnToggleButtonClick;
    public ToggleEnableDelegate OnToggleEnabled;

    private bool Inited;

    /// <summary>
    /// A new item starts with inactive colours. Its container is hidden unless another item that is
    /// on uses the same container, so a shared container stays visible. Passing enable goes through
    /// OnClick, so with CanToggleOff set, an item that is already on gets turned off instead.
    /// </summary>
    public void AddToggleItem(ToggleItem item, bool enable = false)
    {
        ToggleItemList.Add(item);

        item.Button.defaultColor = ButtonInactiveColor;
        item.Label.color = TextInactiveColor;

        if (!IsSameAsActiveContainer(item))
        {
            item.Container.SetActive(false);
        }

        item.AddOnButtOnClick(OnClick);

        if (enable)
            OnClick(item.Name);
    }

    /// <summary>
    /// Returns true when a differently named item is on and uses this item's container object. The
    /// name check keeps the item from matching itself.
    /// </summary>
    public bool IsSameAsActiveContainer(ToggleItem itemToCheck)
    {
        foreach (var item in ToggleItemList)
        {
            if (item.Name != itemToCheck.Name && item.IsOn && item.Container == itemToCheck.Container)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false for an unknown name; otherwise checks the item's own IsOn as well as the
    /// shared-container check.
    /// </summary>
    public bool IsOn(string name)
    {
        foreach (ToggleItem item in ToggleItemList)
        {
            if (name == item.Name)
                return item.IsOn || IsSameAsActiveContainer(item);
        }

        return false;
    }

    /// <summary>
    /// Registers the click handler on each item that has a button, then turns the first item on
    /// unless SetOn or SetOff has already run.
    /// </summary>
    public void Start()
    {
        foreach (ToggleItem item in ToggleItemList)
        {
            if (item.Button != null)
                item.AddOnButtOnClick(OnClick);
        }


        // Inited is set by SetOn and SetOff, so a toggle enabled earlier, for example through
        // AddToggleItem with enable set, is not overridden here.
        if (!Inited)
        {
            if (ToggleItemList.Count > 0)
            {


                SetOn(ToggleItemList[0].Name);
            }
        }
    }

    /// <summary>
    /// Every item whose name matches gets a click, so duplicate names produce one click per match.
    /// </summary>
    public void OnClick(string name)
    {
        foreach (ToggleItem item in ToggleItemList)
        {
            if (item.Name.Equals(name))
            {
                if (item.Button != null)
                {
                    OnClick(item.Button);
                }
            }
        }
    }

    public void OnClick(GameObject go)
    {
        UIButton button = go.GetComponent<UIButton>();

        if (button == null)
        {
            GameController.Instance.LogWarning("No Button Selected");
            return;
        }

        OnClick(button);
    }

    /// <summary>
    /// With CanToggleOff set, clicking an item that is on turns it off. Otherwise the click always
    /// goes to SetOn, which reapplies the state even for an item that is already on.
    /// </summary>
    public void OnClick(UIButton button)
    {
        ToggleItem item = GetToggleItem(button);

        if (CanToggleOff && item.IsOn)
        {
            SetOff(item.Name);
        }
        else
        {
            SetOn(button);
        }

        if (OnToggleButtonClick != null)
        {
            OnToggleButtonClick(button);
        }
    }

    /// <summary>
    /// For an unregistered button, GetToggleItem returns a default item with no name, so the method
    /// stops here with a warning.
    /// </summary>
    public void SetOn(UIButton button)
    {
        ToggleItem item = GetToggleItem(button);

        if (string.IsNullOrEmpty(item.Name))
        {
            GameController.Instance.LogWarning("No Toggle Selected");
            return;
        }

        SetOn(item.Name);
    }

    /// <summary>
    /// The loop recolours every non-matching item as inactive and hides its container. The match's
    /// container is activated only after the loop, so a container shared with another item ends up
    /// active. With duplicate names the last match wins. An unknown name hides everything and
    /// raises no event, but Inited is still set.
    /// </summary>
    public void SetOn(string name)
    {
        ToggleItem itemToTurnOn = new ToggleItem() { Name = string.Empty };

        foreach (ToggleItem item in ToggleItemList)
        {
            if (item.Name.Equals(name))
            {
                itemToTurnOn = item;
            }
            else
            {
                if (item.Button != null)
                {
                    item.Button.defaultColor = ButtonInactiveColor;
                    item.Button.hover = ButtonInactiveColor;
                }
                if (item.Label != null)
                    item.Label.color = TextInactiveColor;
                item.Container.SetActive(false);
            }
        }

        if (!string.IsNullOrEmpty(itemToTurnOn.Name))
        {
            if (itemToTurnOn.Button != null)
            {
                itemToTurnOn.Button.defaultColor = ButtonActiveColor;
                itemToTurnOn.Button.hover = ButtonActiveColor;
            }
            if (itemToTurnOn.Label != null)
                itemToTurnOn.Label.color = TextActiveColor;
            itemToTurnOn.Container.SetActive(true);

            if (OnToggleEnabled != null)
                OnToggleEnabled(itemToTurnOn);
        }

        Inited = true;
    }

    /// <summary>
    /// Hides the matching item's container even if another item shares it, and leaves every other
    /// item untouched, so afterwards no item may be on.
    /// </summary>
    public void SetOff(string name)
    {
        foreach (ToggleItem item in ToggleItemList)
        {
            if (item.Name.Equals(name))
            {
                if (item.Button != null)
                {
                    item.Button.defaultColor = ButtonInactiveColor;
                    item.Button.hover = ButtonInactiveColor;
                }
                if (item.Label != null)
                    item.Label.color = TextInactiveColor;
                item.Container.SetActive(false);
            }
        }

        Inited = true;
    }

    /// <summary>
    /// Buttons are compared with Equals. When nothing matches, the method returns a default
    /// ToggleItem whose fields are all null, not null itself, because ToggleItem is a struct.
    /// </summary>
    public ToggleItem GetToggleItem(UIButton button)
    {
        foreach (ToggleItem item in ToggleItemList)
        {
            if (item.Button != null && item.Button.Equals(button))
            {
                return item;
            }
        }

        return new ToggleItem();
    }

    public ToggleItem GetToggleItem(string name)
    {
        foreach (ToggleItem item in ToggleItemList)
        {
            if (item.Name.Equals(name))
                return item;
        }

        return new ToggleItem();
    }

    /// <summary>
    /// Applies the active colours only. Containers, other items and events are left alone, so the
    /// item looks on while IsOn is unchanged.
    /// </summary>
    public void ForceLightUp(string name)
    {
        foreach (ToggleItem item in ToggleItemList)
        {
            if (item.Name.Equals(name))
            {
                if (item.Button != null)
                {
                    item.Button.defaultColor = ButtonActiveColor;
                    item.Button.hover = ButtonActiveColor;
                }
                if (item.Label != null)
                    item.Label.color = TextActiveColor;
            }
        }
    }
}

/// <summary>
/// ToggleItem is a value type, so items read from the list are copies. The private flag set by
/// AddOnButtOnClick is stored only in the copy it was called on.
/// </summary>
[Serializable]
public struct ToggleItem
{
    public string Name;
    public UIButton Button;
    public GameObject Container;
    public UILabel Label;
    private bool _AddedButtonOnClick;

    /// <summary>
    /// Assigns the button's onClick rather than adding to it, which replaces any earlier listener.
    /// This happens only on the first call for this copy.
    /// </summary>
    public void AddOnButtOnClick(UIEventListener.VoidDelegate onClick)
    {
        if (!_AddedButtonOnClick)
        {
            UIEventListener.Get(Button.gameObject).onClick = onClick;
        }

        _AddedButtonOnClick = true;
    }

    /// <summary>
    /// An item is on when its container object is itself active, whatever the state of its parents.
    /// </summary>
    public bool IsOn
    {
        get
        {
            return Container.activeSelf;
        }
    }
}
