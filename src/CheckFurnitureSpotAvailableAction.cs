/*
 * Checks whether the customer's target furniture has a reachable spot whose grid square is empty.
 * Start collects the furniture's potential spots and builds a pathfinding module over their
 * positions, with the grid-queue emptiness test as the final check. Execute returns that module's
 * result each tick.
 */
using System;
using RAIN.Action;
using RAIN.Core;
using SellaZo.Models.DB;
using UnityEngine;

[RAINAction]
public class CheckFurnitureSpotAvailableAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CharacterModule _characterModule;
    private GridQueueModule _gridQueueModule;
    private PathfindingModule<Transform> _pathfindingModule;

    public CheckFurnitureSpotAvailableAction()
    {
    }

    public override void Start(RAIN.Core.AI ai)
    {
        // Any exception here is logged and leaves _pathfindingModule null, so Execute reports
        // failure.
        try
        {
            base.Start(ai);

            if (_ai != ai)
            {
                _ai = ai;
                _characterModule = new CharacterModule(ai);
                _gridQueueModule = new GridQueueModule(ai);
            }

            var spots = _characterModule.AIModel.GetPotentialSpots(_characterModule.AIModel.GetTargetFurniture());

            // Unlike the agent modules, the pathfinding module is rebuilt on every Start, so each
            // run uses the current target furniture's spots.
            _pathfindingModule = new PathfindingModule<Transform>(ai, spots,
                spot => spot.position);

            // A spot counts as final only when the grid queue reports the square at its position
            // as empty.
            _pathfindingModule.IsFinalValidSpot = spot => _gridQueueModule.IsSquareEmpty(spot.position);
        }
        catch (Exception e)
        {
            _pathfindingModule = null;
            Debug.LogException(e);
        }
    }

    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        if (_pathfindingModule == null)
            return ActionResult.FAILURE;
        return _pathfindingModule.Execute();
    }

    public override void Stop(RAIN.Core.AI ai)
    {
        base.Stop(ai);
    }
}
