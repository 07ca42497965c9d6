/*
 * The three device shapes a platform properties object can report.
 */
namespace Cirrious.MvvmCross.Unity.Platform
{
    public enum MvxUnityFormFactor
    {
        Phone,
        TallPhone,
        Pad
    }
}
