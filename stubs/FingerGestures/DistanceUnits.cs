// Stand-in for FingerGestures' distance unit conversion (a screen distance in pixels as centimetres, through Screen.dpi).
using UnityEngine;

public static class DistanceUnitExtensions
{
    public const float CentimetersPerInch = 2.54f;

    public static float Centimeters(this float pixels)
    {
        return pixels / Screen.dpi * CentimetersPerInch;
    }
}
