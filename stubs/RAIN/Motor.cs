// Stand-in for RAIN's motors (RAIN.Motion): RAINMotor, BasicMotor and the agent's Kinematic.
using RAIN.Core;
using UnityEngine;

namespace RAIN.Motion
{
    /// <summary>Where the agent is and how it moves.</summary>
    [System.Serializable]
    public class Kinematic
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector3 Rotation;
    }

    [System.Serializable]
    public class RAINMotor
    {
        public AI AI { get; internal set; }
        public virtual void BodyInit() { }
        public virtual void ApplyMotionTransforms() { }
    }

    /// <summary>
    /// Keeps the kinematic in step with the body: whatever moved the body this frame (a path
    /// follower, a tween) shows as the velocity and the yaw rate.
    /// </summary>
    [System.Serializable]
    public class BasicMotor : RAINMotor
    {
        float _lastYaw;

        public override void BodyInit()
        {
            if (AI.Body == null) return;
            AI.Kinematic.Position = AI.Body.transform.position;
            AI.Kinematic.Velocity = Vector3.zero;
            AI.Kinematic.Rotation = Vector3.zero;
            _lastYaw = AI.Body.transform.eulerAngles.y;
        }

        public override void ApplyMotionTransforms()
        {
            if (AI.Body == null) return;
            float dt = Time.deltaTime;
            Vector3 position = AI.Body.transform.position;
            float yaw = AI.Body.transform.eulerAngles.y;
            AI.Kinematic.Velocity = dt > 0f ? (position - AI.Kinematic.Position) / dt : Vector3.zero;
            AI.Kinematic.Rotation = new Vector3(0f, dt > 0f ? Mathf.DeltaAngle(_lastYaw, yaw) / dt : 0f, 0f);
            AI.Kinematic.Position = position;
            _lastYaw = yaw;
        }
    }
}
