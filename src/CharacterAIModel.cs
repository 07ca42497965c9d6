using UnityEngine;

using System.Linq;
using RAIN.Core;
using System.Collections.Generic;
using RAIN.Serialization;
using SellaZo.Models.DB;
using SellaZo.Services;
using Cirrious.CrossCore;
using EvdaFen;

/// <summary>
/// Model for storing data for a single Character, as well as
/// various helper methods specific to this game.
/// </summary>
#pragma warning disable 791
[RAINSerializableClass]
[RAINElement("Character AI Model")]
public class CharacterAIModel : CustomAIElement
{
    protected UserDataService _varUserDataService;

    private CharacterQueue<CharacterAIModel> _currentQueue;

    private bool _AssistTask = false; //using assistance logic
    private bool _NeedAssist = false; //detected that shop keeper needed
    private bool _RequestAssist = false; //already get a taskForce to help do the things
    private bool _RequestAdvice = false; //talk to boss
    private bool _WaitForAssist = false; //pass the advice, wait for assist to resolve the issue
    private bool _OnNormalLeave = false; //in normal leave state
    private bool _OnNormalEnterAgain = false; //in normal enter again state
    private bool _Sync = false; //for booth auto node graph
    private CharacterTimer _characterTimer;

    private float _onDisableTime = 0f;




    /// <summary>
    /// Initializes the character's default state.
    /// </summary>
    public virtual void Initialise()
    {

    }

    public virtual void StopCurrentTask()
    {

    }

    /// <summary>
    /// The character's state for the debug gizmo; a character kind with a gizmo state tells it.
    /// </summary>
    public virtual string GetGizmoStateString()
    {
        return string.Empty;
    }

    /// <summary>
    /// Resolved lazily through Mvx on first access and cached; throws instead of returning null so
    /// callers never have to check for it.
    /// </summary>
    public UserDataService UserDataService
    {
        get
        {
            if (_varUserDataService == null)
            {
                Mvx.TryResolve(out _varUserDataService);
                if (_varUserDataService == null)
                {
                    throw new CharacterAIException("_userDataService", "_userDataService cannot be null!");
                }
            }
            return _varUserDataService;
        }
    }


    /// <summary>
    /// Gets all the user furniture from the current boutique - local boutique (home or guest).
    /// </summary>
    protected IEnumerable<UserFurniture> _furnituresInCurrentBoutique
    {
        get
        {
            return UserDataService.UserFurnitureList.Where(x => x.UserBoutiqueId == GameController.Instance.CurrentBoutiqueId);
        }
    }

    /// <summary>
    /// Gets the furniture object that I am currently targeting. May be NULL if no current target.
    /// </summary>
    protected UserFurniture _targetFurniture { get; private set; }
    private System.Action _targetFurnitureChangeAction { get; set; }

    /// <summary>
    /// Sets the target furniture (may be NULL).
    /// </summary>
	protected void SetTargetFurniture(UserFurniture targetFurniture, System.Action targetFurnitureChangeAction)
    {
        // Unsubscribes from the previous target's change event first, so one character never stays
        // subscribed to two furniture targets.
        if (_targetFurniture != null) ClearTargetFurniture();

        _targetFurniture = targetFurniture;
        _targetFurnitureChangeAction = targetFurnitureChangeAction;

        // A change subscription is made only when both a target and an action are given; a null
        // action gives a target with no change notification.
        if (_targetFurniture != null && _targetFurnitureChangeAction != null)
        {
            GameController.Instance.FurnitureService.FurnitureChangeEvent.SubscribeOnce(_targetFurniture.UserFurnitureId, this, _targetFurnitureChangeAction);
        }
    }

    /// <summary>
    /// Gets the character that I am currently targeting. May be NULL if no current target.
    /// </summary>
    protected OmgCharacter _targetCharacter { get; private set; }
    private System.Action _targetCharacterChangeAction { get; set; }

