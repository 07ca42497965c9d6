/*
 * Holds data only: one class carries gem and coin amounts, a purchase flag, a quantity and floor
 * tile details; the other pairs integer X and Z with a Unity world position.
 */
using System;
namespace SellaZo.Services
{
    public class FloorTileDecorateCost
    {
        public int TotalGemCost { get; set; }
        public int TotalCoinCost { get; set; }
        public int GemsNeeded { get; set; }
        public int CoinsNeeded { get; set; }
        public bool CanPurchase { get; set; }
        public int Qty { get; set; }
        public int FloorTileId { get; set; }
        public String FloorTileName { get; set; }
        public int FloorTileUnlockLevel { get; set; }
    }
    public class FloorTilePositionInfo
    {
        public int X { get; set; }
        public int Z { get; set; }
        /// <summary>
        /// Set separately from X and Z; nothing here keeps them consistent.
        /// </summary>
        public UnityEngine.Vector3 WorldPosition { get; set; }
    }
}
