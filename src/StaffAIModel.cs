/*
 * Keeps a first-in, first-out queue of StaffTask items for one staff character, where the head of
 * the queue is the task in progress. AssignStaffTask loads a task through DoTask only when nothing
 * is queued. The behaviour side then calls FindFurnitureToHandle or FindCharacterToHandle to push
 * the loaded target into the base model and the gizmo text, and calls HandleFurniture or
 * HandleCharacter to run the start action. Finishing with HandleActionSuccess or
 * HandleActionFailed runs the matching callback and clears the targets. It then dequeues the
 * finished task, loads the next one and notifies the registered staff manager. StaffGizmoState
 * holds the debug text shown for the staff member.
 */
using EvdaFen;
using SellaZo.Models.DB;
using SellaZo.Services;
using RAIN.Core;
using RAIN.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

[RAINSerializableClassAttribute]
[RAINElement("Staff AI Model")]
public class StaffAIModel : CharacterAIModel
{
    /// <summary>
    /// Backing field for _staffTaskQueue, created on first use. The task at its head is the one
    /// whose targets and callbacks DoTask last loaded.
    /// </summary>
    private Queue<StaffTask> _varStaffTaskQueue = null;
    /// <summary>
    /// HandleActionComplete calls NotifyStaffTaskComplete on this, so RegisterStaffManager must run
    /// before any task finishes.
    /// </summary>
    private IStaffTaskManager _staffManager;
    private StaffGizmoState _staffGizmoState = new StaffGizmoState();


    public StaffAIModel()
        : base()
    { }

    /// <summary>
    /// Copied from FurnitureToHandle when a task finishes; GetBehaviour reads it to choose
    /// REGISTER.
    /// </summary>
    public UserFurniture LastFurnitureHandled { get; private set; }

    public UserFurniture FurnitureToHandle { get; private set; }
    public OmgCharacter CharacterToHandle { get; private set; }

    /// <summary>
    /// These three callbacks are copied from the current task by DoTask and replaced whenever the
    /// next task is loaded.
    /// </summary>
    private Action _handleStartAction { get; set; }
    private Action _handleSuccessAction { get; set; }
    private Action _handleFailureAction { get; set; }

    public HandleActionType HandleActionType { get; private set; }

    //Guarantee queue has a queue in it. 
    private Queue<StaffTask> _staffTaskQueue
    {
        get
        {
            if (_varStaffTaskQueue == null)
                _varStaffTaskQueue = new Queue<StaffTask>();
            return _varStaffTaskQueue;
        }
    }

    public void RegisterStaffManager(StaffTaskManager staffManager)
    {
        _staffManager = staffManager;
    }

    public void AssignStaffTask(StaffTask staffTask)
    {
        // An empty queue means there is no current task, so the new one is loaded at once. For
        // example, assigning A then B loads A (count 0) and leaves B waiting in [A, B] until A
        // completes.
        if (_staffTaskQueue.Count == 0)
        {
            DoTask(staffTask);
        }
        _staffTaskQueue.Enqueue(staffTask);
    }

    private void DoTask(StaffTask staffTask)
    {
        // An id of zero means the task has no furniture target, and the property keeps its current
        // value.
        if (staffTask.TargetUserFurnitureId != 0)
        {
            var furnitureToHandle = UserDataService.GetUserFurniture(staffTask.TargetUserFurnitureId);
            FurnitureToHandle = furnitureToHandle;
        }
        if (staffTask.TargetShopperId != 0)
        {
            // The shopper id is resolved through the character service's lookup by character
            // count.
            var characterToHandle = GameController.Instance.CharacterService.GetCharacterViewByCharacterCount(staffTask.TargetShopperId).Character;
            CharacterToHandle = characterToHandle;
        }

        HandleActionType = staffTask.HandleActionType;
        _handleStartAction = staffTask.DoStartAction;
        _handleSuccessAction = staffTask.DoSuccessAction;
        _handleFailureAction = staffTask.DoFailureAction;
    }


    private void OnTargetFurnitureChanged()
    {
    }

    private void OnTargetCharacterChanged()
    {
    }

    //OIM-2540 - re-implemented to allow one staff member to handle shoppers and furniture. 
    public bool AvailableForBoth
    {
        get
        {
            // True only when neither a furniture target nor a character target is set.
            return FurnitureToHandle == null && CharacterToHandle == null;
        }
    }
    public bool Available
    {
        get
        {
            // Checks only the furniture target, so a staff member busy with a character still
            // counts as available here.
            return FurnitureToHandle == null;
        }
    }

    public bool AvailableForCharacter
    {
        get
        {
            return CharacterToHandle == null;
        }
    }

    public UserFurniture FindFurnitureToHandle()
    {
        // Hands the loaded furniture to the base model's target with a no-op change callback, then
        // shows the base _targetFurniture in the gizmo text.
        SetTargetFurniture(FurnitureToHandle, OnTargetFurnitureChanged);
        _staffGizmoState.HandleFurniture(_targetFurniture);
        return FurnitureToHandle;
    }

    public OmgCharacter FindCharacterToHandle()
    {
        SetTargetCharacter(CharacterToHandle, OnTargetCharacterChanged);
        _staffGizmoState.HandleCharacter(_targetCharacter);

        return CharacterToHandle;
    }