    /// <summary>
    /// Sets the target character (may be NULL).
    /// </summary>
	protected void SetTargetCharacter(OmgCharacter targetCharacter, System.Action targetCharacterChangeAction)
    {
        // Unsubscribes from the previous target character first, so a stale change callback cannot
        // fire later.
        if (_targetCharacter != null) ClearTargetCharacter();

        _targetCharacter = targetCharacter;
        _targetCharacterChangeAction = targetCharacterChangeAction;

        if (_targetCharacter != null && _targetCharacterChangeAction != null)
        {
            GameController.Instance.CharacterService.CharacterChangeEvent.SubscribeOnce(_targetCharacter.CharacterId, this, _targetCharacterChangeAction);
        }
    }

    /// <summary>
    /// Cleares the target furniture.
    /// </summary>
    protected void ClearTargetFurniture()
    {
        if (_targetFurniture == null) return;

        // Unsubscribe uses the same id, owner and action that were passed to SubscribeOnce, so
        // they must match. The action field is not cleared here; it is overwritten on the next
        // set.
        GameController.Instance.FurnitureService.FurnitureChangeEvent.Unsubscribe(_targetFurniture.UserFurnitureId, this, _targetFurnitureChangeAction);
        _targetFurniture = null;
    }

    /// <summary>
    /// Cleares the target character.
    /// </summary>
    protected void ClearTargetCharacter()
    {
        if (_targetCharacter == null) return;

        GameController.Instance.CharacterService.CharacterChangeEvent.Unsubscribe(_targetCharacter.CharacterId, this, _targetCharacterChangeAction);
        _targetCharacter = null;
    }

    /// <summary>
    /// Gets whether the target furniture is null.
    /// </summary>
    public bool IsTargetFurnitureNull()
    {
        return _targetFurniture == null;
    }

    /// <summary>
    /// Gets the target furniture. May return NULL if target furniture is NULL, or if there is no view for the actual furniture.
    /// </summary>
    public FurnitureView GetTargetFurniture()
    {
        if (_targetFurniture == null) return null;

        var furnitureView = GetFurnitureView(_targetFurniture);
        return furnitureView;
    }

    /// <summary>
    /// Gets the target character. May return NULL if target character is NULL, or if there is no view for the actual character.
    /// </summary> 
    public CharacterView GetTargetCharacter()
    {
        if (_targetCharacter == null) return null;

        // Looks the view up by CharacterCount, not CharacterId as GetCharacterView does.
        var characterview = GetCharacterViewByCharacterCount(_targetCharacter);
        return characterview;
    }

    /// <summary>
    /// Returns a new list each call, so callers may change it; it is empty when the view is missing
    /// or has no spots.
    /// </summary>
    public virtual IList<Transform> GetPotentialSpots(FurnitureView furnitureView)
    {
        List<Transform> spots = new List<Transform>();

        if (furnitureView && furnitureView.Spots != null)
        {
            spots.AddRange(furnitureView.Spots);
        }
        return spots;
    }

    public virtual IList<Transform> GetPotentialSpotsForCharacter(CharacterView characterView)
    {
        List<Transform> spots = new List<Transform>();

        if (characterView && characterView.Spots != null)
        {
            spots.AddRange(characterView.Spots);
        }
        return spots;
    }

    /// <summary>Gets spot for character to walk to. May be the item itself (display item only) or a subsequent spot.</summary>
    public virtual IList<Vector3> GetPotentialWaitingSpots(FurnitureView furnitureView)
    {
        var waitingSpots = new List<Vector3>();
        var spots = GetPotentialSpots(furnitureView);
        foreach (var spot in spots)
        {
            waitingSpots.AddRange(GetWaitingSpots(spot.position));
        }
        return waitingSpots;
    }

    public virtual IList<Vector3> GetPotentialWaitingSpotsForCharacter(CharacterView characterView)
    {
        var waitingSpots = new List<Vector3>();
        var spots = GetPotentialSpotsForCharacter(characterView);
        foreach (var spot in spots)
        {
            waitingSpots.AddRange(GetWaitingSpots(spot.position));
        }
        return waitingSpots;
    }

