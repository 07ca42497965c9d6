using UnityEngine;
using System;
using System.Collections.Generic;
using UnityExtensions;
using UnityObject = UnityEngine.Object;

namespace EvdaFen.Simulation
{
	[ExecuteInEditMode]
	public class CameraController : MonoBehaviour
	{
		/// <summary>
		/// Allow yawing?
		/// </summary>
		public bool AllowYawing = true;
		/// <summary>
		/// Initial yaw
		/// </summary>
		public float InitialYaw = 45f;
		/// <summary>
		/// Minimum yaw angle, in degrees
		/// </summary>
		public float MinYaw = -75f;
		/// <summary>
		/// Maximum yaw angle, in degrees
		/// </summary>
		public float MaxYaw = 75f;
		/// <summary>
		/// Sensitivity applied while rotation the camera (when the user is twisting)
		/// </summary>
		public float YawSensitivity = 45f;
		/// <summary>
		/// Allow pitching?
		/// </summary>
		public bool AllowPitching = true;
		/// <summary>
		/// Clamp pitch angle between min & max?
		/// </summary>
		public bool ClampPitchAngle = true;
		/// <summary>
		/// Initial camera pitch angle, in degrees
		/// </summary>
		public float InitialPitch = 45f;
		/// <summary>
		/// Minimum camera pitch angle, in degrees
		/// </summary>
		public float MinPitch = 20f;
		/// <summary>
		/// Maximum camera pitch angle, in degrees
		/// </summary>
		public float MaxPitch = 80f;
		/// <summary>
		/// Sensitivity applied while changing tilt angle
		/// </summary>
		public float PitchSensitivity = 45f;
		/// <summary>
		/// Allow the user to zoom in & out
		/// </summary>
		public bool AllowZooming = true;
		/// <summary>
		/// Initial camera distance
		/// </summary>
		public float InitialDistance = 10f;
		/// <summary>
		/// Minimum camera distance
		/// </summary>
		public float MinDistance = 5f;
		/// <summary>
		/// Maximum camera distance
		/// </summary>
		public float MaxDistance = 30f;
		/// <summary>
		/// Sensitivity associated with zooming in & out
		/// </summary>
		public float ZoomSensitivity = 5f;
		/// <summary>
		/// Allow edge panning?
		/// </summary>
		public bool AllowEdgePanning = true;
		/// <summary>
		/// Allow panning?
		/// </summary>
		public bool AllowPanning = true;
		/// <summary>
		/// Adjust this value to make the edge panning more/less sensitive
		/// </summary>
		public float EdgePanningSensitivity = 5f;
		/// <summary>
		/// Adjust this value to make the dragging more/less sensitive
		/// </summary>
		public float PanningSensitivity = 5f;
		/// <summary>
		/// How fast to approach the ideal position when panning (is position is not instantly teleported to start with)
		/// </summary>
		public float SmoothPanningSpeed = 12f;
		/// <summary>
		/// Control the acceleration of the smooth panning
		/// </summary>
		public float DragAcceleration = 40f;
		/// <summary>
		/// Control the deceleration of smooth panning
		/// </summary>
		public float DragDeceleration = 15f;
		/// <summary>
		/// Optional camera's rectangular move area. If non-null, the camera's lookat position will be constrained to that bounding rectangle
		/// </summary>
		public BoxCollider MoveArea = null;
		/// <summary>
		/// Allow user input?
		/// </summary>
		public bool AllowUserInput = true;
		/// <summary>
		/// Speed of zoom interpolation correposonding to when zooming is animated
		/// </summary>
		public float SmoothZoomingSpeed = 5f;
		/// <summary>
		/// Smoothly interpolate Yaw?
		/// </summary>
		public bool SmoothYawing = true;
		/// <summary>
		/// How fast to rotate around the target
		/// </summary>
		public float SmoothYawingSpeed = 10f;
		/// <summary>
		/// Smoothly interpolate Tilt?
		/// </summary>
		public bool SmoothPitching = true;
		/// <summary>
		/// How fast to pitch toward the camera
		/// </summary>
		public float SmoothPitchingSpeed = 10f;
		/// <summary>
		/// List of cameras in the stack
		/// </summary>
		public List<Camera> Cameras = new List<Camera>();

