/// <summary>
/// How ElvoriaGameObject sizes a collider: to the grid squares or to the model.
/// </summary>
public enum ColliderAdjustType
{
	FIT_TO_GRID,
	FIT_TO_MODEL,
	FIT_TO_MODEL_TIGHT
}
