/*
 * Each factory constructs the message through the private constructor and sets ChangeTo, adding
 * only that mode's payload. Move and Build share the Furniture field. Stock fills UserSlot and
 * EmptyFurnitures instead. Normal carries nothing. Fields a factory does not touch stay null, so a
 * receiver should read only those that match ChangeTo.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using System.Collections.Generic;
using SellaZo.Models.DB;
using SellaZo.Services;

/// <summary>
/// Message to change furniture collection view mode.
/// There are Normal, Move, Stock, Build mode in the furnitureCollectionView.
/// </summary>
public class FurnitureCollectionViewChangeModeMessage : MvxMessage
{
    /// <summary>
    /// Holds the furniture being moved for Move and the furniture being built for Build; null in
    /// Normal and Stock messages.
    /// </summary>
    public OmgFurniture Furniture;

    private FurnitureCollectionViewChangeModeMessage(object sender) : base(sender) { }

    public FurnitureCollectionViewMode ChangeTo { get; private set; }
    public UserSlot UserSlot { get; private set; }
    /// <summary>
    /// Holds the caller's enumerable by reference rather than a copy, so a lazy sequence is
    /// evaluated only when the receiver enumerates it.
    /// </summary>
    public IEnumerable<OmgFurniture> EmptyFurnitures { get; private set; }

    public static FurnitureCollectionViewChangeModeMessage ChangeToNormalMode(object sender)
    {
        FurnitureCollectionViewChangeModeMessage m = new FurnitureCollectionViewChangeModeMessage(sender);
        m.ChangeTo = FurnitureCollectionViewMode.Normal;
        return m;
    }

    public static FurnitureCollectionViewChangeModeMessage ChangeToMoveMode(object sender, OmgFurniture moveFurniture)
    {
        FurnitureCollectionViewChangeModeMessage m = new FurnitureCollectionViewChangeModeMessage(sender);
        m.ChangeTo = FurnitureCollectionViewMode.Move;
        m.Furniture = moveFurniture;
        return m;
    }

    /// <summary>
    /// The only factory that sets UserSlot and EmptyFurnitures; Furniture stays null here.
    /// </summary>
    public static FurnitureCollectionViewChangeModeMessage ChangeToStockMode(
        object sender, UserSlot userSlot, IEnumerable<OmgFurniture> emptyFurnitures)
    {
        FurnitureCollectionViewChangeModeMessage m = new FurnitureCollectionViewChangeModeMessage(sender);
        m.ChangeTo = FurnitureCollectionViewMode.Stock;
        m.UserSlot = userSlot;
        m.EmptyFurnitures = emptyFurnitures;
        return m;
    }

    public static FurnitureCollectionViewChangeModeMessage ChangeToBuildMode(object sender, OmgFurniture buildFurniture)
    {
        FurnitureCollectionViewChangeModeMessage m = new FurnitureCollectionViewChangeModeMessage(sender);
        m.ChangeTo = FurnitureCollectionViewMode.Build;
        m.Furniture = buildFurniture;
        return m;
    }
}