		// Private members
		private float _distance = 10;
		private float _idealDistance;
		private float _yaw = 45;
		private float _idealYaw;
		private float _pitch = 45f;
		private float _idealPitch;
		private Vector3 _idealPosition = Vector3.zero;

		private Vector2 _linearVelocity = Vector2.zero;
		private bool _isYawing;
		private bool _isPitching;
		private bool _isZooming;
		private bool _isPanning;
		private bool _isEdgePanning;
		private bool _useLinearVelocity;
		private DragGesture _dragGesture = null;

		private GestureForwardEvents _gestureForwardEvent;
		private float _nextDragTime;

		[SerializeField]
		private Vector3 _targetPosition;
		[SerializeField]
		private Vector3 _targetOffset;
		[SerializeField]
		private Transform _target = null;
		/// <summary>
		/// Enable to lock the pitch to the targets angle
		/// </summary>
		public bool UseTargetAngle;
		[SerializeField]
		private float _targetAngle;
		[SerializeField]
		private Vector3 _panningOffset;

		/// <summary>
		/// Current lookat position, constrained to the move area
		/// </summary>
		public Vector3 TargetPosition {
			get { return _targetPosition; }
			set {
				_targetPosition = ConstrainToMoveArea (value);
			}
		}

		public Vector3 TargetOffset {
			get { return _targetOffset; }
			set { _targetOffset = value; }
		}

		public Transform Target {
			get { return _target; }
			set { _target = value; }
		}

		public float TargetAngle
		{
			get { return _targetAngle; }
			set { _targetAngle = value; }
		}

		public Vector3 PanningOffset
		{
			get { return _panningOffset; }
			set { _panningOffset = value; }
		}

		public bool ClampYawAngle;

		/// <summary>
		/// Current yaw angle in degrees, clamped between MinYaw & MaxYaw
		/// </summary>
		public float Yaw
		{
			get { return _yaw; }
			private set
			{
				_yaw = value;
			}
		}
		/// <summary>
		/// Yaw angle to reach when SmoothYawing is enabled
		/// </summary>
		public float IdealYaw
		{
			get
			{
				// With target locking on, the yaw follows the target's heading plus the
				// user-twisted offset, and the stored _idealYaw is ignored.
				if (UseTargetAngle && _target != null)
				{
					var angle = _target.forward.AngleWith(Vector3.forward);
					return angle + _targetAngle;
				}
				return _idealYaw;
			}
			set
			{
				// ClampAngle only folds a value back once, from beyond ±360, before clamping, so
				// very large values are clamped rather than wrapped.
				_idealYaw = ClampYawAngle ? ClampAngle(value, MinYaw, MaxYaw) : value;
			}
		}
		/// <summary>
		/// Whether or not the user is twisting
		/// </summary>
		public bool IsYawing { get { return _isYawing; } }

		[NonSerialized]
		public float LastYaw;

		/// <summary>
		/// Current pitch angle in degrees, clamped between MinPitch & MaxPitch
		/// </summary>
		public float Pitch
		{
			get { return _pitch; }
			private set
			{
				_pitch = value;
			}
		}
		/// <summary>
		/// Pitch angle to reach when SmoothTilting is true
		/// </summary>
		public float IdealPitch
		{
			get { return _idealPitch; }
			set
			{
				_idealPitch = ClampPitchAngle ? ClampAngle(value, MinPitch, MaxPitch) : value;
			}
		}
		/// <summary>
		/// Whether or not the user is pitching
		/// </summary>
		public bool IsPitching { get { return _isPitching; } }

		[NonSerialized]
		public float LastPitch;

