/*
 * Assigns staff tasks to staff characters. A request goes straight to a staff already tied to the
 * same shopper or furniture. It is parked in a pending list when no staff is AvailableForBoth, or
 * else handed to a pathfinding executor with one path request per staff. That callback assigns it
 * to the closest available staff whose path succeeded. When a staff reports completion, the
 * pending list is ordered by distance to it and passed to it. TryAssignNewStaffTaskAsync then
 * pathfinds that staff's next task, one at a time, re-entering from its callback. Assist and
 * Advice target a shopper by TargetShopperId; all other action types target furniture by
 * TargetUserFurnitureId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaZo.Services;
using UnityEngine;

public class StaffTaskManager : IStaffTaskManager
{
    /// <summary>
    /// Staff last given an Assist or Advice task; each place that sets it also sends the matching
    /// analytics event.
    /// </summary>
    private SellaZo.Services.StaffCharacter _AssistStaff = null;
    public SellaZo.Services.StaffCharacter AssistStaff
    {
        get { return _AssistStaff; }
        set { _AssistStaff = value; }
    }

    private List<SellaZo.Services.StaffCharacter> _staffs = new List<SellaZo.Services.StaffCharacter>();
    /// <summary>
    /// Tasks waiting for a staff; they leave only through TryAssignNewStaffTaskAsyncCallback or
    /// ClearAll.
    /// </summary>
    private List<StaffTask> _taskList = new List<StaffTask>();

    private PathfindingTaskExecutor<StaffTask, SellaZo.Services.StaffCharacter> _pathfindingTaskExecutor 
        = new PathfindingTaskExecutor<StaffTask, SellaZo.Services.StaffCharacter>();

    /// <summary>
    /// Also registers this manager with the staff's StaffAIModel. Adding the same staff twice lists
    /// it twice.
    /// </summary>
    public void AddStaff(SellaZo.Services.StaffCharacter staffCharacter)
    {
        _staffs.Add(staffCharacter);
        staffCharacter.GetAI<StaffAIModel>().RegisterStaffManager(this);
    }

    /// <summary>
    /// The availability test covers all staff and runs first. So when nobody is AvailableForBoth,
    /// the task is parked even if a staff already serves the same shopper or furniture.
    /// </summary>
    public void RequestStaffTask(StaffTask staffTask)
    {
        // check assist / advise
        // if no staff is available for assist & advise -> put it into list
        // if a staff is already handling the shopper -> assign the task to that staff
        if (staffTask.HandleActionType == HandleActionType.Assist
            || staffTask.HandleActionType == HandleActionType.Advice)
        {
            if (!_staffs.Any(staff => staff.GetAI<StaffAIModel>().AvailableForBoth))
            {
                _taskList.Add(staffTask);
                return;
            }

            // Matches on the shopper's Character object looked up from TargetShopperId. The
            // matched staff gets the task whether or not it is itself AvailableForBoth.
            var existedStaff = _staffs.FirstOrDefault(staff => staff.GetAI<StaffAIModel>().CharacterToHandle != null
                                      && staff.GetAI<StaffAIModel>().CharacterToHandle ==
                                      GameController.Instance.CharacterService
                                          .GetCharacterViewByCharacterCount(staffTask.TargetShopperId).Character);

            if (existedStaff != null)
            {
                // already existed staff to handle the character, override staffTask
                existedStaff.GetAI<StaffAIModel>().AssignStaffTask(staffTask);

                AssistStaff = existedStaff;

                TenjinService.SendEvent(string.Format("assist_shopper_staffserve_{0}_{1}_lv{2}", AssistStaff.CharacterId, GameController.Instance.CurrentBoutique.BoutiqueNameShort, GameController.Instance.UserDataService.UserData.UserLevel));
            }
            else
            {
                // no staff so far -> assign new staff.
                RequestStaffTaskAsync(staffTask);
            }
        }
        else
        {
            // check available staff
            // if no staff available -> put into list
            // if already have staff handle the furniture -> update task
            if (!_staffs.Any(staff => staff.GetAI<StaffAIModel>().AvailableForBoth))
            {
                _taskList.Add(staffTask);
                return;
            }

            // Matches on the furniture a staff is currently handling; as with shoppers, that
            // staff's availability is not checked.
            var existedStaff = _staffs.FirstOrDefault(staff => staff.GetAI<StaffAIModel>().FurnitureToHandle != null
                                      && staff.GetAI<StaffAIModel>().FurnitureToHandle.UserFurnitureId == staffTask.TargetUserFurnitureId);

            if (existedStaff != null)
            {
                // already existed staff to handle the furniture, override staffTask
                existedStaff.GetAI<StaffAIModel>().AssignStaffTask(staffTask);
            }
            else
            {
                // a staff is already heading to or just handled the target furniture
                if (staffTask.HandleActionType == HandleActionType.ReceiveMoney
                    || staffTask.HandleActionType == HandleActionType.WorkRegister)
                {
                    // For these two action types, a staff walking to the same furniture or that
                    // last handled it also takes the task, so the same staff keeps serving that
                    // furniture instead of a second one being sent.
                    var dest_existedStaff = _staffs.FirstOrDefault(staff =>
                    {
                        var furniture = staff.GetAI<StaffAIModel>().GetTargetFurniture();
                        var lastFurniture = staff.GetAI<StaffAIModel>().LastFurnitureHandled;
                        return (furniture && furniture.UserFurniture.UserFurnitureId == staffTask.TargetUserFurnitureId)
                               || (lastFurniture != null && lastFurniture.UserFurnitureId == staffTask.TargetUserFurnitureId);
                    });

                    if (dest_existedStaff != null)
                    {
                        dest_existedStaff.GetAI<StaffAIModel>().AssignStaffTask(staffTask);
                        return;
                    }
                }

                // no staff so far -> assign new staff.
                RequestStaffTaskAsync(staffTask);
            }


        }


    }

    /// <summary>
    /// Only queues work; the result arrives in RequestStaffTaskAsyncCallback. The unreachable limit
    /// is set to the staff count, matching the one path request built below for each staff.
    /// </summary>
    private void RequestStaffTaskAsync(StaffTask staffTask)
    {
        staffTask.SetMaxUnreachableCount(_staffs.Count);

        if (staffTask.HandleActionType == HandleActionType.Assist
            || staffTask.HandleActionType == HandleActionType.Advice)
        {
            // Each staff gets a path request from its current position to the shopper's spots.
            var spots = GameController.Instance.CharacterService.GetCharacterViewByCharacterCount(staffTask.TargetShopperId).Spots;
            var tasks = new List<PathfindingTask<SellaZo.Services.StaffCharacter>>();
            foreach (SellaZo.Services.StaffCharacter staff in _staffs)
            {
                PathfindingTask<SellaZo.Services.StaffCharacter> task =
                new PathfindingTask<SellaZo.Services.StaffCharacter>(staff, staff.CharacterComponent.transform.position, spots);
                tasks.Add(task);
            }

            _pathfindingTaskExecutor.EnqueueTask(staffTask, tasks, RequestStaffTaskAsyncCallback);
        }
        else
        {
            // Same as above, with the furniture view's spots as destinations.
            var spots = GameController.Instance.FurnitureService.GetFurnitureView(staffTask.TargetUserFurnitureId).Spots;
            var tasks = new List<PathfindingTask<SellaZo.Services.StaffCharacter>>();
            foreach (SellaZo.Services.StaffCharacter staff in _staffs)
            {
                PathfindingTask<SellaZo.Services.StaffCharacter> task =
                    new PathfindingTask<SellaZo.Services.StaffCharacter>(staff, staff.CharacterComponent.transform.position, spots);
                tasks.Add(task);
            }

            _pathfindingTaskExecutor.EnqueueTask(staffTask, tasks, RequestStaffTaskAsyncCallback);
        }
    }

    /// <summary>
    /// Each failed path is marked against the task before anything else, so Failed reflects all
    /// results when it is tested below.
    /// </summary>
    private void RequestStaffTaskAsyncCallback(StaffTask staffTask, IList<PathfindingResult<SellaZo.Services.StaffCharacter>> pathfindingResults)
    {
        foreach (var result in pathfindingResults)
        {
            if (!result.Success)
            {
                staffTask.MarkUnreachable();
            }
        }

        if (staffTask.HandleActionType == HandleActionType.Assist
            || staffTask.HandleActionType == HandleActionType.Advice)
        {
            var targetShopper = GameController.Instance.CharacterService.GetCharacterViewByCharacterCount(staffTask.TargetShopperId);
            // A shopper view that is missing or destroyed by the time paths return fails the task
            // as well.
            if (staffTask.Failed || !targetShopper) // all paths are unreachable
            {
                staffTask.DoFailureAction();
                return;
            }

            var successTasks = pathfindingResults.Where(p => p.Success).ToList();

            // if has no available staff, push into list
            if (!successTasks.Any(p => p.PathOriginator.GetAI<StaffAIModel>().AvailableForBoth))
            {
                _taskList.Add(staffTask);
                return;
            }

            // Sorted by straight-line distance, not path length. The filtered First then skips
            // nearer busy staff. Example: A busy at 2 m, B free at 5 m, C free at 8 m yields B.
            var sortedStaffs = successTasks.LinqlessOrderBy(x =>  Vector3.Distance(x.PathOriginator.CharacterComponent.transform.position,  targetShopper.Character.CharacterComponent.transform.position));
            var closestStaffTask = sortedStaffs.First(p => p.PathOriginator.GetAI<StaffAIModel>().AvailableForBoth);

            var staff = closestStaffTask.PathOriginator;
            staff.GetAI<StaffAIModel>().AssignStaffTask(staffTask);

            AssistStaff = staff;
            TenjinService.SendEvent(string.Format("assist_shopper_staffserve_{0}_{1}_lv{2}", AssistStaff.CharacterId, GameController.Instance.CurrentBoutique.BoutiqueNameShort, GameController.Instance.UserDataService.UserData.UserLevel));
        }
        else
        {
            var targetUserFurniture = GameController.Instance.FurnitureService.GetFurnitureView(staffTask.TargetUserFurnitureId);
            // Runs before the Failed test below, so the mark is taken into account there.
            if (targetUserFurniture && targetUserFurniture.FurnitureNew.AttachmentId != 0)
            {
                staffTask.MarkHasAttachment(); // this will be regarded as unreacable
            }

            if (staffTask.Failed || !targetUserFurniture) // all path are unreachable
            {
                staffTask.DoFailureAction();
                return;
            }

            var successTasks = pathfindingResults.Where(p => p.Success).ToList();

            // if has no available staff, push into list
            if (!successTasks.Any(p => p.PathOriginator.GetAI<StaffAIModel>().AvailableForBoth))
            {
                _taskList.Add(staffTask);
                return;
            }

            // Same closest-available choice as for shoppers, measured to the furniture's ArtModel.
            var sortedStaffs = successTasks.LinqlessOrderBy(x => Vector3.Distance(x.PathOriginator.CharacterComponent.transform.position, targetUserFurniture.ArtModel.transform.position));
            var closestStaffTask = sortedStaffs.First(p => p.PathOriginator.GetAI<StaffAIModel>().AvailableForBoth);

            var staff = closestStaffTask.PathOriginator;
            staff.GetAI<StaffAIModel>().AssignStaffTask(staffTask);
        }
    }

    /// <summary>
    /// Linear scan; returns null when no staff has that ID.
    /// </summary>
    public SellaZo.Services.StaffCharacter GetStaffCharacter(int characterId)
    {
        return _staffs.FirstOrDefault(x => x.CharacterId == characterId);
    }

    public SellaZo.Services.StaffCharacter GetStaffCharacter(StaffAIModel AI)
    {
        return _staffs.FirstOrDefault(x => x.GetAI<StaffAIModel>() == AI);
    }

    /// <summary>
    /// Returns without calling TryAssignNewStaffTaskAsync when nothing is pending. Otherwise the
    /// whole pending list is ordered by distance from the finishing staff and given to it. Tasks
    /// stay in _taskList until a callback assigns them.
    /// </summary>
    public void NotifyStaffTaskComplete(StaffAIModel caller)
    {
        if (_taskList.Count == 0)
        {
            return;
        }

        var staff = GetStaffCharacter(caller);
        var taskList = _taskList.LinqlessOrderBy(staffTask =>
        {
            if (staffTask.HandleActionType == HandleActionType.Assist
                   || staffTask.HandleActionType == HandleActionType.Advice)
            {
                var character = GameController.Instance.CharacterService.GetCharacterViewByCharacterCount(staffTask.TargetShopperId);
                if(!character)
                {
                    // Targets that no longer exist sort last instead of being dropped;
                    // TryAssignNewStaffTaskAsync later gives them an empty spot array.
                    return float.MaxValue;
                }

                return Vector3.Distance(staff.CharacterComponent.transform.position, character.Character.CharacterComponent.transform.position);
            }

            var furniture = GameController.Instance.FurnitureService.GetFurnitureView(staffTask.TargetUserFurnitureId);
            if (!furniture)
            {
                return float.MaxValue;
            }
            
            return Vector3.Distance(staff.CharacterComponent.transform.position, furniture.ArtModel.transform.position);

        });
        staff.SetStaffTasks(taskList);

        TryAssignNewStaffTaskAsync(staff);

    }

    /// <summary>
    /// Takes the staff's next task and queues one path request for that staff only. The callback
    /// calls this method again, so the loop runs until GetNextStaffTask returns null or a branch
    /// returns early.
    /// </summary>
    private void TryAssignNewStaffTaskAsync(SellaZo.Services.StaffCharacter staff)
    {
        var staffTask = staff.GetNextStaffTask();

        if(staffTask == null)
        {
            return;
        }

        if (staffTask.HandleActionType == HandleActionType.Assist
            || staffTask.HandleActionType == HandleActionType.Advice)
        {
            var characterview = GameController.Instance.CharacterService.GetCharacterViewByCharacterCount(
                staffTask.TargetShopperId);
            // An empty array keeps the request valid when the shopper is gone and leaves the
            // outcome to the pathfinder.
            var spots = characterview ? characterview.Spots : new Transform[0];

            var task = new PathfindingTask<SellaZo.Services.StaffCharacter>(
                staff, staff.CharacterComponent.transform.position, spots);

            _pathfindingTaskExecutor.EnqueueTask(staffTask, task, TryAssignNewStaffTaskAsyncCallback);
        }
        else
        {
            var furnitureView = GameController.Instance.FurnitureService.GetFurnitureView(staffTask.TargetUserFurnitureId);
            var spots = furnitureView ? furnitureView.Spots : new Transform[0];

            var task = new PathfindingTask<SellaZo.Services.StaffCharacter>(
                staff, staff.CharacterComponent.transform.position, spots);

            _pathfindingTaskExecutor.EnqueueTask(staffTask, task, TryAssignNewStaffTaskAsyncCallback);
        }
    }

    private void TryAssignNewStaffTaskAsyncCallback(StaffTask staffTask, IList<PathfindingResult<SellaZo.Services.StaffCharacter>> pathfindingResults)
    {
        // Only one PathfindingTask was queued, so the first result belongs to this staff.
        var currentResult = pathfindingResults.First();
        try
        {
            if (currentResult.Success)
            {
                // Absence from _taskList means another callback already assigned or failed the
                // task, or ClearAll ran; it is then left alone.
                if (_taskList.Contains(staffTask))
                {
                    // check the staff that is handling the same item
                    if (staffTask.HandleActionType == HandleActionType.ReceiveMoney
                        || staffTask.HandleActionType == HandleActionType.WorkRegister)
                    {
                        // Even after a successful path, a staff heading to or last at the same
                        // furniture is preferred over this one.
                        var dest_existedStaff = _staffs.FirstOrDefault(staff =>
                        {
                            var furniture = staff.GetAI<StaffAIModel>().GetTargetFurniture();
                            var lastFurniture = staff.GetAI<StaffAIModel>().LastFurnitureHandled;
                            return (furniture && furniture.UserFurniture.UserFurnitureId == staffTask.TargetUserFurnitureId) 
                                || (lastFurniture != null && lastFurniture.UserFurnitureId == staffTask.TargetUserFurnitureId);
                        });

                        // assign to the staff that is handling the same item
                        if (dest_existedStaff != null)
                        {
                            _taskList.Remove(staffTask);
                            dest_existedStaff.GetAI<StaffAIModel>().AssignStaffTask(staffTask);
                            // Returning skips the recursive call at the end, so this staff takes
                            // no further pending task until it reports completion again.
                            return;
                        }

                        _taskList.Remove(staffTask);
                        // This branch does not return, so control reaches the recursive call and
                        // this staff is asked for its next task too.
                        currentResult.PathOriginator.GetAI<StaffAIModel>().AssignStaffTask(staffTask);
                    }
                    else
                    {
                        _taskList.Remove(staffTask);
                        currentResult.PathOriginator.GetAI<StaffAIModel>().AssignStaffTask(staffTask);
                        if (staffTask.HandleActionType == HandleActionType.Assist
                        || staffTask.HandleActionType == HandleActionType.Advice)
                        {
                            AssistStaff = GameController.Instance.CharacterService.GetStaffByCharacterId(currentResult.PathOriginator.CharacterId);

                            TenjinService.SendEvent(string.Format("assist_shopper_staffserve_{0}_{1}_lv{2}", AssistStaff.CharacterId, GameController.Instance.CurrentBoutique.BoutiqueNameShort, GameController.Instance.UserDataService.UserData.UserLevel));
                        }
                        // As above, returning here ends this staff's loop until its next
                        // completion report.
                        return;
                    }
                }
                else
                {
                    Debug.LogError("AssignNewStaffTask Fail: task already assigned to other staff (Message for debug, should remove if the bug fixed)");
                }
            }
            else
            {
                // A failed path only marks the task; it stays pending unless the mark makes it
                // Failed below.
                staffTask.MarkUnreachable();
            }

            // The attachment mark applies to furniture tasks only, as in
            // RequestStaffTaskAsyncCallback.
            if (!(staffTask.HandleActionType == HandleActionType.Assist
                  || staffTask.HandleActionType == HandleActionType.Advice))
            {
                var targetUserFurniture =
                    GameController.Instance.FurnitureService.GetFurnitureView(staffTask.TargetUserFurnitureId);
                if (targetUserFurniture && targetUserFurniture.FurnitureNew.AttachmentId != 0)
                {
                    staffTask.MarkHasAttachment(); // this will be regarded as unreacable
                }
            }

            // Failure is acted on only for tasks still pending, so a task another staff already
            // took is never failed here.
            if (staffTask.Failed && _taskList.Contains(staffTask))
            {
                staffTask.DoFailureAction();
                _taskList.Remove(staffTask);
            }

        }
        catch (Exception e)
        {
            // Exceptions are logged and swallowed so the recursive call below still runs and the
            // staff keeps working through its tasks.
            Debug.LogException(e);
        }

        TryAssignNewStaffTaskAsync(currentResult.PathOriginator);
    }

    /// <summary>
    /// Drops all staff, pending tasks and queued path requests; AssistStaff keeps its value.
    /// </summary>
    public void ClearAll()
    {
        _staffs.Clear();
        _taskList.Clear();
        _pathfindingTaskExecutor.ClearAllTasks();
    }
}
