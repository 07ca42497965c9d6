// Stand-in for the engine's Handheld (UnityEngine): movies and vibration on a device; here nothing plays.
namespace UnityEngine
{
    public enum FullScreenMovieControlMode { CancelOnInput, Hidden }
    public enum FullScreenMovieScalingMode { None, AspectFill }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie " + path + " (no video here)");
            return true;
        }
    }
}