    /// <summary>return a list of spots where character can use it</summary>
    protected IEnumerable<Vector3> GetWaitingSpots(Vector3 position)
    {
        var waitingSpots = new List<Vector3>();
        waitingSpots.Add(new Vector3(position.x - 1f, 0, position.z));
        waitingSpots.Add(new Vector3(position.x + 1f, 0, position.z));
        waitingSpots.Add(new Vector3(position.x, 0, position.z - 1f));
        waitingSpots.Add(new Vector3(position.x, 0, position.z + 1f));
        return waitingSpots;
    }
    public bool IsTargetFurnitureHasAttachment()
    {
        if (_targetFurniture == null)
        {
            return false;
        }

        var furnitureView = GetFurnitureView(_targetFurniture);
        // Unity's bool conversion also treats a destroyed view as missing.
        return furnitureView && furnitureView.FurnitureNew.AttachmentId > 0;
    }

    /// <summary>
    /// Gets the furniture view corresponding to the specified user furniture. 
    /// May return NULL (if not yet loaded).
    /// </summary>
    protected FurnitureView GetFurnitureView(UserFurniture userFurniture)
    {
        return GameController.Instance.FurnitureService.GetFurnitureView(userFurniture);
    }

    /// <summary>
    /// Gets the character view corresponding to the specified character.
    /// May return NULL (if not yet loaded).
    /// </summary>
    protected CharacterView GetCharacterView(OmgCharacter Omgcharacter)
    {
        return GameController.Instance.CharacterService.GetCharacterView(Omgcharacter.CharacterId);
    }
    protected CharacterView GetCharacterViewByCharacterCount(OmgCharacter Omgcharacter)
    {
        return GameController.Instance.CharacterService.GetCharacterViewByCharacterCount(Omgcharacter.CharacterCount);
    }


    /// <summary>
    /// Gets a random furniture object of the specified type from the 
    /// current boutique (home or guest). May return NULL if no object
    /// of that type is available in the current boutique.
    /// </summary>
    protected UserFurniture GetRandomFurniture(int furnitureTypeId)
    {
        var randomFurniture = GetFurnitures(furnitureTypeId).ToArray().GetRandomElement();
        if (randomFurniture == null)
            EvdaFenDebugTrace.TaggedError("ai", string.Format("No furniture type of {0} found, cannot get random one.", (FurnitureType.TypeIds)furnitureTypeId));
        return randomFurniture;
    }

    /// <summary>
    /// Gets a random available furniture object of the specified type from the 
    /// current boutique (home or guest) - Available furnitures are furnitures whose queue is not full. 
    /// May return NULL if no free object of that type is available in the current boutique.
    /// </summary>
    protected UserFurniture GetRandomAvailableFurniture(int furnitureTypeId)
    {
        var randomFurniture = GetFurnitures(furnitureTypeId)
            .Where(userFurniture => !IsQueueFull(userFurniture)).ToArray().GetRandomElement();
        if (randomFurniture == null)
            EvdaFenDebugTrace.TaggedWarning("ai", string.Format("Could not find available furniture type of type {0}.", (FurnitureType.TypeIds)furnitureTypeId));
        return randomFurniture;
    }

    /// <summary>
    /// Gets an available furniture object of the specified type from the 
    /// current boutique (home or guest) with the shortest queue.
    /// </summary>
    protected UserFurniture GetAvailableFurnitureWithShortestQueue(int furnitureTypeId)
    {
        // Only furniture whose queue is not full is kept, then it is ordered by queue length.
        var sortedUserFurnituresWithShortestQueue = GetFurnitures(furnitureTypeId)
            .Where(userFurniture => !IsQueueFull(userFurniture)).LinqlessOrderBy(userFurniture => userFurniture.CharacterQueue.Count);
        UserFurniture furnitureWithShortestQueue = null;
        // Count() and First() each run the query again over the service data.
        if (sortedUserFurnituresWithShortestQueue.Count() > 0)
        {
            var shortestQueueFurniture = sortedUserFurnituresWithShortestQueue.First();
            // Picks at random among every piece tied for the shortest queue, so shoppers spread
            // out instead of all going to the first one.
            var shortestQueueFurnitureList = sortedUserFurnituresWithShortestQueue.TakeWhile(x => x.CharacterQueue.Count == shortestQueueFurniture.CharacterQueue.Count).ToArray();
            furnitureWithShortestQueue = shortestQueueFurnitureList.GetRandomElement();
        }
        if (furnitureWithShortestQueue == null)
            EvdaFenDebugTrace.TaggedWarning("ai", string.Format("Could not find available furniture type of type {0}.", (FurnitureType.TypeIds)furnitureTypeId));
        return furnitureWithShortestQueue;
    }

