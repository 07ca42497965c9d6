/*
 * Behaviour-tree action that runs a pathfinding module over the spots around the target furniture
 * and returns its result each tick. No success callback is set, so this node sets no move target.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class TryGetFurnitureSpotAction : RAINAction
{
    private AI _ai;
    private CharacterModule _characterModule;
    private PathfindingModule<Transform> _pathfindingModule;

    public TryGetFurnitureSpotAction()
    {
    }

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _characterModule = new CharacterModule(ai);
        }

        // The spots are gathered anew on every Start.
        var sortedSpots = _characterModule.AIModel.GetPotentialSpots(_characterModule.AIModel.GetTargetFurniture());
        _pathfindingModule = new PathfindingModule<Transform>(ai, sortedSpots, (spot) => spot.position);
    }

    public override ActionResult Execute(AI ai)
    {
        return _pathfindingModule.Execute();
    }
}
