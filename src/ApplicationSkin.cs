/// <summary>
/// The application skins one build can show; the value indexes the skin's application details.
/// </summary>
public enum ApplicationSkin
{
    EvdaFen,
    Evnenor
}
