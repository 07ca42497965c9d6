/*
 * Holds only a trigger choice and an audio ID; this component has no behavior of its own.
 */
using UnityEngine;

public class UIEventAudio : MonoBehaviour {
    public enum Trigger {
        OnClick,
        OnMouseOver,
        OnMouseOut,
        OnPress,
        OnRelease,
        Custom
    }
    public Trigger trigger;
    public string audioID;

}
