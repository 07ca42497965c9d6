/*
 * Describes an equippable asset through read-only members: its asset type, JSON data and JSON
 * type, several library ids, two lists of conflict layer ids, and two flags giving its asset kind.
 */
using System.Collections.Generic;
namespace EvdaFen.CharacterSystem
{
    public interface IEquipableAsset
    {
        string AssetType { get; }
        string JsonData { get; }
        string JsonType { get; }
        int AppLibraryJsonAssetId { get; }
        int AppLibrary3DAssetId { get; }
        int AppLibrary3DTextureId { get; }
        int AppLibrary3DTemplateId { get; }
        
        IEnumerable<int> GetConflictLayerIds();
        IEnumerable<int> GetConflictedLayerIds();
        bool IsSolvavoAsset { get; }
        bool IsJsonAsset { get; }
    }
}
