using System.Collections.Generic;
using EvdaFen.Simulation;
using Rotorz.Tile;

/// <summary>
/// A grid system that keeps its occupied squares as tiles of a tile system, one tile system a layer;
/// the tile's index holds the occupied type (the sum of the marks on the square: 1 for a piece being
/// edited, 2 for a placed one), and a square is solid from 2 up.
/// </summary>
public class BasicGridSystem : GridSystem {

	public TileSystem OccupiedMatrix;

	public List<Brush> OccupiedBrushes;

	public new static BasicGridSystem Instance {
		get {
			return GridSystem.Instance as BasicGridSystem;
		}
	}

	// The tile system that holds the given layer; the basic grid has the furniture layer only.
	public virtual TileSystem GetOccupiedMatrix(int layer) {
		return layer == 0 ? OccupiedMatrix : null;
	}

	public virtual List<Brush> GetOccupiedBrushes(int layer) {
		return layer == 0 ? OccupiedBrushes : null;
	}

	public override bool IsOccupied(int x, int z, int layer) {
		var matrix = GetOccupiedMatrix(layer);
		return matrix == null || !matrix.InBounds(x, z) || matrix.IsSolid(x, z);
	}

	// An occupied square gets a solid tile painted with the brush of its type; a freed square is emptied.
	public override void SetOccupied(int x, int z, int layer, bool isOccupied, int occupiedType) {
		var matrix = GetOccupiedMatrix(layer);
		if (matrix == null || !matrix.InBounds(x, z)) {
			return;
		}
		if (!isOccupied) {
			matrix.SetTile(x, z, null);
			return;
		}
		var brushes = GetOccupiedBrushes(layer);
		var brush = brushes != null && occupiedType >= 0 && occupiedType < brushes.Count ? brushes[occupiedType] : null;
		// A square held only by the piece being edited (its free mark, 1) or by nothing is not solid.
		matrix.SetTile(x, z, new TileData { brush = brush, tilesetIndex = occupiedType, solidFlag = occupiedType > 1 });
	}
}
