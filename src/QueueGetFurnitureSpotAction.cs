/*
 * Behaviour-tree action that queues a character for its target furniture and then claims a grid
 * square at a free spot beside it. Start builds a pathfinding module in which a spot is final only
 * if its square is empty. Start also joins the furniture queue and resets both stored results to
 * RUNNING. Execute waits for the head of the queue, runs pathfinding until SUCCESS, then checks
 * the furniture. It returns _gridQueueResult, which becomes SUCCESS only when the grid grants the
 * requested square. Stop leaves the queue.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class QueueGetFurnitureSpotAction : RAINAction
{
    private AI _ai;
    private GridQueueModule _gridQueueModule;
    private CharacterModule _characterModule;
    private PathfindingModule<Transform> _pathfindingModule;
    /// <summary>
    /// Kept across ticks so pathfinding stops running once it has succeeded.
    /// </summary>
    private ActionResult _pathfindingResult;
    /// <summary>
    /// Set to SUCCESS only inside the RequestSquare grant callback.
    /// </summary>
    private ActionResult _gridQueueResult;

    public QueueGetFurnitureSpotAction()
    {
    }

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _characterModule = new CharacterModule(ai);
            _gridQueueModule = new GridQueueModule(ai);
        }

        var sortedSpots = _characterModule.AIModel.GetPotentialSpots(_characterModule.AIModel.GetTargetFurniture());

        _pathfindingModule = new PathfindingModule<Transform>(ai, sortedSpots, (spot) => spot.position);
        _pathfindingModule.OnSuccess = (spot) =>
        {
            // Any square the character already holds is left before a new one is requested.
            if (_gridQueueModule.IsOccupyingSquare())
            {
                _gridQueueModule.LeaveSquare();
            }
            FurnitureView targetFurniture = _characterModule.AIModel.GetTargetFurniture();
            // If the furniture or its content view is missing, no square is requested, so
            // _gridQueueResult stays RUNNING.
            if(!targetFurniture)return;

            Transform dynamicTarget = targetFurniture.ContentView;
            if(!dynamicTarget)return;

            // The grant callback locks the square for waiting, sets the move target to the spot,
            // and marks the grid step done.
            _gridQueueModule.RequestSquare(spot.position, _characterModule.AIModel.GetQueuePriority(), delegate() {
                _gridQueueModule.LockSquareForWaiting(spot.position, ai);
                _characterModule.SetMoveTarget(ai, spot.gameObject, spot);
                _gridQueueResult = ActionResult.SUCCESS;
            });
        };
        _pathfindingModule.IsFinalValidSpot = (spot) => _gridQueueModule.IsSquareEmpty(spot.position);
        // When no spot has an empty square, pathfinding reports RUNNING instead of failing, so the
        // character keeps waiting.
        _pathfindingModule.NoFinalValidSpotsActionResult = ActionResult.RUNNING;
        _characterModule.AIModel.QueueForFurniture();
        _pathfindingResult = ActionResult.RUNNING;
        _gridQueueResult = ActionResult.RUNNING;
    }

    public override ActionResult Execute(AI ai)
    {
        try{
            // Execute needs the queue joined in Start; if the character is not queueing, it logs
            // an error and fails.
            if(!_characterModule.AIModel.IsQueueing())
            {
                EvdaFen.EvdaFenDebugTrace.TaggedError("ai", "Tryed to get furniture spot while not queueing?! Why??");
                return ActionResult.FAILURE;
            }

            if (!_characterModule.AIModel.IsFirstInQueue())
            {
                return ActionResult.RUNNING;
            }


            // Pathfinding runs only until its first SUCCESS; later ticks skip it and go straight
            // to the furniture checks.
            if (_pathfindingResult != ActionResult.SUCCESS)
            {
                _pathfindingResult = _pathfindingModule.Execute();
            }

            if (_pathfindingResult != ActionResult.SUCCESS)
            {
                if (_pathfindingResult == ActionResult.FAILURE)
                {
                    return ActionResult.FAILURE;
                }
                return ActionResult.RUNNING;
            }

            if (_characterModule.AIModel.IsTargetFurnitureNull())
            {
                return ActionResult.FAILURE;
            }

            // Dirty furniture holds the action in RUNNING without failing it.
            if (_characterModule.AIModel.IsTargetFurnitureDirty())
            {
                return ActionResult.RUNNING;
            }
        }catch(System.Exception e){
            EvdaFen.EvdaFenDebugTrace.TaggedError("ai", e.ToString());
            return ActionResult.FAILURE;
        }
        // Reached only after pathfinding has succeeded and the furniture is present and not dirty.
        return _gridQueueResult;
    }

    public override void Stop(AI ai)
    {
        // Called on every stop, whether the action succeeded, failed or was aborted.
        _characterModule.AIModel.StopQueueing();
        base.Stop(ai);
    }
}
