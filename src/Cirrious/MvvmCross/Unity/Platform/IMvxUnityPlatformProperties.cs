/*
 * Reports the device's form factor through one read-only property.
 */
namespace Cirrious.MvvmCross.Unity.Platform
{
    public interface IMvxUnityPlatformProperties
    {
        MvxUnityFormFactor FormFactor { get; }
    }
}
