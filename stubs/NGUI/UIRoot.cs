// Stand-in for NGUI's UIRoot (the top of a UI hierarchy: the virtual screen height it lays out in).
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

    public static List<UIRoot> list = new List<UIRoot>();

    public Scaling scalingStyle = Scaling.Flexible;
    public int manualWidth = 1280;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
    public bool adjustByDPI;
    public bool shrinkPortraitUI;

    // Flexible uses the screen height within the limits; constrained styles use the manual height.
    public int activeHeight
    {
        get
        {
            if (scalingStyle != Scaling.Flexible) return manualHeight;
            int h = Screen.height;
            if (h <= 0) return manualHeight;
            return Mathf.Clamp(h, minimumHeight, maximumHeight);
        }
    }

    public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

    public float GetPixelSizeAdjustment(int height)
    {
        height = Mathf.Max(2, height);
        return (float)activeHeight / height;
    }

    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    protected virtual void OnDisable() { list.Remove(this); }
}
