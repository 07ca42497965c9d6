/// <summary>
/// Where an animation clip is loaded from.
/// </summary>
public enum AnimationSettingsLoadFrom
{
    Resources,
    StreamingAssets
}
