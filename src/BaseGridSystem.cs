using EvdaFen.Simulation;
using RAIN.Core;
using Rotorz.Tile;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Adds extra tile layers and per-square character queues on top of the basic grid.
/// </summary>
public class BaseGridSystem : BasicGridSystem {

	/// <summary>
	/// Shares its backing singleton with GridSystem.Instance, so this returns null whenever the
	/// registered instance is not a BaseGridSystem.
	/// </summary>
	public new static BaseGridSystem Instance { 
		get {
			return GridSystem.Instance as BaseGridSystem;				
		}
		set {
			GridSystem.Instance = value;
		}
	}

	public TileSystem RugMatrix;
	public TileSystem DecorationMatrix;
	public TileSystem ContainerMatrix;
	public TileSystem WallDecorationMatrix;
	public TileSystem PersonMatrix;

	public List<Brush> DecorationBrushes;
	public List<Brush> ContainerBrushes;
	
	public const int OccupiedLayer = 0; // The layer ID for furniture
	public const int RugLayer = 1; // The layer ID for rugs
	public const int DecorationLayer = 2; // The layer ID for tiles hanging off furniture
	public const int ContainerLayer = 3;  // The layer ID for tiles that act like containers
	public const int WallDecorationLayer = 4; // The layer ID for wall decorations
	/// <summary>
	/// The person layer ID is 11 rather than 5, so layer IDs are not contiguous. Any new layer
	/// needs its own case in both switches below.
	/// </summary>
	public const int PersonLayer = 11; // The layer ID for characters
	// The names FurnitureView uses for the same layers
	public const int GridLayerForItem = OccupiedLayer;
	public const int GridLayerForRug = RugLayer;
	public const int GridLayerForDecoration = DecorationLayer;
	public const int GridLayerForContainer = ContainerLayer;
	public const int GridLayerForWallDecoration = WallDecorationLayer;

	public BoxCollider Collider {
		get {
			if(_Collider == null) {
				_Collider = GetComponent<BoxCollider>() as BoxCollider;
			}
			return _Collider;
		}
	}
	private BoxCollider _Collider;

	private CharacterQueue<AIWrapper>[,] _queueMatrix;
	
	public BaseGridSystem() {

	}
	
	// Return an occupied matrix based on a layer id
	public override TileSystem GetOccupiedMatrix(int layer){
		switch(layer) {	
			case OccupiedLayer:
			return OccupiedMatrix;
			case RugLayer:
			return RugMatrix;
			case DecorationLayer:
			return DecorationMatrix;
			case ContainerLayer:
			return ContainerMatrix;
			case WallDecorationLayer: 
			return WallDecorationMatrix;
			case PersonLayer:
			return PersonMatrix;
			default:
			return null;	
		}
	}

	/// <summary>
	/// The rug, wall-decoration and person layers reuse the furniture brushes. Only the decoration
	/// and container layers have brush lists of their own.
	/// </summary>
	public override List<Brush> GetOccupiedBrushes(int layer) {
		switch(layer) {	
			case OccupiedLayer: return OccupiedBrushes;
			case RugLayer: return OccupiedBrushes;
			case DecorationLayer: return DecorationBrushes;
			case ContainerLayer: return ContainerBrushes;
			case WallDecorationLayer: return OccupiedBrushes;
			case PersonLayer: return OccupiedBrushes;
			default: return null;	
		}
	}
	
	// determine if there isa  furniture for the current position
	public override bool IsOccupied (int x, int z, int layer) {
		
		var matrix = GetOccupiedMatrix (layer);
		// An unknown layer or an out-of-bounds square counts as occupied, so callers never place
		// anything or path through it.
		if (matrix == null) {
			return true;
		}
		
		if (!matrix.InBounds (x, z)) {
			return true;
		}				
		return matrix.IsSolid (x, z);
		
	}

	public void AddOccupied(Vector3 position, Vector3 scale, int layer, int occupiedType) {
		var squarePosition = BreakUpObstacle(position, scale);
		
		foreach (var arr in squarePosition) {
			AddOccupied(arr[0], arr[1], layer, occupiedType);
		}
	}
	
	public void SubtractOccupied(Vector3 position, Vector3 scale, int layer, int occupiedType) {
		var squarePosition = BreakUpObstacle(position, scale);
		
		foreach (var arr in squarePosition) {
			SubtractOccupied(arr[0], arr[1], layer, occupiedType);
		}
	}
	