    public void HandleFurniture()
    {
        // Available being true means no furniture task is loaded, so the start action is skipped.
        if (Available)
        {
            EvdaFenDebugTrace.TaggedError("ai", "Cannot handle a furniture without first calling FindFurnitureToHandle.");
            return;
        }
        if (_handleStartAction != null)
        {
            _handleStartAction();
        }
    }

    public void HandleCharacter()
    {
        if (AvailableForCharacter)
        {
            EvdaFenDebugTrace.TaggedError("ai", "Cannot handle a character without first calling CharacterToHandle.");
            return;
        }
        if (_handleStartAction != null)
        {
            _handleStartAction();
        }
    }

    public void HandleActionSuccess()
    {
        // The callback runs before HandleActionComplete because that method loads the next task
        // and overwrites the stored callbacks.
        if (_handleSuccessAction != null)
        {
            _handleSuccessAction();
        }

        HandleActionComplete();
    }
    public void HandleActionFailed()
    {
        if (_handleFailureAction != null)
        {
            _handleFailureAction();
        }

        HandleActionComplete();
    }
    private void HandleActionComplete()
    {
        _staffGizmoState.HandleActionComplete();

        // Recorded before clearing, so GetBehaviour can still see whether the last job was at a
        // register.
        LastFurnitureHandled = FurnitureToHandle;
        FurnitureToHandle = null;
        CharacterToHandle = null;
        // Expects the finished task at the head of the queue; removing it lets Peek see the next
        // task.
        _staffTaskQueue.Dequeue();
        // The loop repeats only when DoTask throws; a successful load breaks out and leaves that
        // task at the head.
        while (_staffTaskQueue.Count > 0)
        {
            try
            {
                // If DoTask throws, the exception is logged, that task fails and is dropped, the
                // next one is tried, and the staff manager is still notified below.
                DoTask(_staffTaskQueue.Peek());
                break;
            }
            catch (Exception e) //Stop the staff from locking up from null exceptions. 
            {
                Debug.LogException(e);
                // Clears any target the failing DoTask set before it threw, so the staff member
                // does not look busy.
                FurnitureToHandle = null;
                CharacterToHandle = null;
                _staffTaskQueue.Dequeue().DoFailureAction();
            }
        }

        _staffManager.NotifyStaffTaskComplete(this);
    }

    public enum Behaviour
    {
        HANDLE,
        REGISTER,
        IDLE
    }
    
    public StaffAIModel.Behaviour GetBehaviour(Transform customer)
    {
        // An active target in either slot takes priority. Otherwise, REGISTER is returned if the
        // last handled furniture was a register, and IDLE if not.
        if (!Available || !AvailableForCharacter)
        {
            return StaffAIModel.Behaviour.HANDLE;
        }

        if (LastFurnitureHandled != null && LastFurnitureHandled.Furniture.FurnitureTypeId == (int)FurnitureType.TypeIds.register)
        {
            return StaffAIModel.Behaviour.REGISTER;
        }

        return StaffAIModel.Behaviour.IDLE;
    }


    /// <summary>
    /// Returns a description of the current state because we can't have nice things
    /// </summary>
    public override string GetGizmoStateString()
    {
        return _staffGizmoState.GetGizmoString();
    }

    /// <summary>
    /// Stop the current targetting task and go back to random pathfinding movement. only called by Target Pathfinding Tasks
    /// </summary>
    public override void StopCurrentTask()
    {
        throw new NotImplementedException("StopCurrentTask not implemented.");
    }

    public override IList<Transform> GetPotentialSpots(FurnitureView furnitureView)
    {
        List<Transform> results = new List<Transform>();

        if (furnitureView && furnitureView.Spots != null)
        {
            // For a register, only the spot with the largest local z is offered. For local z
            // values -1, 0.5 and 2, the spot at 2 is chosen.
            if (furnitureView.FurnitureTypeId == FurnitureType.TypeIds.register)
            {
                // Starting at float.MinValue lets any finite z win the first comparison.
                float max = float.MinValue;
                Transform bestSpot = null;
                foreach (Transform t in furnitureView.Spots)
                {
                    float z = t.localPosition.z;
                    if (z > max)
                    {
                        max = z;
                        bestSpot = t;
                    }
                }
                results.Add(bestSpot);
            }
            else
                results.AddRange(furnitureView.Spots);
        }
        return results;
    }

    public override int GetQueuePriority()
    {
        return 1;
    }

    public override void Despawn()
    {
        base.Despawn();
        LastFurnitureHandled = null;
        FurnitureToHandle = null;
        CharacterToHandle = null;
        // Drops all pending tasks so that none carries over after despawn. The stored callbacks
        // are not cleared here.
        _staffTaskQueue.Clear();
    }

}

public class StaffGizmoState : GizmoState
{
    public StaffGizmoState()
    {
        _gizmoString = "Idle";
    }

    public void HandleFurniture(UserFurniture userFurniture)
    {
        // A null target resets the text to "Idle" instead of formatting an id.
        if (userFurniture == null)
        {
            HandleActionComplete();
            return;
        }

        _gizmoString = string.Format("Handling furniture {0}", userFurniture.UserFurnitureId);
    }

    public void HandleCharacter(OmgCharacter character)
    {
        if (character == null)
        {
            HandleActionComplete();
            return;
        }
        _gizmoString = string.Format("Handling character {0}", character.CharacterId);
    }

    public void HandleActionComplete()
    {
        _gizmoString = "Idle";
    }

}