    /// <summary>
    /// Gets the furniture objects of the specified type from the 
    /// current boutique (home or guest). May return an empty list if no objects
    /// of that type are available in the current boutique.
    /// </summary>
    protected IEnumerable<UserFurniture> GetFurnitures(int furnitureTypeId)
    {
        return UserDataService.GetUserFurnitureListByBoutiqueId(GameController.Instance.CurrentBoutiqueId).Where(x => x.Furniture.FurnitureTypeId == furnitureTypeId);
    }

    /// <summary>
    /// Called when the application quits.
    /// </summary>
    public virtual void ExitImmediately()
    {

    }

    /// <summary>
    /// Props from a previous life are cleared on spawn as well as on despawn, because the body may
    /// be reused.
    /// </summary>
    public virtual void Spawn()
    {
        ClearCharacterEquipmentGroup();
    }

    public virtual void Despawn()
    {
        // Leaves any queue this character is still in, so the characters behind it can move up.
        StopQueueing();
        ClearTargetFurniture();
        ClearCharacterEquipmentGroup();
    }

    /// <summary>
    /// Finds the closest furniture to the customer.
    /// </summary>
    protected FurnitureView FindClosestFurniture(Transform customer, IEnumerable<UserFurniture> furnitureList, out UserFurniture closestFurniture, float minDistance = float.MaxValue)
    {
        var smallestDistance = minDistance;
        closestFurniture = null;
        FurnitureView closestFurnitureView = null;

        foreach (var f in furnitureList)
        {
            var furnitureView = GetFurnitureView(f);

            if (furnitureView)
            {
                float distance = Vector3.Distance(customer.position, furnitureView.ContentView.position);
                if (distance <= smallestDistance)
                {
                    smallestDistance = distance;
                    closestFurniture = f;
                    closestFurnitureView = furnitureView;
                }
            }
        }

        return closestFurnitureView;
    }

    public int GetQueueMax(SellaZo.Models.DB.UserFurniture userFurniture)
    {
        int furnitureTypeId = userFurniture.Furniture.FurnitureTypeId;
        switch (furnitureTypeId)
        {
            case (int)FurnitureType.TypeIds.Road:
                {
                    // Roads never count as full. Every other type, listed or not, allows one
                    // character.
                    return int.MaxValue;
                }
            case (int)FurnitureType.TypeIds.RectGame:
            case (int)FurnitureType.TypeIds.Guestbook:
                {
                    return 1;
                }

            default:
                {
                    // default behaviour.
                    return 1;
                }
        }
    }

    /// <summary>
    /// Gets the priority for queueing.
    /// </summary>
    public virtual int GetQueuePriority()
    {
        // low priority.
        return -1;
    }

    /// <summary>
    /// Queues for the currently targeted furniture.
    /// </summary>
    public void QueueForFurniture()
    {
        if (_targetFurniture == null)
        {
            EvdaFenDebugTrace.TaggedError("ai", "Attempting to queue for null furniture. Ignoring.");
            return;
        }
        _currentQueue = _targetFurniture.CharacterQueue;
        // The queue is kept so that StopQueueing can later leave the same queue even if the target
        // changes.
        _currentQueue.Join(this, GetQueuePriority());
    }

    /// <summary>
    /// Queues for the currently targeted character.
    /// </summary>
    public void QueueForCharacter()
    {
        if (_targetCharacter == null)
        {
            EvdaFenDebugTrace.TaggedError("ai", "Attempting to queue for null character. Ignoring.");
            return;
        }
        _currentQueue = _targetCharacter.CharacterQueue;
        _currentQueue.Join(this, GetQueuePriority());
    }
    /// <summary>
    /// Gets whether the target furniture has a queue that's full.
    /// </summary>
    public bool IsTargetFurnitureQueueFull()
    {
        if (_targetFurniture == null)
        {
            EvdaFenDebugTrace.TaggedError("ai", "Attempting to check if null furniture has queue full. Returning false.");
            return false;
        }
        return IsQueueFull(_targetFurniture);
    }