	public void AddOccupied (int x, int z, int layer, int occupiedType) {
		var occupiedTiles = GetOccupiedMatrix (layer);

		if (occupiedTiles == null) {
			return;
		}
		
		if (!occupiedTiles.InBounds (x, z)) {
			return;
		}
		
		// The tileset index acts as a counter for overlapping objects. For example, with
		// occupiedType 1 and an existing index of 2, the new index is 3. An empty square starts
		// from occupiedType.
		var tileData = occupiedTiles.GetTile(x, z);
		var tilesetIndex = occupiedType;
		if(tileData != null){
			tilesetIndex = tileData.tilesetIndex + occupiedType;
		}
		SetOccupied(x, z, layer, true, tilesetIndex);
	}

	public void SubtractOccupied (int x, int z, int layer, int occupiedType) {
		var occupiedTiles = GetOccupiedMatrix (layer);
		
		if (occupiedTiles == null) {
			return;
		}
		
		if (!occupiedTiles.InBounds (x, z)) {
			return;
		}
		
		var tileData = occupiedTiles.GetTile(x, z);
		// This is the mirror of AddOccupied. On an empty square the index goes negative, and the
		// solid flag is still set to true even when the count reaches zero.
		var tilesetIndex = -occupiedType;
		if(tileData != null) {
			tilesetIndex = tileData.tilesetIndex - occupiedType;
		}
		SetOccupied(x, z, layer, true, tilesetIndex);
	}
	
	/////////////////////////////
	/// Square management
	private CharacterQueue<AIWrapper> GetCharacterQueue(int x, int y) {
		// The queue matrix is allocated lazily from the furniture matrix size, so every layer
		// shares the furniture grid's dimensions.
		if (_queueMatrix == null) {
			_queueMatrix = new CharacterQueue<AIWrapper>[OccupiedMatrix.RowCount, OccupiedMatrix.ColumnCount];
		}
		if (_queueMatrix[x, y] == null) {
			_queueMatrix[x, y] = new CharacterQueue<AIWrapper>();
		}
		return _queueMatrix[x, y];
	}
	
	/* Non Preemptive Priority Based Queue (Bounded Non-negative integers)
	 * -> Each AI requests a square
	 * 
	 * -> Can only join square
	 *   -> Insertion based on priority
	 *   
	 * -> First on_queue character notified if square available
	 */  
		
	public void RequestSquare(Vector3 position, AI ai, int priority, System.Action onSquareAvailable) {
		// A character holds at most one square at a time, so any earlier request is dropped before
		// the new one is queued.
		if (IsOccupyingSquare(ai)) {
			LeaveSquare(ai); // Leave previous queue
		}

		var square = BreakUpObstacle(position, Vector3.one).First();
		if (!OccupiedMatrix.InBounds (square[0], square [1])) {
			// Don't do anything if out of bounds
			return;
		}
		var squareQueue = GetCharacterQueue(square[0], square[1]);
		
		// The square is recorded before joining the queue. A second add for the same AI without
		// leaving first would throw on the duplicate dictionary key.
		_occupyPositions.Add(ai, square);
		
		var thisCharacterWrapper = new AIWrapper() { AI = ai, OnSquareAvailable = onSquareAvailable };
		
		squareQueue.Join(thisCharacterWrapper, priority);
		
		// When the square is free, the callback fires synchronously inside this call, before
		// RequestSquare returns.
		if (squareQueue.First() == thisCharacterWrapper) {
			// I am the first on_queue so I just notify myself
			NotifyFirstCharacter(square);			
		}
	}
		
	private void NotifyFirstCharacter(int[] square) {
		if (!OccupiedMatrix.InBounds (square[0], square [1])) {
			// Don't do anything if out of bounds
			return;
		}
		
		var firstCharacter = GetCharacterQueue(square[0], square[1]).First();
		if (firstCharacter != null) {
			firstCharacter.OnSquareAvailable();
		}
	}
		
	public void LeaveSquare(AI ai) {
		if (!IsOccupyingSquare(ai)) {
			throw new CharacterAIException("RequestSquare", string.Format("{0} cannot dequeue if not in queue.", ai.Body.name));
		}
		
		// An out-of-bounds square returns before the dictionary entry is removed, so the AI would
		// still count as occupying it. RequestSquare never records out-of-bounds squares, though.
		var square = _occupyPositions[ai];
		if (!OccupiedMatrix.InBounds (square[0], square [1])) {
			// Don't do anything if out of bounds
			return;
		}
		var squareQueue = GetCharacterQueue(square[0], square[1]);
		// The leaver may still be waiting behind the head; only when it held the square is the
		// next character notified.
		var leavingCharacter = new AIWrapper() { AI = ai };
		var wasFirst = leavingCharacter.Equals(squareQueue.First());
		squareQueue.Leave(leavingCharacter);
		
		// The next character is notified before the leaver's entry is removed, so any callback
		// that calls back into this grid still sees the leaver as occupying.
		if (wasFirst) {
			NotifyFirstCharacter(square);
		}
			
		_occupyPositions.Remove(ai);
	}
		