		/// <summary>
		/// Current camera distance, clamped between [MinDistance, MaxDistance]
		/// </summary>
		public float Distance
		{
			get { return _distance; }
			private set
			{
				_distance = value;
				if (Application.isPlaying && AutoPanningSensitivity && Camera.main != null)
				{
					// Units per pixel at the current distance, so a drag of one pixel moves the
					// focus by about one pixel's worth of ground. With a 60 degree field of view,
					// distance 10 and a 1080 pixel high screen: 2*10*tan(30)=11.55, over 1080
					// gives about 0.0107.
					PanningSensitivity = FrustumHeight(Camera.main.fieldOfView, _distance) / Camera.main.pixelHeight;
				}
			}
		}
		/// <summary>
		/// Distance to reach when SmoothZooming is enabled
		/// </summary>
		public float IdealDistance { 
			get { return _idealDistance; } 
			set { _idealDistance = Mathf.Clamp(value, MinDistance, MaxDistance); } 
		}
		/// <summary>
		/// Whether or not the user is pinching
		/// </summary>
		public bool IsZooming { get { return _isZooming; } }

		public bool InvertPanningDirections;

		[NonSerialized]
		public float LastDistance;

		public bool AutoPanningSensitivity;

		public Transform PanningPlane;

		public void SetLastDistance(float distance)
		{
			LastDistance = distance;
		}

		public void RestoreDistance()
		{
			// A stored value of zero is taken to mean nothing was saved, and it is skipped.
			if(LastDistance != 0)
			{
				IdealDistance = LastDistance;
			}
		}

		/// <summary>
		/// Whether or not the camera is panning due to the user dragging an edge of the screen
		/// </summary>
		public bool IsEdgePanning { get { return _isEdgePanning; } }
		/// <summary>
		/// Whether or not the user is dragging the screen for panning purpose
		/// </summary>
		public bool IsPanning { get { return _isPanning; } }
		/// <summary>
		/// Position to reach if smooth panning is enabled
		/// </summary>
		public Vector3 IdealPosition { 
			get {
				if(_target != null)
				{
					return _target.position;
				}
				else
				{
					return _idealPosition;
				}
			}
			set {
				_idealPosition = value; 
			}
		}

		/// <summary>
		/// Enable to make the panning be smooth instead of instant
		/// </summary>
		public bool SmoothPanning;

		[NonSerialized]
		public Vector3 LastPosition;

		/// <summary>
		/// Enable to make zooming smooth instead of instant
		/// </summary>
		public bool SmoothZooming;

		/// <summary>
		/// Whether or not the player is currently using the camera
		/// </summary>
		public bool IsDragging { get { return _dragGesture != null; } }
		
		[SerializeField]
		GameObject _selection;
		public GameObject Selection {
			get { return _selection; }
			set { _selection = value; }
		}
		
		public delegate void OnPanningEventHandler(UnityObject sender, Vector3 move);
		public event OnPanningEventHandler Panning;
		
		public event EventHandler Panned;
		
		public delegate void OnZoomingEventHandler(UnityObject sender, float distance);
		public event OnZoomingEventHandler Zooming;
		
		public event EventHandler Zoomed;
		
		public delegate void OnPitchingEventHandler(UnityObject sender, float pitch);
		public event OnPitchingEventHandler Pitching;
		
		public delegate void OnYawingEventHandler(UnityObject sender, float yaw);
		public event OnYawingEventHandler Yawing;
		
		// Events
		public event Gesture.EventHandler Tap;

		public ScreenRaycaster Raycaster;

		public LayerMask CollisionLayerMask;

		/// <summary>
		/// The PanningPlane has to be set before UpdatePanningPlane runs. Ideal values are set
		/// first so their clamps also apply to the current values.
		/// </summary>
		public void SetInitialValues()
		{
			if(!PanningPlane)
			{
				PanningPlane = transform;
			}
			UpdatePanningPlane();
			IdealDistance = InitialDistance;
			Distance = IdealDistance;

			IdealPitch = InitialPitch;
			Pitch = IdealPitch;

			IdealYaw = InitialYaw;
			Yaw = IdealYaw;

			IdealPosition = TargetPosition;
		}

		void OnFingerTwist(TwistGesture gesture)
		{
			if (AllowUserInput && AllowYawing)
			{

				if (gesture.Phase == ContinuousGesturePhase.Started)
				{
					_isYawing = true;
				}
				else if (gesture.Phase == ContinuousGesturePhase.Updated)
				{
					if (_isYawing)
					{
						if (_target != null && UseTargetAngle)
						{
							// The twist is added to the offset from the target's heading, so it
							// survives the target turning.
							TargetAngle += gesture.DeltaRotation.Centimeters() * YawSensitivity;
						}else
						{
							IdealYaw += gesture.DeltaRotation.Centimeters() * YawSensitivity;
						}
					}
				}
				else
				{ // Ended or Cancelled
					_isYawing = false;
				}
			}
		}

