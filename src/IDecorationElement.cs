/*
 * Read-only contract for one entry of the decorate catalogue. It exposes ids, tag ids, unlock
 * level and quest, coin and gem costs, stock and design flags, plus a settable SelectAction.
 */
using System;

/// <summary>
/// An item of the decorate catalogue: a furniture, a floor tile or a wallpaper; each is also unlockable.
/// </summary>
public interface IDecorationElement : IUnlockableElement
{
    DecorationTypeEnum DecorationType { get; }
    int Id { get; }
    int DisplayOrder { get; }
    string Name { get; }
    string Thumbnail { get; }
    int BoutiqueId { get; }
    string FurnitureSubSubType { get; }
    int ManufacturerId { get; }
    int DisplayTagId { get; }
    /// <summary>
    /// Three colour tag ids and six feature tag ids, the same slot layout that FurnitureImporter
    /// fills on each FurnitureColor row, where 0 marks an empty slot.
    /// </summary>
    int ColorTagId1 { get; }
    int ColorTagId2 { get; }
    int ColorTagId3 { get; }
    int FeatureTagId1 { get; }
    int FeatureTagId2 { get; }
    int FeatureTagId3 { get; }
    int FeatureTagId4 { get; }
    int FeatureTagId5 { get; }
    int FeatureTagId6 { get; }
    int OccupiedSize { get; }
    DateTime OrderDecorateLastUpdateGameTime { get; }
    int UnlockLevel { get; }
    int UnlockQuestId { get; }
    int CoinCost { get; }
    int GemCost { get; }
    int Cost { get; }
    int DisplayCost { get; }
    bool IsGemItem { get; }
    bool IsMaxStock { get; }
    bool NeedDesign { get; }
    int StockAvailable { get; }
    /// <summary>
    /// The only writable member.
    /// </summary>
    Action SelectAction { get; set; }
}
