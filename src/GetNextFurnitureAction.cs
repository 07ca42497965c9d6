/*
 * Finds where a customer goes next, in one of two modes. With NeedAssist set, Start queues the
 * customer for its target furniture and sets up pathfinding over that furniture's spots. Execute
 * then waits to be first in the queue, runs pathfinding until a spot with an empty grid square
 * turns up, requests that square, locks it for waiting and sets the spot as the move target.
 * Waiting longer than maxWaitAtEntranceTime drops the assist and succeeds. Without NeedAssist,
 * Execute picks the next furniture to visit or makes the customer exit.
 */
using RAIN.Action;
using RAIN.Serialization;
using UnityEngine;
using EvdaFen;

[RAINAction]
public class GetNextFurnitureAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CustomerModule _customerModule;
    private CharacterModule _characterModule;
    private FurnitureView interestingFurniture;

    private GridQueueModule _gridQueueModule;

    private PathfindingModule<Transform> _pathfindingModule;
    /// <summary>
    /// _pathfindingResult keeps SUCCESS once reached, so pathfinding is not rerun; _gridQueueResult
    /// stays RUNNING until the square request's callback sets SUCCESS.
    /// </summary>
    private ActionResult _pathfindingResult;
    private ActionResult _gridQueueResult;
    private bool Ran = false;

    /// <summary>
    /// Seconds, compared against Time.time; a startWaitAtEntranceTime of 0 means the wait timer is
    /// not running.
    /// </summary>
    private float maxWaitAtEntranceTime = 30;
    private float startWaitAtEntranceTime = 0;

    public GetNextFurnitureAction()
    {
    }

    public override void Start(RAIN.Core.AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _customerModule = new CustomerModule(ai);
            _characterModule = new CharacterModule(ai);
            _gridQueueModule = new GridQueueModule(ai);
        }
        
        if (_characterModule.AIModel.NeedAssist)
        {
            var spots = _characterModule.AIModel.GetPotentialSpots(_characterModule.AIModel.GetTargetFurniture());

            _pathfindingModule = new PathfindingModule<Transform>(ai, spots,
                spot => spot.position);

            // On a found spot, any square already occupied is left first; if the target furniture
            // or its ContentView is gone, nothing is requested and _gridQueueResult stays RUNNING.
            _pathfindingModule.OnSuccess = spot =>
            {
				if (_gridQueueModule.IsOccupyingSquare())
				{
					_gridQueueModule.LeaveSquare();
				}

				FurnitureView targetFurniture = _characterModule.AIModel.GetTargetFurniture();

				if (!targetFurniture)
				{
					return;
				}

				Transform moveTarget = targetFurniture.ContentView;

				if (!moveTarget)
				{
					return;
				}

				// The move target and SUCCESS are set only inside the grant callback, so the
				// customer does not move until the grid queue gives it the square at that spot.
				_gridQueueModule.RequestSquare(spot.position, _characterModule.AIModel.GetQueuePriority(),
					() =>
					{
						_gridQueueModule.LockSquareForWaiting(spot.position, ai);

						_characterModule.SetMoveTarget(ai, spot.gameObject, spot);
                        _gridQueueResult = ActionResult.SUCCESS;
					});
            };

            _pathfindingModule.IsFinalValidSpot = spot => _gridQueueModule.IsSquareEmpty(spot.position);
            // When no spot passes the empty-square test, pathfinding reports RUNNING instead of
            // failing, so Execute keeps retrying until a square frees up or the wait times out.
            _pathfindingModule.NoFinalValidSpotsActionResult = ActionResult.RUNNING;

            // Queueing starts here, and Stop calls StopQueueing in both modes.
            _characterModule.AIModel.QueueForFurniture();

            _pathfindingResult = ActionResult.RUNNING;
            _gridQueueResult = ActionResult.RUNNING;
            // The timer is cleared on each Start, so every run gets a fresh wait.
            startWaitAtEntranceTime = 0;
        }
    }

    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        if (_characterModule.AIModel.NeedAssist)
        {
            try
            {
                if (!_characterModule.AIModel.IsQueueing())
                {
                    EvdaFenDebugTrace.TaggedError("ai", "Tryed to get furniture spot while not queueing?! Why??");

                    return ActionResult.FAILURE;
                }

                // Example: the first tick spent behind others stores Time.time, say 12.0; ticks
                // return RUNNING until Time.time passes 42.0, and then NeedAssist and the
                // service's HasAssist are cleared and the action succeeds with no move target.
                if (!_characterModule.AIModel.IsFirstInQueue())
                {
                    if (startWaitAtEntranceTime == 0)
                    {
                        startWaitAtEntranceTime = Time.time;
                    }
                    else if (Time.time - startWaitAtEntranceTime > maxWaitAtEntranceTime)
                    {
                        startWaitAtEntranceTime = 0;
                        _characterModule.AIModel.NeedAssist = false;
                        GameController.Instance.CharacterService.HasAssist = false;
                        return ActionResult.SUCCESS;
                    }
                    return ActionResult.RUNNING;
                }

                // The timer is not reset on reaching the front, so time spent waiting in the queue
                // also counts against the pathfinding wait below.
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
                    else
                    {
                        if (startWaitAtEntranceTime == 0)
                        {
                            startWaitAtEntranceTime = Time.time;
                        }
                        else if (Time.time - startWaitAtEntranceTime > maxWaitAtEntranceTime)
                        {
                            startWaitAtEntranceTime = 0;
                            _characterModule.AIModel.NeedAssist = false;
                            GameController.Instance.CharacterService.HasAssist = false;
                            return ActionResult.SUCCESS;
                        }
                    }
                    return ActionResult.RUNNING;
                }
                // After pathfinding succeeds, a missing target furniture fails the action before
                // the grid queue result is returned.
                if (_characterModule.AIModel.IsTargetFurnitureNull())
                    return ActionResult.FAILURE;

            }
            catch (System.Exception e)
            {
                EvdaFenDebugTrace.TaggedError("ai", e.ToString());
                return ActionResult.FAILURE;
            }
            // Any exception fails the action; otherwise it falls through to the grid queue result,
            // which is RUNNING until the square is granted.
            return _gridQueueResult;
        }

        // Without NeedAssist the search runs from the body's transform; finding nothing makes the
        // customer exit immediately and fails the action.
        var nextContentView = _customerModule.AIModel.FindNextFurnitureToVisit(ai.Body.transform);
        
        if (nextContentView == null)
        {
            _customerModule.AIModel.ExitImmediately();
            return ActionResult.FAILURE;
        }

        _customerModule.SetMoveTarget(ai, nextContentView.ContentView.gameObject, nextContentView.ContentView);

        return ActionResult.SUCCESS;
    }
    
    public override void Stop(RAIN.Core.AI ai)
    {
        // StopQueueing runs on every Stop, including runs where NeedAssist was off and Start
        // queued nothing.
        _characterModule.AIModel.StopQueueing();

        base.Stop(ai);
    }
}