		void OnFingerPinch(PinchGesture gesture)
		{
			if (AllowUserInput && AllowZooming)
			{
				if (gesture.Phase == ContinuousGesturePhase.Started)
				{
					_isZooming = true;
				}
				else if (gesture.Phase == ContinuousGesturePhase.Updated)
				{
					if (_isZooming)
					{
						IdealDistance -= gesture.Delta.Centimeters() * ZoomSensitivity;
						// A drag is held back for 0.25 s after each pinch update, so lifting one
						// finger of a pinch does not start a pan.
						_nextDragTime = Time.time + .25f;
					}
				}
				else
				{ // Ended or Cancelled
					_isZooming = false;
				}
			}
		}

		void OnFingerDrag(DragGesture gesture)
		{

			if (AllowUserInput && AllowPanning)
			{

				if (gesture.Phase == ContinuousGesturePhase.Started)
				{
					if (Time.time < _nextDragTime) return;
					_dragGesture = gesture;
					if (_dragGesture.Selection != null)
					{
						_gestureForwardEvent = _dragGesture.Selection.GetComponent<GestureForwardEvents>();
						// Objects that handle drags themselves through GestureForwardEvents keep
						// the drag, and the camera does not pan.
						if (_gestureForwardEvent != null && _gestureForwardEvent.onFingerDrag) _isPanning = false;
						else _isPanning = true;
					}
					else
					{
						_isPanning = true;
					}
					// A new drag takes over at once with no leftover glide.
					_useLinearVelocity = false;
				}
				else if (gesture.Phase == ContinuousGesturePhase.Ended)
				{
					_dragGesture = null;
					_gestureForwardEvent = null;
					_isPanning = false;
					_useLinearVelocity = true;
				}

				if (Time.time < _nextDragTime) return;
			}
		}
		
		void OnFingerTap(TapGesture gesture)
		{
			if (AllowUserInput && Tap != null)
			{
				Tap(gesture);
			}
		}

		void OnTwoFingerDrag(DragGesture gesture)
		{
		}
		
		protected virtual bool ShouldProcessTouch(int fingerIndex, Vector2 position)
		{
			// One hit slot per NGUI camera, each cast only against that camera's layer. A touch
			// over any UI collider is kept away from the camera gestures.
			var hits = new RaycastHit[UICamera.list.size];
			for (var i = 0; i < UICamera.list.size; i++)
			{
				var cam = UICamera.list[i].GetComponent<Camera>();
				var ray = cam.ScreenPointToRay(position);
				Physics.Raycast(ray, out hits[i], float.MaxValue, 1 << cam.gameObject.layer);
			}
			
			var raycast = true;
			foreach (var h in hits)
			{
				if (h.collider != null)
				{
					raycast = false;
					break;
				}
			}
			
			return raycast;
		}

		protected void Awake()
		{
			// Only the first instance is kept. A later one removes this component, and its other
			// components stay on its GameObject.
			if(Instance)
			{
				Destroy(this);
				return;
			}
			
			Instance = this;
			if(Application.isPlaying)
			{
				DontDestroyOnLoad(gameObject);
			}

			if(Raycaster == null)
			{
				Raycaster = GetComponentInChildren<ScreenRaycaster>();
			}
			
			if(FingerGestures.Instance != null)
			{
				// Set only when FingerGestures already exists, so the touch filter depends on the
				// order in which Awake runs.
				FingerGestures.GlobalTouchFilter = ShouldProcessTouch;
			}
			
			SetInitialValues();
		}
		
		public static CameraController Instance;

		/// <summary>
		/// Returns the calculated state of the camera. This state should be used to check where the camera wants to be at each late update.
		/// </summary>
		public CalculatedState CalculatedState { get { return _calculatedState; } }

