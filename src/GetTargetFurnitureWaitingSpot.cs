/*
 * Behaviour-tree action that finds a waiting square near the target furniture. Start feeds the
 * model's waiting positions to a pathfinding module. A position can be the final spot only if its
 * grid square is empty and not locked for waiting. On success the square is requested at the
 * character's queue priority. The move target is set only inside the grant callback given to
 * RequestSquare, so Execute may report the pathfinding result before any move target exists.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class GetTargetFurnitureWaitingSpot : RAINAction
{
    private AI _ai;
    private CharacterModule _characterModule;
    private GridQueueModule _gridQueueModule;
    private PathfindingModule<Vector3> _pathfindingModule;

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _characterModule = new CharacterModule(ai);
            _gridQueueModule = new GridQueueModule(ai);
        }

        var sortedWaitingSpots = _characterModule.AIModel.GetPotentialWaitingSpots(_characterModule.AIModel.GetTargetFurniture());
        _pathfindingModule = new PathfindingModule<Vector3>(ai, sortedWaitingSpots, (spot) => spot);
        _pathfindingModule.IsFinalValidSpot = (position) => _gridQueueModule.IsSquareEmpty(position) && !_gridQueueModule.IsLockedForWaiting(position);
        _pathfindingModule.OnSuccess = (position) =>
        {
            _gridQueueModule.RequestSquare(position, _characterModule.AIModel.GetQueuePriority(), delegate() {
                    try{
                        // If GetTargetFurniture() returns null, the ArtModel access throws, and
                        // the empty catch swallows it, leaving the move target unchanged.
                        _characterModule.SetMoveTarget(ai, position, _characterModule.AIModel.GetTargetFurniture().ArtModel);
                    }catch{}
                    });
        };
    }

    public override ActionResult Execute(AI ai)
    {
        return _pathfindingModule.Execute();
    }

    public override void Stop(AI ai)
    {
        base.Stop(ai);
    }
}
