using GridFramework.Vectors;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;


namespace EvdaFen.Simulation
{
    /// <summary>
    /// GridSystem是建立在 GridFramework 框架之上的组件
    /// 一个GridSystem对应一个GridFramework的GridManager
    /// </summary>
    public class GridSystem : MonoBehaviour
    {
        /// <summary>
        /// Single scene-wide grid; later copies remove themselves in Awake.
        /// </summary>
        public static GridSystem Instance;

        /// <summary>
        /// Number of occupancy layers a grid holds.
        /// </summary>
        public const int MaxLayers = 16;
        #region Occupied visual


        private bool _showOccupied;
        private List<int> _occupiedLayersToShow;

        public bool ShowOccupied
        {
            get
            {
                return _showOccupied;
            }
            set
            {
                if (_showOccupied == value)
                    return;

                _showOccupied = value;
                // Re-applies the current layer list each time visibility flips.
                SetShowOccupied(_showOccupied, _occupiedLayersToShow);
            }
        }

        //add layer(s) to show
        public void AddOccupiedLayersToShow(params int[] layers)
        {
            // A null array is ignored. Duplicates are skipped so every layer is listed at most
            // once.
            if (layers != null)
            {
                foreach (var layer in layers)
                {
                    if (!_occupiedLayersToShow.Contains(layer))
                        _occupiedLayersToShow.Add(layer);
                }
                SetShowOccupied(_showOccupied, _occupiedLayersToShow);
            }

        }

        //remove layer(s) to show
        public void RemoveOccupiedLayersToShow(params int[] layers)
        {
            if (layers != null)
            {
                foreach (var layer in layers)
                {
                    _occupiedLayersToShow.Remove(layer);
                }
                SetShowOccupied(_showOccupied, _occupiedLayersToShow);
            }
        }

        //set the final layers to show
        public void SetOccupiedLayersToShow(params int[] layers)
        {
            // Cleared even when layers is null, so passing null leaves no layers to show.
            _occupiedLayersToShow.Clear();
            if (layers != null)
            {
                foreach (var layer in layers)
                {
                    if (!_occupiedLayersToShow.Contains(layer))
                        _occupiedLayersToShow.Add(layer);
                }
            }
            SetShowOccupied(_showOccupied, _occupiedLayersToShow);
        }

        #endregion

        #region Grid Line

        private bool _showLine;
        public bool ShowLine
        {
            get
            {
                return _showLine;
            }
            set
            {
                if (_showLine == value)
                    return;

                _showLine = value;
                SetShowLine(_showLine);
            }
        }

        public float LineWidth = 1;
        public Color LineColor = Color.green;
        public Material LineMaterial;
        private VectorLine _gridLine;
        private GameObject _gridLineObject;

        #endregion
        #region Grid

        [SerializeField]
        public GFRectGrid Grid;

        #endregion

        public Vector3 Size;

        #region Math