		// Internals
		private readonly CalculatedState _calculatedState = new CalculatedState();

		void LateUpdate()
		{
			LateUpdateParameters();

			// The getter returns the field as it is; the move-area limit was applied when the
			// value was set.
			CalculatedState.currentTargetPosition = TargetPosition;
			CalculatedState.lookAtPosition = CalculatedState.currentTargetPosition + TargetOffset;

			CalculatedState.desiredDistance = Distance;
			CalculatedState.desiredRotation = Quaternion.Euler(Pitch, Yaw, 0);
			CalculatedState.desiredDirection = CalculatedState.desiredRotation * Vector3.back;

			CalculatedState.hasCollisionHit = false;

			// A mask of zero turns collision off and the camera keeps its full distance.
			if(CollisionLayerMask != 0)
			{
				CalculatedState.hasCollisionHit = Physics.Raycast(
					CalculatedState.lookAtPosition,
					CalculatedState.desiredDirection,
					out CalculatedState.collisionHit,
					IdealDistance,
					CollisionLayerMask
				);

				if(CalculatedState.hasCollisionHit)
				{
					// Stops the camera 0.1 units in front of the surface it hit so the near plane
					// does not cut into it.
					CalculatedState.hitDistance = CalculatedState.collisionHit.distance - 0.1f;

					// Collision can only pull the camera in, never push it out past the current
					// distance. The ray is cast to IdealDistance rather than Distance, so hits
					// during a zoom-out are found early.
					if(CalculatedState.hitDistance < CalculatedState.desiredDistance)
					{
						CalculatedState.desiredDistance = CalculatedState.hitDistance;
					}
				}
			}

			CalculatedState.cameraPosition = CalculatedState.lookAtPosition + CalculatedState.desiredDistance * CalculatedState.desiredDirection;
			// The panning offset is applied in camera space after the collision test, so the
			// shifted position is not tested for collision.
			CalculatedState.desiredPosition = CalculatedState.cameraPosition + CalculatedState.desiredRotation * PanningOffset;


			//update each camera
			for(int i = 0; i < Cameras.Count; i++)
			{
				Cameras[i].transform.rotation = CalculatedState.desiredRotation;
				Cameras[i].transform.position = CalculatedState.desiredPosition;
			}
		}

