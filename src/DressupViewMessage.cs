/*
 * Builds typed dress-up commands for the MvvmCross messenger. Each factory sets Type plus only the
 * ids that command needs, aimed at either a staff character (UserCharacterId) or a mannequin
 * (MannequinId). Ids a factory leaves unset stay 0, so a receiver should read only those that
 * match Type.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using System;
using SellaZo.Models.DB;

public class DressupViewMessage : MvxMessage
{
    public enum DressupViewMessageType
    {
        StaffSelected,
        StaffEquipAsset,
        StaffUnequipAsset,
        MannequinSelected,
        MannequinEquipAsset,
        MannequinUnequipAsset,
    }

    public DressupViewMessageType Type { get; private set; }
    public int UserCharacterId { get; private set; }
    public int MannequinId { get; private set; }
    public int AssetId { get; private set; }
    /// <summary>
    /// Set only by StaffEquipAssetMessage and null on every other message, so a receiver must check
    /// it for null before invoking it.
    /// </summary>
    public Action<Product[]> ConflictedAssetsCallback;

    /// <summary>
    /// Private, so every message goes through a factory that sets Type together with its matching
    /// ids.
    /// </summary>
    private DressupViewMessage(object sender) : base(sender) {}

    public static DressupViewMessage StaffEquipAssetMessage(object sender,
        int userCharacterId, int assetId, Action<Product[]> conflictedAssetsCallback)
    {
        DressupViewMessage m = new DressupViewMessage(sender);
        m.Type = DressupViewMessageType.StaffEquipAsset;
        m.UserCharacterId = userCharacterId;
        m.AssetId = assetId;
        m.ConflictedAssetsCallback = conflictedAssetsCallback;
        return m;
    }

    /// <summary>
    /// The characterId argument fills UserCharacterId, the same field the equip factory uses, and
    /// no callback is attached.
    /// </summary>
    public static DressupViewMessage StaffUnequipAssetMessage(object sender, int characterId, int assetId)
    {
        DressupViewMessage m = new DressupViewMessage(sender);
        m.Type = DressupViewMessageType.StaffUnequipAsset;
        m.UserCharacterId = characterId;
        m.AssetId = assetId;
        return m;
    }

    /// <summary>
    /// Carries only MannequinId; AssetId and UserCharacterId stay 0.
    /// </summary>
    public static DressupViewMessage MannequinSelectedMessage(object sender, int mannequinId)
    {
        DressupViewMessage m = new DressupViewMessage(sender);
        m.Type = DressupViewMessageType.MannequinSelected;
        m.MannequinId = mannequinId;
        return m;
    }

    /// <summary>
    /// Unlike the staff equip message, this one carries no conflict callback.
    /// </summary>
    public static DressupViewMessage MannequinEquipAssetMessage(object sender, int mannequinId, int assetId)
    {
        DressupViewMessage m = new DressupViewMessage(sender);
        m.Type = DressupViewMessageType.MannequinEquipAsset;
        m.MannequinId = mannequinId;
        m.AssetId = assetId;
        return m;
    }

    public static DressupViewMessage MannequinUnequipAssetMessage(object sender, int mannequinId, int assetId)
    {
        DressupViewMessage m = new DressupViewMessage(sender);
        m.Type = DressupViewMessageType.MannequinUnequipAsset;
        m.MannequinId = mannequinId;
        m.AssetId = assetId;
        return m;
    }
}
