/*
 * Behaviour-tree action that queues a staff character and then routes it to the spot nearest its
 * body. Start checks HandleActionType. Assist and Advice draw spots around the target character;
 * every other type draws spots around the target furniture. Start then builds a pathfinding module
 * over those spots and joins the matching queue. Execute returns RUNNING until the character is
 * first in queue, then forwards pathfinding results. Stop always calls StopQueueing, whether the
 * node finished or was aborted.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class QueueGetClosestFurnitureSpotAction : RAINAction
{
    private AI _ai;
    private CharacterModule _characterModule;
    private StaffModule _staffModule;
    private PathfindingModule<Transform> _pathfindingModule;

    public QueueGetClosestFurnitureSpotAction()
    {
    }

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _characterModule = new CharacterModule(ai);
            _staffModule = new StaffModule(ai);
        }

        // Assist and Advice target a character; every other handle type targets furniture. The
        // same test picks the queue at the end of Start.
        if(_staffModule.AIModel.HandleActionType == HandleActionType.Assist || _staffModule.AIModel.HandleActionType == HandleActionType.Advice){
            var sortedSpots = _characterModule.AIModel.GetPotentialSpotsForCharacter(_characterModule.AIModel.GetTargetCharacter());
            _pathfindingModule = new PathfindingModule<Transform>(ai, sortedSpots, (t) => t.position);
            _pathfindingModule.OnSuccess = (spot) =>
            {
                var dynamicTarget = _characterModule.AIModel.GetTargetCharacter().ContentView;
                // The chosen spot is both the fixed target's game object and the dynamic target.
                _characterModule.SetMoveTarget(ai, spot.gameObject, spot);
            };
        }else{
            var sortedSpots = _characterModule.AIModel.GetPotentialSpots(_characterModule.AIModel.GetTargetFurniture());
            _pathfindingModule = new PathfindingModule<Transform>(ai, sortedSpots, (t) => t.position);
            _pathfindingModule.OnSuccess = (spot) =>
            {
                var dynamicTarget = _characterModule.AIModel.GetTargetFurniture().ContentView;
                _characterModule.SetMoveTarget(ai, spot.gameObject, spot);
            };
        }


        // A spot is valid whenever its Transform converts to true, that is, when it is not null
        // and not destroyed.
        _pathfindingModule.IsFinalValidSpot = (spot) => spot;
        // Picks the spot with the smallest straight-line distance to the body. For spots at 3.0
        // and 1.5 units, the second wins. Because the comparison is strict, a tie keeps the
        // earlier spot. An empty list returns null.
        _pathfindingModule.GetFinalSpot = (spots) =>
        {
            float closestDistance = float.MaxValue;
            Transform closestSpot = null;
            foreach (var spot in spots)
            {
                float distance = Vector3.Distance(spot.position, ai.Body.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestSpot = spot;
                }
            }
            return closestSpot;
        };
        // The queue is joined only after the pathfinding module is ready, and in the queue that
        // matches the branch above.
        if(_staffModule.AIModel.HandleActionType == HandleActionType.Assist || _staffModule.AIModel.HandleActionType == HandleActionType.Advice){
            _characterModule.AIModel.QueueForCharacter();
        }else{
            _characterModule.AIModel.QueueForFurniture();
        }
    }

    public override ActionResult Execute(AI ai)
    {
        // Pathfinding does not start until this character reaches the head of the queue.
        if (!_characterModule.AIModel.IsFirstInQueue())
        {
            return ActionResult.RUNNING;
        }

        return _pathfindingModule.Execute();
    }

    public override void Stop(AI ai)
    {
        _characterModule.AIModel.StopQueueing();
        base.Stop(ai);
    }
}