		/// <summary>
		/// Update state parameters.
		/// </summary>
		void LateUpdateParameters()
		{
			// update pan state
			if (AllowPanning)
			{
				var moveAmount = Vector2.zero;

				var dt = DragDeceleration;

				if (IsDragging)
				{
					// A drag that began on a selected object (and so is not panning) only moves
					// the camera by edge panning. Any other drag moves it directly by the finger's
					// delta.
					if (Selection != null && !IsPanning)
					{
						if (_dragGesture.Selection != null)
						{
							_isEdgePanning = false;

							// check if we can edge pan, ie if the dragged object is near an edge of the screen
							var p = Camera.main.ScreenToViewportPoint(new Vector3(_dragGesture.Position.x,_dragGesture.Position.y));
							// Edge panning starts when the drag point is in the outer 20% of the
							// viewport on any side. For example, x=0.9 gives a move of
							// -EdgePanningSensitivity*0.4 on x, and the move grows toward the
							// edge.
							if(p.x >= 0.8f || p.x <= 0.2f || p.y >= 0.8f || p.y <= 0.2f)
							{
								// calculate move vector to make the camera pan towards the drag direction
								moveAmount = -1 * EdgePanningSensitivity * new Vector2(p.x - 0.5f, p.y - 0.5f);
								_isEdgePanning = true;
								_isPanning = false;
							}
						}
					}
					else
					{
						moveAmount = PanningSensitivity * _dragGesture.DeltaMove;
						_isEdgePanning = false;
						_isPanning = true;
					}

					// Accelerate while a finger is down and decelerate once it lifts, so the
					// leftover velocity eases out after release.
					dt = DragAcceleration;
				}

				// While a drag is active the velocity follows the input exactly. After release it
				// is eased toward zero at DragDeceleration per second.
				if (_useLinearVelocity)
				{
					_linearVelocity = Vector2.Lerp(_linearVelocity, moveAmount, Time.deltaTime * dt);
				}
				else
				{
					_linearVelocity = moveAmount;
				}

				var deltaMove = _linearVelocity;

				// Forward movement is divided by sin(pitch) so a screen drag covers the same
				// ground distance at shallow angles; at 30 degrees the forward part is doubled,
				// and a pitch of 0 divides by zero.
				var delta = deltaMove.x * PanningPlane.right + deltaMove.y * PanningPlane.forward / Mathf.Sin( _pitch * Mathf.Deg2Rad);

				if(InvertPanningDirections)
				{
					delta = -delta;
				}

				// IdealPosition's setter writes the stored field even when a Target is set, but
				// the getter then returns the target's position, so panning has no visible effect
				// while following a target.
				IdealPosition -= delta;
				IdealPosition = ConstrainToMoveArea(IdealPosition);

				if (SmoothPanning && SmoothPanningSpeed > 0)
				{
					TargetPosition = Vector3.Lerp(TargetPosition, IdealPosition, Time.deltaTime * SmoothPanningSpeed);

						var diff = TargetPosition - IdealPosition;
						var sqrMagnitude = diff.sqrMagnitude;
						// Within 0.01 units of the goal the animated move counts as done. This
						// clears the flags set by FlyTo, gives input back to the user and raises
						// Panned once.
						if (sqrMagnitude < 0.0001f)
						{
							_isPanning = false;
							SmoothPanning = false;
							AllowUserInput = true;

							if (Panned != null)
							{
								Panned(this, EventArgs.Empty);
							
							}
						}
					
				}
				else
				{
					TargetPosition = IdealPosition;
				}
				if (_isPanning && Panning != null)
				{
					Panning(this, delta);
				}
			}

			// update zoom state
			if (AllowZooming)
			{
				if (SmoothZooming && SmoothZoomingSpeed > 0)
				{
					Distance = Mathf.Lerp(Distance, IdealDistance, Time.deltaTime * SmoothZoomingSpeed);

					// check if we've reached the ideal distance
						var sqrMagnitude = Mathf.Abs(Distance - IdealDistance);
						// Despite its name this holds an absolute difference. Once it is under
						// 0.01 the animated zoom ends, input is given back and Zoomed is raised.
						if (sqrMagnitude < 0.01f)
						{
							_isZooming = false;
							SmoothZooming = false;

							AllowUserInput = true;

							if (Zoomed != null)
							{
								Zoomed(this, EventArgs.Empty);
								
							}
						}
				}
				else
				{
					Distance = IdealDistance;
				}

				if (_isZooming && Zooming != null)
				{
					Zooming(this, IdealDistance);
				}
			}

			// update rotation state
			if (AllowYawing)
			{
				if (SmoothYawing && SmoothYawingSpeed > 0)
				{
						Yaw = Mathf.LerpAngle(Yaw, IdealYaw, Time.deltaTime * SmoothYawingSpeed);
				}
				else
				{
					Yaw = IdealYaw;
				}

				if (_isYawing && Yawing != null)
				{
					Yawing(this, IdealYaw);
				}
			}
			
			// update tilt state
			if (AllowPitching)
			{
				// Refreshed before the pitch changes, so the plane follows the main camera's tilt
				// from the last frame.
				UpdatePanningPlane();

				if (SmoothPitching && SmoothPitchingSpeed > 0)
				{
						Pitch = Mathf.LerpAngle(Pitch, IdealPitch, Time.deltaTime * SmoothPitchingSpeed);
				}
				else
				{
					Pitch = IdealPitch;
				}

				if (_isPitching && Pitching != null)
				{
					Pitching(this, IdealPitch);
				}
			}
		}

		private void UpdatePanningPlane()
		{
			// Tilts the plane back by the camera's pitch so its forward axis lies flat along the
			// ground. This needs Camera.main; if it is absent, this throws.
			PanningPlane.localRotation = Quaternion.Euler(-1 * Camera.main.transform.localEulerAngles.x, 0, 0);
		}

		public Vector3 ConstrainToPanningPlane(Vector3 p)
		{
			return Vector3.ProjectOnPlane(p, PanningPlane.up);
		}
		
