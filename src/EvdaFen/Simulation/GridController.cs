/*
 * Keeps a placed object snapped to a grid and tracks whether its footprint overlaps occupied
 * cells. During a drag, OnFingerDrag turns the tracked finger's screen position into a ray and
 * raises FingerDragged. OnFingerDragged takes such a ray, raycasts it against the grid object's
 * layer, clamps and aligns the hit point, assigns Position and re-checks overlap. Position and
 * Rotation keep an ideal value during play and write the transform directly in edit mode, raising
 * change events only while the component is enabled. Register and Unregister mark or clear the
 * footprint's cells in the GridSystem, and SaveLastTransform with RestoreFromLastTransform lets a
 * move be rolled back.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EvdaFen.Simulation
{
    [ExecuteInEditMode]
    [SelectionBase]
    public class GridController : MonoBehaviour
    {
        /// <summary>
        /// Finger captured when a drag starts; Updated phases from any other finger are ignored.
        /// </summary>
        private FingerGestures.Finger _draggingFinger;
        [SerializeField]
        public GridSystem GridSystem;
        /// <summary>
        /// False by default, and while false, drag updates raise no FingerDragged event.
        /// </summary>
        private bool _allowDragging;

        private bool _isIntersect;

        [System.Serializable]
        public class IntersectChangedEvent : UnityEvent<bool> { }
        public IntersectChangedEvent IsIntersectChanged;

        /// <summary>
        /// Position returns this during play, so it can differ from transform.position when a
        /// subclass's ChangePosition does not write the transform at once.
        /// </summary>
        private Vector3 _IdealPosition;

        [System.Serializable]
        public class PositionChangedEvent : UnityEvent<Vector3, Vector3> { }
        public PositionChangedEvent PositionChanged;

        private Vector3 _IdealRotation;

        [System.Serializable]
        public class RotationChangedEvent : UnityEvent<Vector3, Vector3> { }
        public RotationChangedEvent RotationChanged;

        /// <summary>
        /// Passed to GridSystem.SetOccupied by Register and Unregister as the occupied type.
        /// </summary>
        public int OccupiedType;

        /// <summary>
        /// Footprint in cells before rotation; Scale swaps its x and z after an odd number of
        /// quarter turns.
        /// </summary>
        public Vector3 Size;
        /// <summary>
        /// Layer passed to GridSystem.IsOccupied by CheckIntersect.
        /// </summary>
        public int GridLayer;
        /// <summary>
        /// When true and a GridSystem is set, Clamp keeps x and z between 0.1 and the grid's Size
        /// minus 0.1.
        /// </summary>
        public bool ClampPosition;
        /// <summary>
        /// When true, Align returns positions unchanged instead of snapping them to the grid.
        /// </summary>
        public bool FreePlacement;

        /// <summary>
        /// Snapshot written by SaveLastTransform and read by RestoreFromLastTransform;
        /// NonSerialized, so it is not saved with the scene.
        /// </summary>
        [System.NonSerialized]
        public Vector3 LastPosition;

        [System.NonSerialized]
        public Vector3 LastRotation;

        [System.NonSerialized]
        public Vector3 LastScale;

        public bool AllowDragging
        {
            get
            {
                return _allowDragging;
            }
            set
            {
                _allowDragging = value;
            }
        }

        public bool IsIntersect
        {
            get
            {
                return _isIntersect;
            }
            set
            {
                if (_isIntersect == value)
                    return;

                _isIntersect = value;
                // While disabled the value still changes, but listeners are not told.
                if (enabled)
                    IsIntersectChanged.Invoke(value);
            }
        }

        public Vector3 Position
        {
            get
            {
                if (Application.isPlaying)
                {
                    return _IdealPosition;
                }
                else
                {
                    return transform.position;
                }
            }
            set
            {
                if (Application.isPlaying)
                {
                    //在运行时, 直接将物品放置到目标点(即不使用缓动效果)
                    if (_IdealPosition == value)
                        return;

                    var oldValue = _IdealPosition;
                    _IdealPosition = value;

                    // The base ChangePosition writes transform.position immediately; overrides
                    // decide how the transform follows _IdealPosition.
                    ChangePosition(value);

                    if (enabled)
                        PositionChanged.Invoke(oldValue, value);
                }
                else
                {
                    //否则直接赋值position
                    if (transform.position == value)
                        return;

                    var oldValue = transform.position;
                    // _IdealPosition is set too, so it matches the transform.
                    _IdealPosition = value;
                    transform.position = value;

                    if (enabled)
                        PositionChanged.Invoke(oldValue, value);
                }
            }
        }
        protected virtual void ChangePosition(Vector3 value)
        {
            transform.position = value;
        }


        public virtual Vector3 Rotation
        {
            get
            {
                if (UnityEngine.Application.isPlaying)
                {
                    return _IdealRotation;
                }
                else
                {
                    return transform.eulerAngles;
                }
            }
            set
            {
                if (Application.isPlaying)
                {
                    //在运行时, 直接将物品放置到目标点(即不使用缓动效果)
                    if (_IdealRotation == value)
                        return;

                    var oldValue = _IdealRotation;
                    _IdealRotation = value;

                    ChangeRotation(value);

                    if (enabled)
                        RotationChanged.Invoke(oldValue, value);
                }
                else
                {
                    //否则直接赋值eulerAngles
                    if (transform.eulerAngles == value)
                        return;


                    // Unity reports eulerAngles in the 0 to 360 range, so a value such as -90
                    // never equals it and always causes an assignment and an event.
                    var oldValue = transform.eulerAngles;
                    _IdealRotation = value;
                    transform.eulerAngles = value;

                    if (enabled)
                        RotationChanged.Invoke(oldValue, value);

                }
            }
        }
        protected virtual void ChangeRotation(Vector3 value)
        {
            transform.eulerAngles = value;
        }

        public virtual Vector3 Scale
        {
            get
            {
                float rotateY = this.Rotation.y;//轉向 y 軸
                return GetScale(rotateY);
            }
        }

        /// <summary>
        /// Example: Size (2,1,3) at rotateY 90 is one turn, odd, giving (3,1,2); at 180 it is two
        /// turns, giving (2,1,3); at -90 it is -1 turns, and -1 % 2 is -1, so it is also swapped.
        /// </summary>
        public Vector3 GetScale(float rotateY)
        {
            Vector3 value = Vector3.zero;
            int times = GetTurns(rotateY);
            if (times % 2 == 0)
            {
                value = new Vector3(Size.x, Size.y, Size.z);
            }
            else
            {
                value = new Vector3(Size.z, Size.y, Size.x);
            }

            return value;
        }
        /// <summary>
        /// Rounds to the nearest quarter turn, e.g. 46 / 90 is about 0.51, which gives 1.
        /// </summary>
        protected int GetTurns(float rotateY)
        {
            return Mathf.RoundToInt(rotateY / 90);
        }


        /// <summary>
        /// Seeds the ideal values from the scene placement so the first setter call compares
        /// against where the object really is.
        /// </summary>
        protected virtual void Awake()
        {
            _IdealPosition = transform.position;
            _IdealRotation = transform.eulerAngles;
        }

        /// <summary>
        /// Snaps the object onto the grid first, then records that aligned state as the restore
        /// point.
        /// </summary>
        protected virtual void Start()
        {
            Align();
            SaveLastTransform();
        }
        /// <summary>
        /// With ExecuteInEditMode this also runs in the editor; it falls back to the singleton grid
        /// only when none was assigned.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (!this.GridSystem && GridSystem.Instance)
                this.GridSystem = GridSystem.Instance;
        }
        protected virtual void OnDisable()
        {
            _isDragging = false;
        }
        protected virtual void OnDestroy()
        {

        }

        private bool _isDragging;

        public FingerDraggedEvent FingerDragged;
        /// <summary>
        /// Started records the finger, Updated raises FingerDragged with a ray, and Ended clears
        /// the dragging flag.
        /// </summary>
        private void OnFingerDrag(DragGesture gesture)
        {
            if (!this.enabled)
                return;

            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
                // Only the gesture's first finger is tracked.
                _draggingFinger = gesture.Fingers[0];
            }
            else if (gesture.Phase == ContinuousGesturePhase.Updated)
            {

                if (gesture.Fingers[0] != _draggingFinger)
                    return;

                if (!AllowDragging)
                    return;

                if (!_isDragging)
                    _isDragging = true;


                // Needs a camera tagged as main; the ray starts at that camera and passes through
                // the finger's screen position.
                var ray = Camera.main.ScreenPointToRay(_draggingFinger.Position);

                FingerDragged.Invoke(ray);

                return;


            }
            else if (gesture.Phase == ContinuousGesturePhase.Ended)
            {
                _isDragging = false;
            }
        }


        [System.Serializable]
        public class FingerDraggedEvent : UnityEvent<Ray>
        {

        }
        /// <summary>
        /// Keeps the current y and takes x and z from the hit point; with no grid or no hit within
        /// 1000 units, the current position is just clamped and realigned.
        /// </summary>
        public void OnFingerDragged(Ray ray)
        {
            Vector3 targetPosition = this.Position;

            RaycastHit hitInfo;
            // The mask hits only the grid object's layer, e.g. layer 8 gives 1 << 8 = 256.
            if (this.GridSystem && Physics.Raycast(ray, out hitInfo, 1000f, 1 << GridSystem.gameObject.layer))
            {
                Vector3 point = hitInfo.point;
                targetPosition = new Vector3(point.x,
                    targetPosition.y, hitInfo.point.z);
            }

            //targetPosition 格頭Align
            targetPosition = Clamp(targetPosition);
            // Clamping before aligning keeps the snapped result near the grid area instead of
            // snapping an out-of-range point.
            Position = Align(targetPosition);

            // IsIntersect raises its event only if the overlap result changed at the new position.
            CheckIntersect();
        }


        /// <summary>
        /// GridSystem.Align is given the rotated footprint from Scale, and its y axis is left
        /// unaligned.
        /// </summary>
        public virtual Vector3 Align(Vector3 targetPosition)
        {
            if (this.GridSystem && !FreePlacement)
            {
                targetPosition = this.GridSystem.Align(targetPosition,this.Scale);
            }

            return targetPosition;
        }
        /// <summary>
        /// Example: with a grid Size.x of 10, x is held to 0.1 through 9.9, while y is never
        /// touched.
        /// </summary>
        public Vector3 Clamp(Vector3 targetPosition)
        {
            if (this.GridSystem && this.ClampPosition)
            {
                targetPosition.x = Mathf.Clamp(targetPosition.x, 0.1f, this.GridSystem.Size.x - 0.1f);
                targetPosition.z = Mathf.Clamp(targetPosition.z, 0.1f, this.GridSystem.Size.z - 0.1f);
            }

            return targetPosition;
        }

        /// <summary>
        /// Snaps the current position in place; the Position setter raises PositionChanged only if
        /// the value moved.
        /// </summary>
        public void Align()
        {
            Vector3 targetPos = Clamp(this.Position);

            this.Position = Align(targetPos);

        }
        /// <summary>
        /// Without a GridSystem, this returns the last stored result unchanged.
        /// </summary>
        public virtual bool CheckIntersect()
        {
            if (this.GridSystem)
            {
                this.IsIntersect = this.GridSystem.IsOccupied(this.Position, this.Scale, GridLayer);
            }

            return this.IsIntersect;
        }
        /// <summary>
        /// The transform is saved before aligning, so the Last values hold the unaligned state, and
        /// then the aligned footprint's cells are marked.
        /// </summary>
        public virtual void Register()
        {
            SaveLastTransform();

            Align();

            if (this.GridSystem)
            {
                GridSystem.SetOccupied(this.Position, this.Scale, true, this.OccupiedType);
            }
        }
        /// <summary>
        /// Cells are cleared under the current Position and Scale, so this has to run before the
        /// object is moved or rotated away from where it was registered.
        /// </summary>
        public virtual void Unregister()
        {
            Align();

            if (this.GridSystem)
            {
                GridSystem.SetOccupied(this.Position, this.Scale, false, this.OccupiedType);
            }
        }

        /// <summary>
        /// Empty hooks in the base class.
        /// </summary>
        public virtual void ShowOccupied() { }
        public virtual void HideOccupied() { }

        public void SaveLastTransform()
        {
            LastScale = Scale;
            LastPosition = Position;
            LastRotation = Rotation;
        }

        /// <summary>
        /// Rotation is restored before Position; Scale is derived from Rotation, so LastScale needs
        /// no write-back.
        /// </summary>
        public void RestoreFromLastTransform()
        {
            Rotation = LastRotation;
            Position = LastPosition;
        }

        /// <summary>
        /// Draws the footprint flat at Position by zeroing its height.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;

            var pos = Position;
            var scale = Scale;
            scale.y = 0;
 
            Gizmos.DrawWireCube(pos, scale);
        }
    }
}
