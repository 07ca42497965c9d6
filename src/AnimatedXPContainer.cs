/*
 * Holds inspector references for a level and XP display, with no behaviour.
 */
using UnityEngine;

public class AnimatedXPContainer : MonoBehaviour
{
    public UIButton Button;
    public UILabel LevelLabel;
    public UISprite XpProgressBar;
    public UISprite XpDetailsBox;
    public UILabel XpLabel;
}
