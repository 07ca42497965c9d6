/*
 * Holds inspector references to a button, its indicator label and an animated map button.
 */
using UnityEngine;

public class MapButtonContainer : MonoBehaviour {

    public UIButton Button;
    public UILabel MapIndicatorLabel;
    public AnimatedMapButton AnimatedMapButton;
}
