/// <summary>
/// Pairs the object that asked for a search with whether that search found at least one valid spot.
/// </summary>
public class PathfindingResult<TPathOriginator> {

    public PathfindingResult(TPathOriginator pathOriginator, bool success) {
        PathOriginator = pathOriginator;
        Success = success;
    }

    public TPathOriginator PathOriginator { get; private set; }

    public bool Success { get; private set; }
}
