/*
 * Behaviour-tree action that routes the character to a spot beside its target furniture. Start
 * passes the model's candidate spots to a pathfinding module that compares spots by their
 * positions. Execute returns that module's result each tick. On success, the callback aims the
 * character at the chosen spot, with the furniture's content view as the dynamic target.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class GetTargetFurnitureSpot : RAINAction
{
    private AI _ai;
    private CharacterModule _characterModule;
    private PathfindingModule<Transform> _pathfindingModule;

    public GetTargetFurnitureSpot()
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

        var sortedSpots = _characterModule.AIModel.GetPotentialSpots(_characterModule.AIModel.GetTargetFurniture());
        _pathfindingModule = new PathfindingModule<Transform>(ai, sortedSpots, (spot) => spot.position);
        _pathfindingModule.OnSuccess = (spot) =>
        {
            // The furniture is looked up again when success arrives rather than captured at Start.
            var dynamicTarget = _characterModule.AIModel.GetTargetFurniture().ContentView;
            _characterModule.SetMoveTarget(ai, spot.gameObject, dynamicTarget);
        };
    }

    public override ActionResult Execute(AI ai)
    {
        return _pathfindingModule.Execute();
    }
}