	public bool IsSquareEmpty(Vector3 position) {
		var square = BreakUpObstacle(position, Vector3.one).First();
		if (!OccupiedMatrix.InBounds (square[0], square [1])) {
			// Don't do anything if out of bounds
			return false;
		}
		
		// The queue is created on demand, so only checking a square allocates an empty queue for
		// it.
		var squareQueue = GetCharacterQueue(square[0], square[1]);
		
		return squareQueue.Count == 0;
	}
		
	public bool IsOccupyingSquare(AI ai) {
		return _occupyPositions.ContainsKey(ai);
	}
	
	private Dictionary<AI, int[]> _occupyPositions = new Dictionary<AI, int[]>();
	
	private class AIWrapper {
		public AI AI;
		public System.Action OnSquareAvailable; 
		
		// A character holds one queue place at most, so its place is found by its AI.
		public override bool Equals(object obj) {
			var other = obj as AIWrapper;
			return other != null && other.AI == AI;
		}
		
		public override int GetHashCode() {
			return AI == null ? 0 : AI.GetHashCode();
		}
	}
	
	public Vector3 GetRandomFreePosition() {
		var freeSquares = new List<int[]>();
		for(int row = 0; row < OccupiedMatrix.RowCount; row++) {
			for(int col = 0; col < OccupiedMatrix.ColumnCount; col++) {
				// IsOccupied with two arguments comes from the base class. The row is used as X
				// and the column as Z, with 0.5 added to reach the square's center.
				if(!IsOccupied(row, col) && IsSquareEmpty(new Vector3(row + 0.5f, 0, col + 0.5f))){
					freeSquares.Add(new []{row, col});
				}
			}
		}
		
		if(freeSquares.Count > 0) {
			var chosenSquare = freeSquares.GetRandomElement();
			return new Vector3(chosenSquare[0]+0.5f, 0, chosenSquare[1]+0.5f);
		}
		else {		
		// When no square is free, this falls back to the center of square (0,0) even though that
		// square may be taken.
		return new Vector3(0.5f, 0, 0.5f);
		}
	}
	
	public void LockSquareForWaiting(Vector3 position, AI locker) {
		var square = BreakUpObstacle(position, Vector3.one).First();
		if (!OccupiedMatrix.InBounds (square[0], square [1])) {
			// Don't do anything if out of bounds
			return;
		}
		
		var squareCharacterQueue = GetCharacterQueue(square[0], square[1]);
		squareCharacterQueue.LockForWaiting(locker);
	}

	public void ReleaseSquareForWaiting(AI ai) {
		if (IsOccupyingSquare(ai) && !HasLockedForWaiting(ai)) {
			throw new CharacterAIException("ReleaseSquareForWaiting", "Cannot release square that you did not lock.");
		}
		
		// This indexes the dictionary directly, so an AI with no recorded square throws
		// KeyNotFoundException.
		var square = _occupyPositions[ai];
		if (!OccupiedMatrix.InBounds (square[0], square [1])) {
			// Don't do anything if out of bounds
			return;
		}
		
		var squareQueue = GetCharacterQueue(square[0], square[1]);
		
		squareQueue.ReleaseForWaiting();
	}
	
	public bool IsLockedForWaiting(Vector3 position) {
		var square = BreakUpObstacle(position, Vector3.one).First();
		if (!OccupiedMatrix.InBounds (square[0], square [1])) {
			// Don't do anything if out of bounds
			return false;
		}
		
		var squareCharacterQueue = GetCharacterQueue(square[0], square[1]);
		
		return squareCharacterQueue.IsLockedForWaiting();
	}
	
	public bool HasLockedForWaiting(AI ai) {
		if (!IsOccupyingSquare(ai)) {
			return false;
		}

		var square = _occupyPositions[ai];
		if (!OccupiedMatrix.InBounds (square[0], square [1])) {
			// Don't do anything if out of bounds
			return false;
		}

		// Only the current locker of the square the AI has queued on counts.
		return (GetCharacterQueue(square[0], square[1]).Locker == ai);
	}

}
