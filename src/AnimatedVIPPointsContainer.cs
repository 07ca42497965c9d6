/*
 * Holds inspector references for a VIP level and points display, with no behaviour of its own.
 */
using UnityEngine;

public class AnimatedVIPPointsContainer : MonoBehaviour 
{
    public UIButton Button;
    public UILabel VIP_LevelLabel;
    public UISprite VipPtProgressBar;
    public UISprite VipPtDetailsBox;
    public UILabel VipPtLabel;
    public UISlider Slider;
}