    /// <summary>
    /// Dirty means a cleanup time is set and no product is placed. The log message on null is
    /// shared with the queue-full check.
    /// </summary>
    public bool IsTargetFurnitureDirty()
    {
        if (_targetFurniture == null)
        {
            EvdaFenDebugTrace.TaggedError("ai", "Attempting to check if null furniture has queue full. Returning false.");
            return false;
        }
        return (_targetFurniture.NextCleanUpTime > 0 && _targetFurniture.ProductId == 0);
    }

    /// <summary>
    /// Gets if a queue for the specified furniture is full.
    /// </summary>
    private bool IsQueueFull(SellaZo.Models.DB.UserFurniture userFurniture)
    {
        // Uses >= so that a queue already past its maximum also counts as full.
        return userFurniture.CharacterQueue.Count >= GetQueueMax(userFurniture);
    }

    /// <summary>
    /// Gets whether the character is currently queuing for a piece of furniture.
    /// </summary>
    public bool IsQueueing()
    {
        return _currentQueue != null;
    }

    /// <summary>
    /// Gets whether the current character is first in the furniture queue.
    /// </summary>
    public bool IsFirstInQueue()
    {
        // Throws when not queueing, because _currentQueue is null then; check IsQueueing first.
        return _currentQueue.First() == this;
    }

    /// <summary>
    /// Leaves the queue.
    /// </summary>
    public void StopQueueing()
    {
        if (_currentQueue != null)
        {
            _currentQueue.Leave(this);
            _currentQueue = null;
        }
    }

    /// <summary>
    /// Gets whether the a queueable furniture object of the given type is available.
    /// </summary>
    protected bool HasQueueableFurnitureType(int furnitureTypeId)
    {
        var s = GetFurnitures(furnitureTypeId);
        foreach (var f in s)
        {
            if (!IsQueueFull(f))
            {
                return true;
            }
        }
        return false;
    }

    public void ClearCharacterEquipmentGroup()
    {
        // AI.Body must be set; a missing EquipmentController only logs a warning.
        var equipmentController = AI.Body.GetComponent<EquipmentController>();
        if (equipmentController)
        {
            equipmentController.UnequipAllAnimationProps();
            equipmentController.DespawnAllBakedProducts();
            equipmentController.DespawnAllPropsProducts();
        }
        else Debug.LogWarning("Cannot find equipment controller", AI.Body);
    }

    public bool AssistTask
    {
        get { return _AssistTask; }
        set { _AssistTask = value; }
    }

    public bool NeedAssist
    {
        get { return _NeedAssist; }
        set { _NeedAssist = value; }
    }

    public bool RequestAssist
    {
        get { return _RequestAssist; }
        set { _RequestAssist = value; }
    }

    public bool RequestAdvice
    {
        get { return _RequestAdvice; }
        set { _RequestAdvice = value; }
    }

    public bool WaitForAssist
    {
        get { return _WaitForAssist; }
        set { _WaitForAssist = value; }
    }

    public bool OnNormalLeave
    {
        get { return _OnNormalLeave; }
        set { _OnNormalLeave = value; }
    }

    public bool OnNormalEnterAgain
    {
        get { return _OnNormalEnterAgain; }
        set { _OnNormalEnterAgain = value; }
    }

    public bool Sync
    {
        get { return _Sync; }
        set { _Sync = value; }
    }

    public CharacterTimer CharacterTimer
    {
        get
        {
            if (_characterTimer == null)
            {
                // Created on first access and bound to the service resolved at that time.
                _characterTimer = new CharacterTimer(this.UserDataService);
            }
            return _characterTimer;
        }
    }

    public float OnDisableTime
    {
        get { return _onDisableTime; }
        set { _onDisableTime = value; }
    }

    
}
#pragma warning restore 791
