/*
 * Component whose public fields hold a Brush array and one Tileset.
 */
using UnityEngine;

using Rotorz.Tile;

namespace UnityEngine
{
    public class BrushHolder : MonoBehaviour
    {

        public Brush[] Brushes;
        public Tileset Tileset;
        
    }
}
