/*
 * Lets a behaviour-tree branch run only when the customer's target furniture has a free spot to
 * queue at. Start fails at once if there is no target or its queue is full. Otherwise it builds a
 * pathfinding search over the furniture's potential spots, and a spot is accepted only if its grid
 * square is empty. Execute advances that search each tick until it settles, then runs the children
 * in order, resuming at the first child that has not yet succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINDecision]
public class IfTargetFurnitureQueueable : RAINDecision
{
    private int _lastRunning = 0;
    private AI _ai;     // To know if agent is changed in Start()
    private CustomerModule _customerModule;
    private GridQueueModule _gridQueueModule;
    ActionResult _actionSpotResult;
    ActionResult _waitingSpotResult;

    PathfindingModule<Transform> _actionSpotPathfindingModule;
    
    public IfTargetFurnitureQueueable() {}

    public override void Start(AI ai)
    {
        base.Start(ai);
        _lastRunning = 0;

        // The modules are rebuilt only when a different AI is passed, so one decision instance
        // reused by the same agent keeps them.
        if (_ai != ai)
        {
            _ai = ai;
            _customerModule = new CustomerModule(ai);
            _gridQueueModule = new GridQueueModule(ai);
        }

        CustomerAIModel model = _customerModule.AIModel;

        FurnitureView targetFurniture = model.GetTargetFurniture();
        
        // Handle if target furniture not exist
        if (targetFurniture == null || model.IsTargetFurnitureQueueFull()) 
        {
            // The failure is stored rather than returned, so Execute reports it on its first tick
            // without touching the pathfinding module, which is not rebuilt on this path.
            _actionSpotResult = ActionResult.FAILURE;
            return;
        }

        IList<Transform> potentialSpots = model.GetPotentialSpots(targetFurniture);
        
        _actionSpotPathfindingModule = new PathfindingModule<Transform>(ai, potentialSpots, (p) => {return p.position;});
        // A spot that pathfinding reaches is still rejected if another agent occupies its grid
        // square, so the search continues to the next candidate.
        _actionSpotPathfindingModule.IsFinalValidSpot = ((spot) => {return _gridQueueModule.IsSquareEmpty(spot.position);});
        
        _actionSpotResult = ActionResult.RUNNING;
    }
    
    public override ActionResult Execute(AI ai)
    {
        // Once the search leaves RUNNING its result is frozen until the next Start, so a found
        // spot is not searched for again while children run.
        if (_actionSpotResult == ActionResult.RUNNING)
        {
            _actionSpotResult = _actionSpotPathfindingModule.Execute();
        }

        if (_actionSpotResult != ActionResult.SUCCESS)
        {
            return _actionSpotResult;
        }

        ActionResult result = ActionResult.SUCCESS;
        // _lastRunning survives between ticks and only Start resets it, so children that already
        // succeeded are skipped. With no children the loop is skipped and SUCCESS is returned.
        while(_lastRunning < _children.Count)
        {
            result = _children[_lastRunning].Run(ai);
			if (result != ActionResult.SUCCESS)
            {
                break;
            }
            _lastRunning++;
        }
        return result;
    }

    public override void Stop(AI ai)
    {
        base.Stop(ai);
    }
}
