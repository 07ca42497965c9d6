// Stand-in for the engine's Random (UnityEngine): seedable random numbers.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_random = new System.Random();
        static int s_seed;

        public static int seed { get { return s_seed; } set { s_seed = value; s_random = new System.Random(value); } }
        public static float value { get { return (float)s_random.NextDouble(); } }
        /// <summary>
        /// Never reaches max, unlike Unity's float Range, which includes it.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)s_random.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }
        public static Vector2 insideUnitCircle { get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
    }
}
