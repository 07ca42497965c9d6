using System;

namespace EvdaFen.Solvavo
{
    /// <summary>
    /// One named morph of a mesh: its targets, the percentage (0 to 100) at which each is reached,
    /// and the percentage it is set to now.
    /// </summary>
    [Serializable]
    public class MorphChannel
    {
        public string Name;
        public float[] TargetPercentages;
        public MorphTarget[] Targets;
        public float ParameterValue;
        public float Tension;

        public int TargetCount
        {
            get { return Targets != null ? Targets.Length : 0; }
        }

        /// <summary>
        /// The percentage of a point of the chain that runs base, target 0, target 1...: -2 is
        /// the base (0), -1 target 0; past the last target, the last target's.
        /// </summary>
        public float GetTargetPercentage(int index)
        {
            if (index < -1)
                return 0f;
            return TargetPercentages[Math.Min(index + 1, TargetPercentages.Length - 1)];
        }
    }
}