        /// <summary>
        /// 图示：
        /// 
        /// ■■■■  2: nearest - (scale.x-1)/2
        /// ■■■■  1
        /// ■■■■  0:nearest
        /// 
        /// (odd)
        /// 
        /// 
        /// ■■■■■ 1: nearest - scale.x/2 + 0.5
        /// ■■■■■ 0: nearest
        /// 
        /// (even)
        /// </summary>
        /// <param name="position"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public IEnumerable<int[]> BreakUpObstacle(Vector3 position, Vector3 scale)
        {
            // Sizes are rounded to whole cells and never below 1. A 0.4 footprint still covers one
            // cell.
            int obstacleScaleX = Mathf.Max(1, Mathf.RoundToInt(scale.x));
            int obstacleScaleZ = Mathf.Max(1, Mathf.RoundToInt(scale.z));
            Vector3 shift = new Vector3();
            // Offset from the center to the first cell center: size 3 gives -1, covering -1, 0, 1.
            // Size 4 gives -1.5, covering -1.5 to 1.5.
            shift.x = obstacleScaleX % 2 != 0 ? -(obstacleScaleX - 1) * 0.5f : (-obstacleScaleX) * 0.5f + 0.5f;
            shift.z = obstacleScaleZ % 2 != 0 ? -(obstacleScaleZ - 1) * 0.5f : (-obstacleScaleZ) * 0.5f + 0.5f;
            var shiftedPosition = position + shift;
            //如果 offset 是 2 : 最后一个boundingbox的中心点 = nearestBoxG.center - (scale.x-1) * 0.5f;
            //如果 offset 是 1 : 最后一个boundingbox的中心点 = nearestBoxG.center - scale.x * 0.5f + 0.5f;
            //最后全部减掉0.5f :transform.position 实际代表的是box的center，但是为了检查方便，改用box的左下角representing
            

            for (int x = 0; x < obstacleScaleX; x++)
            {
                for (int z = 0; z < obstacleScaleZ; z++)
                {
                    // Cells are produced X-major then Z, one per cell of the footprint.
                    Vector3 obstaclePosition = shiftedPosition + new Vector3(x, 0, z);
                    int[] square = GetSquare(obstaclePosition);
                    yield return square;
                }
            }
        }

        /// <summary>
        /// Turns a point into integer cell indices: the nearest box center minus a half cell gives
        /// the box's lower-left corner, rounded to the nearest whole number.
        /// </summary>
        protected int[] GetSquare(Vector3 obstaclePosition)
        {
            Vector3 nearestBoxG = Grid.NearestBoxG(obstaclePosition);

            int[] square = new int[2];

            //find out the box where 'obstacle.center' locates
            square[0] = Mathf.RoundToInt(nearestBoxG.x - 0.5f);
            square[1] = Mathf.RoundToInt(nearestBoxG.z - 0.5f);

            return square;
        }

        public Vector3 Align(Vector3 position, Vector3 scale, BoolVector3 ignoreAxis)
        {
            return (Grid.AlignVector3(position, scale, ignoreAxis));
        }

        /// <summary>
        /// Y is never snapped, so the object keeps its height.
        /// </summary>
        public Vector3 Align(Vector3 position, Vector3 scale)
        {
            return (Grid.AlignVector3(position, scale, new BoolVector3(false, true, false)));
        }

        #endregion

        protected virtual void Awake()
        {
            // Removes only this component, not its GameObject, when a grid already exists.
            if (Instance)
            {
                Destroy(this);
            }
            else
            {
                Instance = this;


                // Layer 0 is shown by default when no layers were set.
                if (_occupiedLayersToShow == null || _occupiedLayersToShow.Count == 0)
                {
                    _occupiedLayersToShow = new List<int>();
                    _occupiedLayersToShow.Add(0);
                }
            }
        }


        protected virtual void Start()
        {

        }
        protected virtual void OnEnable()
        {
            // Widths below 1 are raised to 1.
            if (LineWidth < 1f)
                LineWidth = 1f;

            // Grid lines and occupancy overlay always start hidden on enable, whatever the
            // properties held before.
            _showLine = false;
            _showOccupied = false;
            SetShowLine(false);
            SetShowOccupied(false, _occupiedLayersToShow);
        }
        protected virtual void OnDisable()
        {

        }


        /// <summary>
        /// Determine whether the given space is  occupied ,related to default layer(layer=0)
        /// </summary>
        /// <param name="position"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        [System.Obsolete("Use IsOccupied instead")]
        public bool CalculateIntersect(Vector3 position, Vector3 scale)
        {
            return CalculateIntersect(position, scale, 0);
        }
        /// <summary>
        /// Determine whether the given space is  occupied, with given layer 
        /// </summary>
        /// <param name="position"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        [System.Obsolete("Use IsOccupied instead")]
        public bool CalculateIntersect(Vector3 position, Vector3 scale, int layer)
        {
            return IsOccupied(position, scale, layer);
        }
        /// <summary>
        ///  Determine whether the given space is  occupied ,related to default layer(layer=0)
        /// </summary>
        /// <param name="position"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public bool IsOccupied(Vector3 position, Vector3 scale)
        {
            return IsOccupied(position, scale, 0);
        }

