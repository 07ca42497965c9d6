/*
 * Manages the floor of one boutique as a grid of tile indices and lets the player repaint it with
 * a chosen tile brush before paying for and saving the result. After Init loads the tile catalogue
 * and PreloadTiles loads the brushes and the saved grid, SelectBrush starts a painting session. In
 * that session, taps and controller callbacks write into a working grid, track positions and
 * per-tile stock changes, and drive the cursor and purchase quantity. A small state machine moves
 * between idle, init, painting, undo and save: undo repaints saved cells and discards the session,
 * while save copies touched cells into the saved grid and writes it as JSON to the user boutique
 * record. Both grids share one column-major layout with a stride of _maxRowCount, so cell (row r,
 * column c) lives at _maxRowCount * c + r, and counting helpers report tile usage from either the
 * in-memory grid or the stored JSON.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using SellaZo.Models.DB;
using EvdaFen.Data;
using Rotorz.Tile;
using EvdaFen.Loader;
using EvdaFen.Threading;
using SellaZo;

namespace SellaZo.Services
{
    /// <summary>
    /// Holds a saved grid (_tileGrid/_tileRotationGrid) and a working grid per session. In the
    /// working grid, -1 marks a cell left untouched this session; any other value is the tile index
    /// (TileOrder - 1) or rotation painted there.
    /// </summary>
    public class FloorTileService : Cirrious.MvvmCross.ViewModels.MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Keys of the JSON object written by _saveTileGrid and read back by _loadBoutiqueFloor and
        /// the counting methods; the row and column counts written are the max counts, so they give
        /// the stride of the stored grid.
        /// </summary>
        public const string TileGrid = "tile_grid";
        public const string TileRotationGrid = "tile_rotation_grid";
        public const string TileGridRowCount = "tile_grid_row_count";
        public const string TileGridColumnCount = "tile_grid_column_count";
        /// <summary>
        /// Tile index that _paint treats as "keep the controller's current tile".
        /// </summary>
        private const int EmptyIndex = -1;
        /// <summary>
        /// Size of the TileOrder lookup table; TileOrder values must lie in 1..100 so that
        /// TileOrder - 1 fits, which _setBrush also checks as 0..99.
        /// </summary>
        private const int MaxTiles = 100;

        private Cirrious.MvvmCross.Plugins.UserInteraction.IMvxUserInteraction _UserInteraction;
        /// <summary>
        /// Resolved from the Mvx IoC container on first access and cached afterwards.
        /// </summary>
        protected Cirrious.MvvmCross.Plugins.UserInteraction.IMvxUserInteraction UserInteraction
        {
            get
            {
                if (_UserInteraction == null)
                {
                    _UserInteraction = Cirrious.CrossCore.Mvx.Resolve<Cirrious.MvvmCross.Plugins.UserInteraction.IMvxUserInteraction>();
                }
                return _UserInteraction;
            }
        }

        private int _currentBoutiqueId { get; set; }

        private UserDataService _userDataService;
        public UserDataService UserDataService { get { return _userDataService; } }

        /// <summary>
        /// Catalogue built by LoadFloorTilesByBoutiqueId: tiles by FloorTileId, FloorTileId by tile
        /// index (TileOrder - 1), and ids in load order.
        /// </summary>
        private Dictionary<int, OmgFloorTile> _omgFloorTileDict;
        private int[] _omgFloorTileIdsByTileOrder;
        private List<int> _omgFloorTileListIds;

        /// <summary>
        /// Returns null and logs when the id is not in the catalogue, so callers that go on to read
        /// the result's fields need the id to have been loaded by Init.
        /// </summary>
        public OmgFloorTile GetOmgFloorTile(int id)
        {
            if (!_omgFloorTileDict.ContainsKey(id))
            {
                UnityEngine.Debug.LogError(string.Format("Error: OmgFloorTile {0} not found!", id));
                return null;
            }

            return _omgFloorTileDict[id];
        }

        /// <summary>
        /// Builds the inventory record and calls Create on it before returning; the in-memory
        /// catalogue is not updated here.
        /// </summary>
        public UserFloorTileInventory CreateUserFloorTileInventory(int id, int quantity)
        {
            UserFloorTileInventory userFloorTileInventory = new UserFloorTileInventory()
            {
                FloorTileId = id,
                Quantity = quantity
            };
            userFloorTileInventory.Create();

            return userFloorTileInventory;
        }

        public List<int> OmgFloorTileListIds { get { return _omgFloorTileListIds; } }
        

        /// <summary>
        /// Session states; _changeState is the only place that switches between them.
        /// </summary>
        public enum FloorTileServiceState
        {
            IdleState = 0,
            InitPaintGridState,
            PaintingState,
            UndoState,
            SaveState
        }
        
        private FloorTileServiceState _prevState;
        private FloorTileServiceState _currentState;       

        /// <summary>
        /// Working grids for the current painting session, allocated at the saved grid's size in
        /// InitPaintGridState and set to null when SaveState is left, so painting, undo and save
        /// need InitPaintGridState to have run since the last save.
        /// </summary>
        private int[] _workingTileGrid;
        private int[] _workingTileRotationGrid;

        /// <summary>
        /// Saved grid of tile indices and rotations, sized _maxRowCount * _maxColumnCount by
        /// _createTiles.
        /// </summary>
        private int[] _tileGrid;
        private int[] _tileRotationGrid;

        private OmgFloorTile _currentFloorTile;
        /// <summary>
        /// _currentBrush is the tile index (TileOrder - 1) of _currentFloorTile;
        /// _currentRotationIndex cycles through 0..3.
        /// </summary>
        private int _currentBrush;
        private int _currentRotationIndex;
        /// <summary>
        /// _rowCount/_columnCount are the current floor's dimensions from the controller; the max
        /// counts are at least as large and fix the grid stride.
        /// </summary>
        private int _rowCount;
        private int _columnCount;

        private int _maxRowCount;
        private int _maxColumnCount;

        private PaintActionEnum _lastAction;

        /// <summary>
        /// Net change in pieces per tile for the session: +1 for the brush on each paint and -1 for
        /// the tile it replaced. Counts can go negative, and CalculateCost charges only positive
        /// ones.
        /// </summary>
        private Dictionary<OmgFloorTile, int> _modifiedTileStockDictionary = new Dictionary<OmgFloorTile, int>();
        /// <summary>
        /// Cells touched this session, keyed "x_z". _modifiedTileOrder keeps their order, so its
        /// last entry is the cursor and rotation target and its count drives the purchase quantity.
        /// </summary>
        private Dictionary<string, FloorTilePositionInfo> _modifiedTiles = new Dictionary<string, FloorTilePositionInfo>();
        private List<string> _modifiedTileOrder = new List<string>();

        private TileController _tileController;
        
        private PrefabLoader TileLoader;
        public Brush[] Tiles;
        /// <summary>
        /// _preloadCallback is invoked with true once the brushes and saved floor are loaded;
        /// _onCancelCallback is the callback given to the most recent SelectBrush from idle and
        /// runs on each CancelBrush.
        /// </summary>
        private System.Action<bool> _preloadCallback;
        private System.Action _onCancelCallback;

        /// <summary>
        /// Registers the four cursor callbacks with the controller, so confirm, cancel, expand-all
        /// and rotate input from it lands in the private handlers below.
        /// </summary>
        public FloorTileService(UserDataService userDataService, TileController tileController)
        {
            _userDataService = userDataService;

            _tileController = tileController;
            _tileController.InitCursor(_confirmCallback, _cancelCallback, _expandAllCallback, _rotateCallback);
        }

        /// <summary>
        /// Runs the leave handler of the current state, then the enter handler of the new one, and
        /// only then records the switch. During an enter handler _currentState therefore still
        /// names the state being left, which _onEnterUndoState relies on to check that it came from
        /// painting. Switching to the same state runs both handlers of that state.
        /// </summary>
        private void _changeState(FloorTileServiceState newState)
        {
            switch (_currentState)
            {
                case FloorTileServiceState.IdleState:
                    _onLeaveIdleState();
                    break;
                case FloorTileServiceState.InitPaintGridState:
                    _onLeaveInitPaintGridState();
                    break;
                case FloorTileServiceState.PaintingState:
                    _onLeavePaintingState();
                    break;
                case FloorTileServiceState.UndoState:
                    _onLeaveUndoState();
                    break;
                case FloorTileServiceState.SaveState:
                    _onLeaveSaveState();
                    break;
                default:
                    break;
            }

            switch (newState)
            {
                case FloorTileServiceState.IdleState:
                    _onEnterIdleState();
                    break;
                case FloorTileServiceState.InitPaintGridState:
                    _onEnterInitPaintGridState();
                    break;
                case FloorTileServiceState.PaintingState:
                    _onEnterPaintingState();
                    break;
                case FloorTileServiceState.UndoState:
                    _onEnterUndoState();
                    break;
                case FloorTileServiceState.SaveState:
                    _onEnterSaveState();
                    break;
                default:
                    break;
            }

            _prevState = _currentState;
            _currentState = newState;
        }



        private void _onLeaveIdleState()
        {
        }

        private void _onEnterIdleState()
        {
        }

        private void _onLeaveInitPaintGridState()
        {

        }

        /// <summary>
        /// Clears the position tracking first so the purchase quantity drops back to 1, then
        /// allocates fresh working grids filled with -1. _tileGrid must already be loaded and a
        /// brush set, since _updateDisplayPurchasePrice reads _currentFloorTile.
        /// </summary>
        private void _onEnterInitPaintGridState()
        {
            _modifiedTiles.Clear();
            _modifiedTileOrder.Clear();

            _updateDisplayPurchasePrice();

            // Initialise tile brush
            _workingTileGrid        = new int[_tileGrid.Length];
            _workingTileRotationGrid = new int[_tileGrid.Length];

            _lastAction = PaintActionEnum.None;

            for (int i = 0; i < _workingTileGrid.Length; i++)
            {
                _workingTileGrid[i] = _workingTileRotationGrid[i] = -1;
            }
        }

        /// <summary>
        /// Turns off tap input and hides the cursor whenever a session leaves painting, including
        /// on the way to save or undo.
        /// </summary>
        private void _onLeavePaintingState()
        {
            _tileController.enabled = false;
            _tileController.HideCursor();
        }

        /// <summary>
        /// Re-enables input; the cursor is shown here only if some cells are already tracked,
        /// otherwise it appears on the first tap through _updateCursor.
        /// </summary>
        private void _onEnterPaintingState()
        {
            _tileController.enabled = true;

            if (_modifiedTileOrder.Count > 0)
            {
                string lastTileKey = GetCurrentSelectedTileName();

                _tileController.ShowCursor(lastTileKey, 0); // hardcode 0
            }            
        }

        /// <summary>
        /// Resets the working grid to -1 over the visible floor area only, after _onEnterUndoState
        /// has used it to find which cells to repaint.
        /// </summary>
        private void _onLeaveUndoState()
        {
            // Reset Data
            for (int x = 0; x < _columnCount; x++)
            {
                for (int z = 0; z < _rowCount; z++)
                {
                    int i = _maxRowCount * x + z;
                    _workingTileGrid[i] = _workingTileRotationGrid[i] = -1;
                }
            }
        }

        /// <summary>
        /// For each touched cell in the visible area, repaints the saved tile and rotation, then
        /// drops all session stock and position tracking and resets the purchase quantity to 1. The
        /// working grid itself is cleared when undo is left. Entering from any state other than
        /// painting only logs and leaves the tracking untouched.
        /// </summary>
        private void _onEnterUndoState()
        {
            if (_currentState != FloorTileServiceState.PaintingState) // it shld only call from painting state
            {
                UnityEngine.Debug.LogError("Error: Can only undo in Painting State");
                return;
            }
        
            // Undo Changes
            for (int x = 0; x < _columnCount; x++)
            {
                for (int z = 0; z < _rowCount; z++)
                {
                    int i = _maxRowCount * x + z;
                    if (_workingTileGrid[i] != -1)
                    {
                        _paint(z, x, _tileGrid[i], _tileRotationGrid[i]);
                    }
                }
            }

             _modifiedTileStockDictionary.Clear();
             _modifiedTiles.Clear();
             _modifiedTileOrder.Clear();

            _updateDisplayPurchasePrice();
        }

        /// <summary>
        /// Drops the working grids and all session tracking after a save; the next session must
        /// pass through InitPaintGridState to get new grids.
        /// </summary>
        private void _onLeaveSaveState()
        {
            _workingTileGrid = null;
            _workingTileRotationGrid = null;

            _modifiedTileStockDictionary.Clear();
            _modifiedTiles.Clear();
            _modifiedTileOrder.Clear();
            _updateDisplayPurchasePrice();
        }

        /// <summary>
        /// Copies every touched cell (working value above -1) of the visible area into the saved
        /// grid, leaves untouched cells as they were, and then persists the whole saved grid.
        /// </summary>
        private void _onEnterSaveState()
        {
            for (int x = 0; x < _columnCount; x++)
            {
                for (int z = 0; z < _rowCount; z++)
                {
                    int i = _maxRowCount * x + z;
                    if (_workingTileGrid[i] > -1)
                    {
                        _tileGrid[i] = _workingTileGrid[i];
                        _tileRotationGrid[i] = _workingTileRotationGrid[i];
                    }
                }
            }

            _saveTileGrid();            
        }

        /// <summary>
        /// Serialises the saved grids with the max dimensions into one JSON object and stores it on
        /// the user boutique record. Without a record it only logs, so in-memory changes stay
        /// unsaved.
        /// </summary>
        private void _saveTileGrid()
        {
            UserBoutique userBoutique = _userDataService.GetUserBoutiqueByBoutiqueId(_currentBoutiqueId);

            if (userBoutique == null)
            {
                UnityEngine.Debug.Log("Error: Can't find user boutique");
                return;
            }

            // Set floor tile grid and save
            Hashtable hash = new Hashtable();
            hash.Add(TileGrid, _tileGrid);
            hash.Add(TileRotationGrid, _tileRotationGrid);
            hash.Add(TileGridRowCount, _maxRowCount);
            hash.Add(TileGridColumnCount, _maxColumnCount);

            string tileIdGrid = hash.jsonEncode();
            
            userBoutique.FloorTileIdGrid = tileIdGrid;
            userBoutique.Save();
        }

        #region Public Methods
        public OmgFloorTile CurrentFloorTile { get { return _currentFloorTile; } }
        // call this first
        public void Init(int boutiqueId)
        {
            _currentBoutiqueId = boutiqueId;
            LoadFloorTilesByBoutiqueId(_currentBoutiqueId);
        }

        /// <summary>
        /// Each FloorTile's TileOrder n is stored at slot n - 1 of the 100-slot lookup. A TileOrder
        /// outside 1..100 throws, a repeated FloorTileId throws on Dictionary.Add, and a repeated
        /// TileOrder overwrites the earlier slot.
        /// </summary>
        private void LoadFloorTilesByBoutiqueId(int boutiqueId)
        {
            List<FloorTile> tileList = _userDataService.GetFloorTileListByBoutiqueId(boutiqueId);

            _omgFloorTileDict = new Dictionary<int, OmgFloorTile>();
            _omgFloorTileListIds = new List<int>();
            _omgFloorTileIdsByTileOrder = new int[MaxTiles];

            foreach (FloorTile floorTile in tileList)
            {
                OmgFloorTile omgFloorTile = new OmgFloorTile(floorTile, _userDataService.GetUserFloorTileInventory(floorTile.FloorTileId));
                _omgFloorTileDict.Add(floorTile.FloorTileId, omgFloorTile);

                _omgFloorTileIdsByTileOrder[floorTile.TileOrder - 1] = floorTile.FloorTileId;

                _omgFloorTileListIds.Add(floorTile.FloorTileId);
            }
        }
        

        /// <summary>
        /// Reads the floor size from the controller's Floor, so SetFloor must have been called
        /// first. With no stored grid, or without the grid keys, it builds a default grid at the
        /// floor's size, saves it and paints it. Otherwise the grid grows to the larger of the
        /// stored and current dimensions, and older data without stored counts is saved again with
        /// them.
        /// </summary>
        private void _loadBoutiqueFloor()
        {
            _rowCount = _tileController.Floor.RowCount;
            _columnCount = _tileController.Floor.ColumnCount;

            UserBoutique userBoutique = _userDataService.GetUserBoutiqueByBoutiqueId(_currentBoutiqueId);

            // New user, doesnt have tile grid data
            if (userBoutique.FloorTileIdGrid == null || userBoutique.FloorTileIdGrid.Length == 0)
            {
                _maxRowCount = _rowCount;
                _maxColumnCount = _columnCount;
                _createDefaultTiles();
                _saveTileGrid();
                _paintGrid(); // paint what we depickle
                return;
            }

            Hashtable hash = (Hashtable)userBoutique.FloorTileIdGrid.jsonDecode();

            bool hasError = false;
            if (!hash.ContainsKey(TileGrid))
            {
                UnityEngine.Debug.LogError("Error: Cannot read tile grid data");
                hasError = true;                
            }

            if (!hash.ContainsKey(TileRotationGrid))
            {
                UnityEngine.Debug.LogError("Error: Cannot read tile rotation grid data");
                hasError = true;
            }

            if (hasError)
            {
                _maxRowCount = _rowCount;
                _maxColumnCount = _columnCount;
                _createDefaultTiles();
                _saveTileGrid();
                _paintGrid(); // paint what we depickle
                return;
            }

            int dataRowCount = _rowCount;
            int dataColumnCount = _columnCount;

            bool forceSave = false;
            if (!hash.ContainsKey(TileGridRowCount))
            {
                _maxRowCount = _rowCount;
                forceSave = true;
            }
            else
            {
                // Example: 8 stored rows on a floor of 10 rows gives _maxRowCount 10; 12 stored
                // rows on a floor of 10 keeps 12, so the saved grid never shrinks when the floor
                // does.
                dataRowCount = int.Parse(hash[TileGridRowCount].ToString());
                _maxRowCount = Mathf.Max(dataRowCount, _rowCount);
            }

            if (!hash.ContainsKey(TileGridColumnCount))
            {
                _maxColumnCount = _columnCount;
                forceSave = true;
            }
            else
            {

                dataColumnCount = int.Parse(hash[TileGridColumnCount].ToString());
                _maxColumnCount = Mathf.Max(dataColumnCount, _columnCount);
            }

            // Stored cells are copied using the stored row count as stride; _createTiles fills
            // everything outside the stored area with the default tile.
            ArrayList tileGridArray = (ArrayList)hash[TileGrid];
            ArrayList tileRotationGridArray = (ArrayList)hash[TileRotationGrid];
            
            _createTiles(dataRowCount, dataColumnCount, tileGridArray, tileRotationGridArray);
            
            if (!hasError)
            {
                if (forceSave)
                {
                    _saveTileGrid();
                }                
            }

            _paintGrid(); // paint what we depickle
        }
        

        /// <summary>
        /// Builds the saved grid at the max dimensions. A cell is copied from the stored arrays
        /// only when it lies inside the stored rows and columns and within the array length; every
        /// other cell gets the boutique's default tile index and rotation 0. Example with
        /// dataRowCount 8 and _maxRowCount 10: column 2, row 3 writes index 23 from stored index
        /// 19, while rows 8 and 9 of each column take the default.
        /// </summary>
        private void _createTiles(int dataRowCount, int dataColumnCount, ArrayList tileGridArray, ArrayList tileRotationGridArray)
        {
            // The default tile comes from the boutique of
            // GameController.Instance.CurrentBoutiqueId; if that boutique or its default tile is
            // missing, index 0 is used.
            int defaultFloorTileIdx = 0;
            Boutique boutique = UserDataService.GetBoutique( GameController.Instance.CurrentBoutiqueId );
            if (boutique != null)
            {
                FloorTile defaultFloorTile = UserDataService.GetFloorTile( boutique.DefaultTileId );
                if (defaultFloorTile != null)
                {
                    defaultFloorTileIdx = defaultFloorTile.TileOrder - 1;
                }
            }

            _tileGrid = new int[_maxRowCount * _maxColumnCount];
            _tileRotationGrid = new int[_maxRowCount * _maxColumnCount];

            for (int i = 0; i < _maxColumnCount; i++) // column
            {
                for (int j = 0; j < _maxRowCount; j++) // row
                {
                    int saveDataIdx = _maxRowCount * i + j;
                    int readDataIdx = dataRowCount * i + j;

                    int tileGridValue = defaultFloorTileIdx;
                    if (tileGridArray != null && j < dataRowCount && i < dataColumnCount && readDataIdx < tileGridArray.Count)
                    {
                        tileGridValue = int.Parse(tileGridArray[readDataIdx].ToString());
                    }
                    
                    _tileGrid[saveDataIdx] = tileGridValue;

                    int tileRotationValue = 0;
                    if (tileRotationGridArray != null && j < dataRowCount && i < dataColumnCount && readDataIdx < tileRotationGridArray.Count)
                    {
                        tileRotationValue = int.Parse(tileRotationGridArray[readDataIdx].ToString());
                    }
                    
                    _tileRotationGrid[saveDataIdx] = tileRotationValue;
                }
            }
        }

        /// <summary>
        /// With zero stored rows and columns and no arrays, every cell gets the default tile and
        /// rotation 0.
        /// </summary>
        private void _createDefaultTiles()
        {
            _createTiles(0, 0, null, null);
        }

        #region Input callbacks
        /// <summary>
        /// Cost is computed before any state change because leaving SaveState clears the stock
        /// dictionary it reads. The save then commits the session, a fresh init and painting state
        /// follow, and CancelBrush finally takes the now empty session through undo to idle.
        /// TilePainted grows by Qty, which is the number of distinct tiles in the stock dictionary
        /// rather than the number of cells.
        /// </summary>
        private void _confirmCallback()
        {
            FloorTileDecorateCost costCalculation = CalculateCost();

            _changeState(FloorTileServiceState.SaveState);

            _currentFloorTile.ResetBuyQuantity();
            _changeState(FloorTileServiceState.InitPaintGridState);
            _changeState(FloorTileServiceState.PaintingState);

            _userDataService.UserStatLogger.TilePainted += costCalculation.Qty;
            CancelBrush();

            // Sound
            GameController.Instance.SoundService.PlaySoundEffect("UnlockSomething", false);

            GameController.Instance.ContestRequirementService.OnFloorChanged();
            GameController.Instance.QuestService.UpdatePlaceFloorTile();

            OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Decorate_FloorTile", UserDataService.UserData.UserLevel);
        }

        private void _cancelCallback()
        {
            CancelBrush();
        }

        private void _expandAllCallback()
        {
            PaintAllTile();
        }

        /// <summary>
        /// Steps the rotation through 0, 1, 2, 3 and back to 0, then re-applies the current brush
        /// at the new rotation to the most recently touched cell and moves the cursor there.
        /// </summary>
        private void _rotateCallback()
        {
            // just make sure _currentRotation is increased
            _currentRotationIndex++;
            _currentRotationIndex %= 4; // there is 4 possible rotation

            if (_modifiedTileOrder.Count > 0)
            {
                string lastTileKey = _modifiedTileOrder.Last();
                if (_modifiedTiles.ContainsKey(lastTileKey))
                {
                    FloorTilePositionInfo posInfo = _modifiedTiles[lastTileKey];

                    _replaceTileWithRotation(posInfo.X, posInfo.Z);
                    _updateCursor();
                }
            }
        }
        #endregion

        /// <summary>
        /// Overwrites the cell's working tile and rotation with the current brush and paints it
        /// without touching the stock counts. It then moves the cell's key to the end of
        /// _modifiedTileOrder so it becomes the cursor and rotation target. Here x is the row and z
        /// the column.
        /// </summary>
        private void _replaceTileWithRotation(int x, int z)
        {            
           
            int gridIndex = _maxRowCount * z + x;

            _workingTileGrid[gridIndex] = _currentBrush;
            _workingTileRotationGrid[gridIndex] = _currentRotationIndex;

            _paint(x, z, _workingTileGrid[gridIndex], _workingTileRotationGrid[gridIndex]);
            
            // for buy quantity and tracking rotated tiles only....
            {
                string posInfoKey = string.Format("{0}_{1}", x, z);
                // just readd element in next/last order to place the corresponding quantity in correct place...
                _modifiedTileOrder.Remove(posInfoKey);
                _modifiedTileOrder.Add(posInfoKey);
            }                     

            _lastAction = PaintActionEnum.PaintAction;
        }

        /// <summary>
        /// Cells whose saved tile and rotation already equal the brush are left alone. Otherwise
        /// the brush is painted into the working grid, one piece of the brush is consumed and, when
        /// the saved index is above 0, one piece of the saved tile is given back. The cell's key
        /// and world position are recorded once, so repeated calls on the same cell do not add it
        /// twice to the purchase quantity.
        /// </summary>
        private void _paintEmptyTile(int x, int z, Vector3 worldPosition)
        {
            

            int gridIndex = _maxRowCount * z + x;
            
            // do not paint if it is same
            if (_currentBrush == _tileGrid[gridIndex] && _currentRotationIndex == _tileRotationGrid[gridIndex])
            {
                return;
            }

            _workingTileGrid[gridIndex] = _currentBrush;
            _workingTileRotationGrid[gridIndex] = _currentRotationIndex;

            _paint(x, z, _workingTileGrid[gridIndex], _workingTileRotationGrid[gridIndex]);
            
            _consumeTile(_currentFloorTile);

            if (_tileGrid[gridIndex] > 0)
            {
                OmgFloorTile floorTile = GetOmgFloorTile(_omgFloorTileIdsByTileOrder[_tileGrid[gridIndex]]);
                _unconsumeTile(floorTile);
            }
            
            string posInfoKey = string.Format("{0}_{1}", x, z);
            
            if (_modifiedTiles.ContainsKey(posInfoKey))
            {
                // alr processed, skip
            }
            else if (_modifiedTileOrder.Contains(posInfoKey))
            {
                // alr processed, skip
            }
            else
            {
                _modifiedTiles.Add(posInfoKey, new FloorTilePositionInfo() { X = x, Z = z, WorldPosition = worldPosition });
                _modifiedTileOrder.Add(posInfoKey);
            }

            _lastAction = PaintActionEnum.PaintAction;
        }
        
        /// <summary>
        /// Fills every untouched cell of the visible floor with the brush via _paintEmptyTile,
        /// reusing the world position of the last touched cell for all of them. It needs at least
        /// one touched cell, since Last on an empty list throws InvalidOperationException.
        /// </summary>
        public void PaintAllTile()
        {
            string posInfoKey = _modifiedTileOrder.Last();
            Vector3 worldPosition = Vector3.zero;
            if (_modifiedTiles.ContainsKey(posInfoKey))
            {
                worldPosition = _modifiedTiles[posInfoKey].WorldPosition;
            }

            for (int i = 0; i < _rowCount; i++)
            {
                for (int j = 0; j < _columnCount; j++)
                {
                    // Cells that already match the saved tile and rotation are skipped inside
                    // _paintEmptyTile, so they cost nothing. Cells already painted this session
                    // are skipped here, so they are not counted twice.
                    if (_workingTileGrid[_maxRowCount * j + i] != -1)
                    {
                        continue;
                    }
                    _paintEmptyTile(i, j, worldPosition);
                }
            }
        }

        /// <summary>
        /// Restores the saved tile at the cell. When the saved index differs from the working one,
        /// one piece of the brush is given back and one piece of the saved tile, looked up through
        /// OmgFloorTileListIds, is consumed. The cell is then marked untouched and its key removed;
        /// a missing key is only logged.
        /// </summary>
        private void _undoPaint(int x, int z)
        {            
            // _workingTileGrid and _workingTileRotationGrid store index of updated titles
            // as long as its not -1, we will need to replace it with original grid value
            // and then reset the value to -1

            int gridIndex = _maxRowCount * z + x;
            
            _paint(x, z, _tileGrid[gridIndex], _tileRotationGrid[gridIndex]);
            if (_tileGrid[gridIndex] != _workingTileGrid[gridIndex])
            {
                _unconsumeTile(_currentFloorTile);
                _consumeTile(GetOmgFloorTile(OmgFloorTileListIds[_tileGrid[gridIndex]]));
            }

            _workingTileGrid[gridIndex] = -1;
            _workingTileRotationGrid[gridIndex] = -1;            

            string posInfoKey = string.Format("{0}_{1}", x, z);
            if (_modifiedTiles.ContainsKey(posInfoKey) == false || _modifiedTileOrder.Contains(posInfoKey) == false)
            {
                UnityEngine.Debug.LogError("Error: Key not found");
            }
            else
            {
                _modifiedTileOrder.Remove(posInfoKey);
                _modifiedTiles.Remove(posInfoKey);
            }
            
            _lastAction = PaintActionEnum.UndoAction;
        }

        /// <summary>
        /// Untouched cells are painted. On a touched cell, tapping with the same brush at a new
        /// rotation rotates it, unless that rotation brings it back to the saved tile and rotation,
        /// in which case the cell is undone; any other tap undoes it. Example: saved (2, 0),
        /// painted with brush 5 at rotation 0, then rotated to 1 and tapped gives (5, 1); tapping
        /// again at rotation 1 restores (2, 0). Afterwards the cursor and purchase quantity follow
        /// the tracked cells.
        /// </summary>
        public void OnTileSelected(int x, int z, Vector3 worldPosition)
        {
            int gridIndex = _maxRowCount * z + x;

            // Check if current tile has been touched
            if (_workingTileGrid[gridIndex] == -1)
            {
                _paintEmptyTile(x, z, worldPosition);
            }
            else
            {
                // if not first swipe and tile is same tile id, means its rotation....
                if (_currentBrush == _workingTileGrid[gridIndex] && _currentRotationIndex != _workingTileRotationGrid[gridIndex])
                {
                    // just make sure its not same as built-in - e.g. rotated too much and is came back to its original....
                    if (_currentBrush != _tileGrid[gridIndex] || _currentRotationIndex != _tileRotationGrid[gridIndex])
                    {
                        _replaceTileWithRotation(x,z);
                    }
                    else
                    {
                        _undoPaint(x, z);
                    }
                }
                else
                {
                    _undoPaint(x, z);
                }                                
            }
            
            _updateCursor();
            _updateDisplayPurchasePrice();
        }

        /// <summary>
        /// Quantity is the count of touched cells with a floor of 1, so 0 touched gives 1 and 4
        /// touched gives 4; _currentFloorTile must be set.
        /// </summary>
        private void _updateDisplayPurchasePrice()
        {
            int qty = Mathf.Max(1, _modifiedTileOrder.Count);
            // for single click purchase.... has to update after the view is binded so its fine, and it should restore after cancel too.
            _currentFloorTile.ChangeBuyQuantity(qty);
        }

        /// <summary>
        /// Moves the cursor to the last touched cell's world position, or hides it when no cell is
        /// tracked.
        /// </summary>
        private void _updateCursor()
        {
            // Cursor
            if (_modifiedTileOrder.Count > 0)
            {
                string lastTileKey = _modifiedTileOrder.Last();
                if (_modifiedTiles.ContainsKey(lastTileKey))
                {
                    string tileName = GetCurrentSelectedTileName();
                    _tileController.UpdateCursor(tileName, _modifiedTiles[lastTileKey].WorldPosition, false, 0);
                }
                else
                {
                    UnityEngine.Debug.Log("Error: Key of last tile not found");
                }
            }
            else
            {
                _tileController.HideCursor();
            }
        }

        /// <summary>
        /// A tile index of EmptyIndex or lower keeps the controller's current tile while still
        /// applying the rotation; the row comes first, then the column.
        /// </summary>
        private void _paint(int row, int column, int tileIndex = EmptyIndex, int rotationIndex = 0)
        {
            if (tileIndex > EmptyIndex)
            {
                _tileController.TileIndex = tileIndex;
            }

            _tileController.RotationIndex = rotationIndex;
            _tileController.PaintTile(row, column);            
        }

        /// <summary>
        /// Paints only the visible floor area; cells of a larger stored grid beyond the floor stay
        /// in _tileGrid but are not drawn.
        /// </summary>
        private void _paintGrid()
        {
            for (int x = 0; x < _columnCount; x++)
            {
                for (int z = 0; z < _rowCount; z++)
                {
                    int gridIndex = _maxRowCount * x + z;
                    int tileIndex = _tileGrid[gridIndex];
                    int rotationIndex = _tileRotationGrid[gridIndex];
                    _paint(z, x, tileIndex, rotationIndex);
                }
            }
        }
        
        private void _enablePainting()
        {
            _tileController.enabled = true;
        }

        private void _disablePainting()
        {
            _tileController.enabled = false;
        }

        /// <summary>
        /// Loads the boutique's floor tile asset bundle, stepping the loader's enumerator once per
        /// end of frame. The prefab path pads the boutique id to two digits, so id 3 gives
        /// FloorTile03. If the prefab or its BrushHolder is missing, Tiles keeps whatever it held
        /// before. The brushes then go to the controller, the saved floor is loaded and painted,
        /// and the callback gets true.
        /// </summary>
        private IEnumerator LoadTileCoroutine(string bundleName)
        {
            string prefabName = string.Format("Project/AssetBundles/FloorTile{0:00}/FloorTile{0:00}", _currentBoutiqueId);
            
            TileLoader = PrefabLoader.GetOrCreate(bundleName, prefabName);
            IEnumerator enumer = TileLoader.Load(true);
            while (enumer.MoveNext())
            {
                yield return new WaitForEndOfFrame();
            }

            BrushHolder holder = TileLoader.Prefab != null ? TileLoader.Prefab.GetComponent<BrushHolder>() : null;
            if(holder != null)
            {
                Tiles = holder.Brushes;
            }

            _tileController.Tiles = Tiles;
            _loadBoutiqueFloor();
            _preloadCallback(true);
        }

        /// <summary>
        /// Reads the bundle name from the boutique of _currentBoutiqueId, so Init must have run.
        /// The load runs as a coroutine queued on the main thread, and completion is reported only
        /// through the callback.
        /// </summary>
        public void PreloadTiles(System.Action<bool> cb)
        {
            _preloadCallback = cb;
            
            Boutique boutique = UserDataService.GetBoutique(_currentBoutiqueId);
            string bundleName = boutique.FloorTilePrefab;
            
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LoadTileCoroutine(bundleName));
        }

        /// <summary>
        /// Releases the brushes and unloads the bundle; a second call does nothing because the
        /// loader has been cleared.
        /// </summary>
        public void Destroy()
        {
            if (TileLoader != null)
            {
                Tiles = null;
                TileLoader.Unload();
                TileLoader = null;
            }
        }

        public void SetFloor(TileSystem TileSystem)
        {
            _tileController.Floor = TileSystem;
        }

        /// <summary>
        /// Call this from all kind of state
        /// </summary>
        public void SelectBrush(OmgFloorTile tile, System.Action onCancelCallback)
        {
            // if in painting, undo painting first
            if (_currentState == FloorTileServiceState.PaintingState)
            {
                // Unsaved work is undone and the state returns to idle, then the call repeats from
                // idle. In the init, undo or save states the call does nothing.
                _changeState(FloorTileServiceState.UndoState);
                _changeState(FloorTileServiceState.IdleState);
                
                SelectBrush(tile, onCancelCallback);
            }
            else if (_currentState == FloorTileServiceState.IdleState)
            {
                _onCancelCallback = onCancelCallback;

                // A tile whose TileOrder falls outside 1..100 is rejected, and the state stays
                // idle.
                if (_setBrush(tile))
                {
                    _changeState(FloorTileServiceState.InitPaintGridState);
                    _changeState(FloorTileServiceState.PaintingState); 
                    // Each newly selected brush starts at rotation 0.
                    _currentRotationIndex = 0; // constant: normal rotation
                }
                else
                {
                    UnityEngine.Debug.LogError("Error: Failed to set brush.");
                }
            }
        }

        /// <summary>
        /// Maps TileOrder 1..100 to brush index 0..99, the same index used in the grids and in the
        /// TileOrder lookup.
        /// </summary>
        private bool _setBrush(OmgFloorTile tile)
        {
            int tileIndex = tile.FloorTile.TileOrder - 1;
            
            if (tileIndex < 0 || tileIndex > 99)
            {
                UnityEngine.Debug.LogError("Error: Wrong brush index");
                return false;
            }

            _currentFloorTile = tile;
            _currentBrush = tileIndex;

            return true;
        }

        /// <summary>
        /// Discards unsaved work only when painting; the cancel callback and the buy quantity reset
        /// run on every call, whatever the state.
        /// </summary>
        public void CancelBrush()
        {
            if (_currentState == FloorTileServiceState.PaintingState)
            {
                _changeState(FloorTileServiceState.UndoState);
                _changeState(FloorTileServiceState.IdleState);

                _tileController.HideCursor();
            }

            if (_onCancelCallback != null)
            {
                _onCancelCallback();
            }

            if (_currentFloorTile != null)
            {
                _currentFloorTile.ResetBuyQuantity();
            }
        }

        /// <summary>
        /// Saves the session and goes idle. Leaving SaveState drops the working grids, so a new
        /// SelectBrush is needed before painting again, and the working grids must exist when this
        /// runs.
        /// </summary>
        public void CommitTileChanges()
        {
            _changeState(FloorTileServiceState.SaveState);
            _changeState(FloorTileServiceState.IdleState);
        }

        /// <summary>
        /// Tiles not yet in the dictionary start at 0, so counts are net and can drop below zero.
        /// </summary>
        private void _consumeTile(OmgFloorTile tile)
        {
            if (!_modifiedTileStockDictionary.ContainsKey(tile))
            {
                _modifiedTileStockDictionary.Add(tile, 0);
            }

            _modifiedTileStockDictionary[tile]++;
        }

        private void _unconsumeTile(OmgFloorTile tile)
        {
            if (!_modifiedTileStockDictionary.ContainsKey(tile))
            {
                _modifiedTileStockDictionary.Add(tile, 0);
            }

            _modifiedTileStockDictionary[tile]--;
        }        

        /// <summary>
        /// Sums cost only over tiles with a positive net count, charging gems or coins per piece.
        /// Example: replacing 3 cells of tile A with tile B gives B +3 and A -3, so only B's 3
        /// pieces are charged. The id, name and unlock level reported come from whichever key is
        /// enumerated last. CoinsNeeded is the shortfall clamped at 0, so a cost of 500 with 320
        /// coins gives 180.
        /// </summary>
        public FloorTileDecorateCost CalculateCost()
        {
            int totalCoinCost = 0;
            int totalGemCost = 0;
            int floorTileId = 0;
            string floorTileName = string.Empty;
            int floorTileUnlockLevel = 0;
            foreach (OmgFloorTile key in _modifiedTileStockDictionary.Keys)
            {
                int qty = _modifiedTileStockDictionary[key];

                floorTileId = key.FloorTile.FloorTileId;
                floorTileName = key.FloorTile.DisplayName;
                floorTileUnlockLevel = key.FloorTile.UnlockLevel;

                if (qty > 0)
                {
                    if (key.IsGemItem)
                    {
                        totalGemCost += key.GemCostPerPiece * qty;
                    }
                    else
                    {
                        totalCoinCost += key.CoinCostPerPiece * qty;
                    }
                }
            }
            
            FloorTileDecorateCost cost = new FloorTileDecorateCost()
            {
                TotalCoinCost = totalCoinCost,
                TotalGemCost = totalGemCost,
                CoinsNeeded = Mathf.Max(0, totalCoinCost - _userDataService.UserData.UserCoin),
                GemsNeeded = Mathf.Max(0, totalGemCost - _userDataService.UserData.UserGem),
                CanPurchase = _userDataService.CanSpendCoin(totalCoinCost) && _userDataService.CanSpendGem(totalGemCost),
                Qty = _modifiedTileStockDictionary.Count,
                FloorTileId = floorTileId,
                FloorTileName = floorTileName,
                FloorTileUnlockLevel = floorTileUnlockLevel
        };

            return cost;
        }

        /// <summary>
        /// Counts over the whole in-memory saved grid, including cells beyond the visible floor. Id
        /// 0 counts cells whose index is not 0; any other id counts cells holding that tile's
        /// index, and an id missing from the catalogue gives 0.
        /// </summary>
        public int GetFloorTileCount(int floorTileId)
        {
            int count = 0;
            if (floorTileId == 0)
            {
                foreach (int item in _tileGrid)
                {
                    if (item != 0)
                    {
                        count++;
                    }
                }
            }
            else if (_omgFloorTileDict.ContainsKey(floorTileId))
            {
                OmgFloorTile omgFloorTile = _omgFloorTileDict[floorTileId];
                if (omgFloorTile != null)
                {
                    int tileOrder = omgFloorTile.FloorTile.TileOrder - 1;
                    foreach (int item in _tileGrid)
                    {
                        if (item == tileOrder)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// To Be Used In MyBoutique ONLY!
        /// </summary>
        public int GetFloorTileCount(int boutiqueId, int floorTileId, int manufacturer = 0)
        {
            int boutique_id = boutiqueId;
            if (boutique_id == 0)
                boutique_id = GameController.Instance.CurrentBoutiqueId;


            UserBoutique userBoutique = _userDataService.GetUserBoutiqueByBoutiqueId(boutique_id);
            if (userBoutique == null)
            {
                return 0;
            }

            if (userBoutique.FloorTileIdGrid == null || userBoutique.FloorTileIdGrid.Length == 0)
            {
                return 0;
            }
            
            Hashtable hash = (Hashtable)userBoutique.FloorTileIdGrid.jsonDecode();
            if (!hash.ContainsKey(TileGrid))
            {
                return 0;
            }

            ArrayList tidleGridArray = (ArrayList)hash[TileGrid];
            
            FloorTile floorTile = UserDataService.GetFloorTile(floorTileId);
            int tileOrder = 0;
            // If floorTileId is unknown, tileOrder stays 0 and cells holding index 0 are counted.
            if (floorTile != null)
            {
                tileOrder = floorTile.TileOrder - 1; // tile order starts at 1
            }
            int count = 0;
            for (int i = 0; i < tidleGridArray.Count; i++)
            {
                int tileOrderId = int.Parse(tidleGridArray[i].ToString());

                if (floorTileId == 0)
                {
                    // Treat null as default tile
                    if (tileOrderId > 0)
                    {
                        count++;
                    }
                }
                else if (tileOrderId == tileOrder)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts cells, not distinct tiles, of the boutique's stored grid. Tag "0" counts cells
        /// whose tile is not the boutique's default. Otherwise the tag is split on 'a' into groups
        /// that must all match, and each group is split on 'o' into alternatives of which one must
        /// match; an alternative containing 'c' names a colour tag id, one containing 'f' a feature
        /// tag id. Example: "3co5fa7c" needs (colour 3 or feature 5) and colour 7. brandId 0
        /// accepts any brand.
        /// </summary>
        public int GetFloorTileCountByTagAndBrand(int boutiqueId, string tag, int brandId, int manufacturer = 0)
        {
            int boutique_id = boutiqueId;
            if (boutique_id == 0)
                boutique_id = GameController.Instance.CurrentBoutiqueId;

            if (UserDataService.GetUserBoutiqueByBoutiqueId(boutique_id) != null)
            {
                IList<OmgFloorTile> floorTiles = GetOmgFloorTileListByBoutique(boutique_id);
                if (tag == "0")
                {
                    Boutique boutique = UserDataService.GetBoutique(boutique_id);
                    if (boutique == null)
                    {
                        return 0;
                    }
                    return floorTiles.Count(x => x.FloorTile.FloorTileId != boutique.DefaultTileId);
                }
                else
                {
                    int filtered = 0;
                    // An empty tag, or one made only of 'a', yields no groups, so every cell
                    // matches.
                    string[] FilterOr = tag.Split(new char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var floorTile in floorTiles)
                    {
                        bool isMatched = true;
                        for (int i = 0; i < FilterOr.Length; i++)
                        {


                            string[] filterAnd = FilterOr[i].Split(new char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);

                            if (filterAnd != null)
                            {
                                if (isMatched)
                                {
                                    foreach (var filter in filterAnd)
                                    {

                                        // Each alternative first clears the match, so an
                                        // alternative with neither 'c' nor 'f' counts as a miss.
                                        // Once a group fails, later groups are skipped and the
                                        // cell stays unmatched.
                                        isMatched = false;
                                        if (filter.Contains("c"))
                                        {
                                            int color = int.Parse(filter.Split(new char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                            if (color == floorTile.FloorTile.ColorTagId1 || color == floorTile.FloorTile.ColorTagId2 || color == floorTile.FloorTile.ColorTagId3)
                                            {
                                                isMatched = true;
                                                break;
                                            }
                                        }
                                        else if (filter.Contains("f"))
                                        {
                                            int feature = int.Parse(filter.Split(new char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                            if (feature == floorTile.FloorTile.FeatureTagId1 || feature == floorTile.FloorTile.FeatureTagId2 || feature == floorTile.FloorTile.FeatureTagId3 || feature == floorTile.FloorTile.FeatureTagId4 || feature == floorTile.FloorTile.FeatureTagId5 || feature == floorTile.FloorTile.FeatureTagId6)
                                            {
                                                isMatched = true;
                                                break;
                                            }
                                        }
                                    }

                                }
                            }


                        }
                        if ((isMatched && floorTile.FloorTile.BrandId == brandId) ||
                                (isMatched && brandId == 0))
                        {
                            filtered++;
                        }
                    }
                    return filtered;
                }
            }
            return 0;
        }

        /// <summary>
        /// This reads the stored tile grid of tile indices and maps them to tile ids. Any decode or cast failure
        /// is logged, and the tiles read so far are returned. Ids that are not found add null
        /// entries.
        /// </summary>
        private IList<OmgFloorTile> GetOmgFloorTileListByBoutique(int boutiqueId)
        {
            var db_userBoutique = this.UserDataService.GetUserBoutiqueByBoutiqueId( boutiqueId );
            List<OmgFloorTile> omgFloorTiles = new List<OmgFloorTile>();
            try
            {
                Hashtable hash = (Hashtable) db_userBoutique.FloorTileIdGrid.jsonDecode();
                ArrayList tidleGridArray = (ArrayList) hash[TileGrid];
                foreach (var tileId in tidleGridArray)
                {
                    int id = _omgFloorTileIdsByTileOrder[(int)Convert.ToDouble(tileId)];
                    OmgFloorTile omgFloorTile = GetOmgFloorTile( id );

                    omgFloorTiles.Add( omgFloorTile );
                }
            }
            catch (Exception ex)
            {
                Debug.LogException( ex );
            }
            return omgFloorTiles;
        }

        private StatisticsService _statisticsService;
        /// <summary>
        /// Resolved from Mvx on first access and cached afterwards.
        /// </summary>
        public StatisticsService StatisticsService 
        { 
            get
            {
                if (_statisticsService == null)
                {
                    _statisticsService = Mvx.Resolve<StatisticsService>();
                }
                return _statisticsService;
            }
        }

        /// <summary>
        /// Returns an empty string while no brush has been selected.
        /// </summary>
        public string GetCurrentSelectedTileName()
        {
            if (_currentFloorTile == null)
            {
                return string.Empty;
            }

            return _currentFloorTile.Name;
        }
        /// <summary>
        /// Tallies the in-memory saved grid per FloorTile, skipping cells that hold the boutique's
        /// default tile. Every stored index must map to a catalogued tile and the boutique must
        /// exist, since both are read without checks.
        /// </summary>
        public Dictionary<IAssetTag, int> GetFloorTileDict()
        {
            Boutique boutique = _userDataService.GetBoutique(_currentBoutiqueId);

            Dictionary<IAssetTag,int> floorTileDict = new Dictionary<IAssetTag,int>();
            
            if (_tileGrid != null)
            {
                foreach (int tileOrder in _tileGrid)
                {
                    OmgFloorTile omgFloorTile = GetOmgFloorTile(_omgFloorTileIdsByTileOrder[tileOrder]);
                    
                    bool isDefaultTile = boutique.DefaultTileId == omgFloorTile.FloorTile.FloorTileId;
                    if (isDefaultTile == true) continue;
                    
                    if ( !floorTileDict.ContainsKey( omgFloorTile.FloorTile ) )
                    {
                        floorTileDict.Add( omgFloorTile.FloorTile, 0 );
                    }

                    floorTileDict[ omgFloorTile.FloorTile ]++;
                }
            }

            return floorTileDict;
        }

        public void OnUpgrade()
        {
        }
        #endregion
    }
}
