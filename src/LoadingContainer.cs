/*
 * Declares a UIView that requires a UIPanel and exposes block and image sprites plus a text label.
 */
using UnityEngine;

using UIKit;
using UnityEngine.UI;
using ms=System.Diagnostics;
using AdvancedInspector;

[RequireComponent(typeof(UIPanel))]
public class LoadingContainer : UIView
{
    public UISprite Block;
    public UISprite Image;
    public UILabel Text;
}