        /// <summary>
        ///  Determine whether the given space is  occupied, with given layer 
        /// </summary>
        /// <param name="position"></param>
        /// <param name="scale"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        public bool IsOccupied(Vector3 position, Vector3 scale, int layer)
        {
            // Stops at the first blocked cell; an empty footprint is impossible because sizes are
            // at least 1.
            var pairs = BreakUpObstacle(position, scale);
            foreach (var pair in pairs)
            {
                if (IsOccupied(pair[0], pair[1], layer))
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        ///  Set if the space is occupied ,related to default layer(layer=0)
        /// </summary>
        /// <param name="position"></param>
        /// <param name="scale"></param>
        public void SetOccupied(Vector3 position, Vector3 scale, bool isOccupied, int occupiedType = 0)
        {
            SetOccupied(position, scale, 0, isOccupied, occupiedType);
        }

        /// <summary>
        ///  Set if the space is occupied, with given layer 
        /// </summary>
        /// <param name="position"></param>
        /// <param name="scale"></param>
        /// <param name="layer"></param>
        /// <param name="isOccupied"></param>
        public void SetOccupied(Vector3 position, Vector3 scale, int layer, bool isOccupied, int occupiedType = 0)
        {
            // Unlike IsOccupied, every cell of the footprint is written.
            var pairs = BreakUpObstacle(position, scale);
            foreach (var pair in pairs)
            {
                SetOccupied(pair[0], pair[1], layer, isOccupied, occupiedType);
            }
        }

        /// <summary>
        ///  Determine whether the given block is  occupied ,related to default layer(layer=0)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool IsOccupied(int x, int z)
        {
            return IsOccupied(x, z, 0);
        }

        /// <summary>
        ///  Set if the space is occupied ,related to default layer(layer=0)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <param name="isOccupied"></param>
        public void SetOccupied(int x, int z, bool isOccupied)
        {
            SetOccupied(x, z, 0, isOccupied, 0);
        }

        //layer - 公用阻礙層
        //bounding box才用到layer

        /// <summary>
        ///  Set if the space is occupied, with given layer 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <param name="layer"></param>
        /// <param name="isOccupied"></param>
        public void SetOccupied(int x, int z, int layer, bool isOccupied)
        {
            SetOccupied(x, z, layer, isOccupied, 0);
        }

        /// <summary>
        /// The base grid reports every cell as free and ignores writes; subclasses hold the actual
        /// state.
        /// </summary>
        public virtual bool IsOccupied(int x, int z, int layer)
        {
            return false;
        }

        public virtual void SetOccupied(int x, int z, int layer, bool isOccupied, int occupiedType)
        {
        }

        #region Virtual


        protected virtual void SetShowOccupied(bool value, List<int> occupiedLayersToShow)
        {
        }

        /// <summary>
        /// No-op hooks that subclasses may use to group many SetOccupied calls.
        /// </summary>
        public virtual void BeginOccupiedBulkEdit()
        {
        }
        public virtual void EndOccupiedBulkEdit()
        {
        }

        private void CreateLine()
        {
            // The line is built once and reused; later calls only toggle it.
            if (Grid != null && _gridLineObject == null)
            {
                _gridLine = new VectorLine("Grid Lines", Grid.GetVectrosityPoints(Vector3.zero, Size), LineColor, LineMaterial, LineWidth);

                _gridLine.Draw3D();

                _gridLineObject = _gridLine.vectorObject;
            }
        }

        private void SetShowLine(bool value)
        {
            // Lines are only created in play mode, so edit mode never makes VectorLine objects.
            if (Application.isPlaying)
            {
                CreateLine();

                if (_gridLine != null)
                    _gridLine.active = value;

            }
        }

        #endregion
 
    }
}
