/*
 * Shows one slot's visual state by switching its child objects on or off. Setting SlotState
 * applies a fixed visibility pattern, and Attach places another object at the slot's position.
 */
using UnityEngine;

public class SlotObject : MonoBehaviour
{
    public UIButton Button;
    public UITexture ItemTexture;
    public UILabel TimeLabel;
    public UILabel UnlockCostLabel;
    public GameObject ReadyObject;
    public GameObject LockedObject;
    public GameObject StockingObject;
    /// <summary>
    /// Backing field for SlotState; it is written before the visibility switch runs.
    /// </summary>
    private SlotState _SlotState;

    public UserDataService UserDataService
    {
        get;
        set;
    }

    public SlotState SlotState
    {
        get
        {
            return _SlotState;
        }
        set
        {
            _SlotState = value;
            // Each case sets all five objects, so the result does not depend on the previous
            // state. Locked shows only the lock. Empty hides everything. Filled shows the item
            // texture and the timer. Ready and Stocking each show the texture along with their own
            // marker. The setter reapplies even when the value is unchanged. A value with no case
            // is stored but changes no visibility. Button and UnlockCostLabel are never touched
            // here.
            switch (_SlotState)
            {
                case SlotState.RequiresPurchasing:
                    LockedObject.gameObject.SetActive(true);
                    ItemTexture.gameObject.SetActive(false);
                    TimeLabel.gameObject.SetActive(false);
                    ReadyObject.gameObject.SetActive(false);
                    StockingObject.gameObject.SetActive(false);
                    break;
                case SlotState.Empty:
                    LockedObject.gameObject.SetActive(false);
                    ItemTexture.gameObject.SetActive(false);
                    TimeLabel.gameObject.SetActive(false);
                    ReadyObject.gameObject.SetActive(false);
                    StockingObject.gameObject.SetActive(false);
                    break;
                case SlotState.IsFilled:
                    LockedObject.gameObject.SetActive(false);
                    ItemTexture.gameObject.SetActive(true);
                    TimeLabel.gameObject.SetActive(true);
                    ReadyObject.gameObject.SetActive(false);
                    StockingObject.gameObject.SetActive(false);
                    break;
                case SlotState.IsReady:
                    LockedObject.gameObject.SetActive(false);
                    ItemTexture.gameObject.SetActive(true);
                    TimeLabel.gameObject.SetActive(false);
                    ReadyObject.gameObject.SetActive(true);
                    StockingObject.gameObject.SetActive(false);
                    break;
                case SlotState.IsStocking:
                    LockedObject.gameObject.SetActive(false);
                    ItemTexture.gameObject.SetActive(true);
                    TimeLabel.gameObject.SetActive(false);
                    ReadyObject.gameObject.SetActive(false);
                    StockingObject.gameObject.SetActive(true);
                    break;

            }

        }
    }

    public void Attach(GameObject go)
    {
        // Only the world position is copied; the object's parent, rotation and scale are left as
        // they are.
        go.transform.position = transform.position;
    }

}
