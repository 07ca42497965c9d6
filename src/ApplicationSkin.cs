/// <summary>
/// The skins (branded builds) of the application. AppDelegate keeps one ApplicationDetails entry
/// per value, indexed by the value.
/// </summary>
public enum ApplicationSkin
{
    EvdaFen,
    Evnenor
}
