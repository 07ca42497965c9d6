using UnityEngine;

namespace EvdaFen.Simulation
{
	/// <summary>
	/// Where the camera controller wants the camera to be, worked out again at each late update.
	/// </summary>
	public class CalculatedState
	{
		public Vector3 currentTargetPosition;
		public Vector3 lookAtPosition;
		public float desiredDistance;
		public Quaternion desiredRotation;
		public Vector3 desiredDirection;
		public bool hasCollisionHit;
		public RaycastHit collisionHit;
		public float hitDistance;
		public Vector3 cameraPosition;
		public Vector3 desiredPosition;
	}
}