		[Obsolete("Use FlyTo")]
		public void TeleportTo(Vector3 worldPos)
		{
			FlyTo(worldPos, false);
		}

		public void FlyTo(Vector3 worldPos, bool animate = true)
		{
			if (AllowPanning)
			{
				if (animate)
				{
					_isPanning = true;
					SmoothPanning = true;

					// Input stays off until LateUpdateParameters sees the position arrive. If
					// AllowPanning turns off mid-flight, input is never given back.
					AllowUserInput = false;

					IdealPosition = worldPos;
				}
				else
				{
					SmoothPanning = false;
				
					var p = worldPos;
					IdealPosition = p;
					TargetPosition = p;
				}
			}
		}

		public void ZoomTo(float distance, bool animate = true)
		{
			if (animate)
			{
				_isZooming = true;
				SmoothZooming = true;
				
				// Input is given back only when the zoom reaches its goal, and only while
				// AllowZooming is on.
				AllowUserInput = false;
				// Saves the old distance so that RestoreDistance can return to it after the
				// animation.
				LastDistance = IdealDistance;
				IdealDistance = distance;
			}
			else
			{
				SmoothZooming = false;
				
				var d = distance;
				IdealDistance = d;
				Distance = d;
			}
		}

		public Vector3 ConstrainToMoveArea(Vector3 p)
		{
			if (MoveArea != null && MoveArea.enabled)
			{
				var yaw = MoveArea.transform.eulerAngles.y;
				// Rotates the point into the box's frame, clamps it on x and z, then rotates it
				// back. The height of the point is never clamped.
				p = Quaternion.AngleAxis(yaw, Vector3.up) * p;

				var center = Quaternion.AngleAxis(yaw, Vector3.up) * MoveArea.bounds.center;
				{   // IMPORTANT: the bounding volume is untransformed and aligned on its local forward axis!
					// World bounds are scaled by cos(yaw) to approximate the local size. At 0
					// degrees they are unchanged, and at 90 degrees they collapse to zero.
					var extents = MoveArea.bounds.extents * Mathf.Cos(yaw * Mathf.Deg2Rad);
					p.x = Mathf.Clamp(p.x, center.x + extents.x * -1, center.x + extents.x);
					p.z = Mathf.Clamp(p.z, center.z + extents.z * -1, center.z + extents.z);

					p = Quaternion.AngleAxis(-yaw, Vector3.up) * p;
				}
			}

			return p;
		}

		protected virtual void OnDrawGizmos()
		{
			Gizmos.color = Color.white;
			// Draws the last computed state, so in edit mode it shows whatever LateUpdate produced
			// most recently.
			Gizmos.DrawWireSphere(CalculatedState.currentTargetPosition, 0.1f);

			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(CalculatedState.lookAtPosition, 0.1f);

			var idealCameraPos = CalculatedState.lookAtPosition + IdealDistance * CalculatedState.desiredDirection;
			Gizmos.color = Color.red;
			Gizmos.DrawLine(CalculatedState.lookAtPosition, idealCameraPos);

			Gizmos.color = Color.green;
			Gizmos.DrawLine(CalculatedState.lookAtPosition, CalculatedState.cameraPosition);

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(CalculatedState.cameraPosition, CalculatedState.desiredPosition);
		}

		protected virtual void OnDrawGizmosSelected()
		{
		}

		public static float ClampAngle(float angle, float min, float max)
		{
			if (angle < -360f)
				angle += 360f;
			
			if (angle > 360f)
				angle -= 360f;
			return Mathf.Clamp(angle, min, max);
		}

		public static float FrustumHeight(float fov, float distance)
		{
			// Visible height at a distance. Field of view 60 at distance 10 gives 11.55 units.
			return 2.0f * distance * Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
		}

		public static float FrustumDistance(float fov, float height)
		{
			// get distance by its oposite & angle.
			return height * 0.5f / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad); 
		}

		public static float FrustumFOV(float height, float distance)
		{
			// Full vertical angle in degrees that takes in the given height at that distance.
			return 2.0f * Mathf.Atan(height * 0.5f / distance) * Mathf.Rad2Deg;
		}
	}
}
