/*
 * A ScriptableObject asset, created from the Create menu, that holds three lists of tile brushes:
 * occupied, decoration and container.
 */
using UnityEngine;
using System.Collections.Generic;
using Rotorz.Tile;

[CreateAssetMenu]
public class OccupiedBrushSettings : ScriptableObject
{
    public List<Brush> OccupiedBrushes;
    public List<Brush> DecorationBrushes;
    public List<Brush> ContainerBrushes;
}
