/// <summary>
/// The projects whose bundle update service a controller can target; the name is part of the
/// service's domain model name.
/// </summary>
public enum BundleUpdateServiceSupportedProject
{
    Lmg2
}
