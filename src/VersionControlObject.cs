using System;

/// <summary>
/// The lowest minor versions (the middle part of "1.42.3") from which a feature is on, for one
/// platform.
/// </summary>
[Serializable]
public class VersionControlObject
{
    public int ShareBoutiqueMinVersion;
    public int ShareOutfitMinVersion;
    public int ViewProfileMinVersion;
    public int ProfileExtraVersion;
}
