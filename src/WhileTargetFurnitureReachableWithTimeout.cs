/*
 * Keeps a sequence running while the character can reach its target, within a time limit. If the
 * staff model exists and its HandleActionType is Assist or Advice, the target is another
 * character. Otherwise the target is the target furniture. Start parses the check interval,
 * creates a one-shot timer for a new AI, runs a first path check, and starts the character timer
 * with Timeout seconds. Execute fails when that timer elapses, the target is missing, or
 * pathfinding fails. Otherwise it starts or advances the path search and runs the children in
 * order from the first unfinished one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RAIN.Action;
using RAIN.Core;
using RAIN.Representation;
using UnityEngine;
using System.Timers;
using EvdaFen.Threading;

[RAINDecision]
public class WhileTargetFurnitureReachableWithTimeout : RAINDecision
{
    public Expression PathfindingInterval;      // This parameter is used to repeatedly check if there is no accessible spot around the target furniture		
    public Expression Timeout;	                // Time that the character will keep trying to reach the target

    private int _lastRunning = 0;
    /// <summary>
    /// Seconds, parsed from PathfindingInterval on every Start.
    /// </summary>
    private float _pathfindingInterval;
    
    private AI _ai;     // To know if agent is changed in Start()
    private CharacterModule _characterModule;
    private StaffModule _staffModule;
    private PathfindingModule<Transform> _pathfindingModule;

    private Timer _intervalTimer;
    private bool _timerStarted;
    
    public WhileTargetFurnitureReachableWithTimeout() {}

    public override void Start(AI ai)
    {
        base.Start(ai);
        _lastRunning = 0;

        // A value that does not parse as a float throws, so Start does not finish.
        if (!float.TryParse(PathfindingInterval.ExpressionAsEntered, out _pathfindingInterval))
        {
            throw new ArgumentException("PathfindingInterval must be a float value.");
        }

        if (_ai != ai)
        {
            _ai = ai;
            _characterModule = new CharacterModule(ai);
            // Its AIModel may be null. Every use checks for null and falls back to the furniture
            // target.
            _staffModule = new StaffModule(ai);

            _intervalTimer = new Timer();
            _intervalTimer.AutoReset = false; // We don't need this repeated anymore, since we do it ourselves
            // Elapsed fires on a thread-pool thread, so the check is queued onto the main thread.
            _intervalTimer.Elapsed += delegate(System.Object sender, ElapsedEventArgs e) { UIThreadDispatcher.Instance.EnqueueOnMainThread(() => _checkPath(ai)); };
        }

        _timerStarted = false;
        // The check of path need to be done after actions of UI
        _intervalTimer.Interval =  _pathfindingInterval * 1000;
        _checkPath(ai);

        // An empty Timeout means float.MaxValue, so the character keeps trying. A non-empty value
        // that is not a number makes float.Parse throw.
        float timeout = !String.IsNullOrEmpty(Timeout.ExpressionAsEntered) ? (float.Parse(Timeout.ExpressionAsEntered)) : float.MaxValue;
        _characterModule.AIModel.CharacterTimer.Start(timeout);
    }
    
    public override ActionResult Execute(AI ai)
    {
        // Handle the timer
        if (_characterModule.AIModel.CharacterTimer.HasElapsed)
        {
            return ActionResult.FAILURE;
        }

        // The target is chosen with the same condition as in _checkPath, so the existence check
        // matches the spots being searched.
        if (_staffModule.AIModel != null && (_staffModule.AIModel.HandleActionType == HandleActionType.Assist || _staffModule.AIModel.HandleActionType == HandleActionType.Advice))
        {
            if (_characterModule.AIModel.GetTargetCharacter() == null)
            {
                return ActionResult.FAILURE;
            }
        }
        else
        {
            // All the customer should check there are any target furniture before entering the visit state
            if (_characterModule.AIModel.GetTargetFurniture() == null)
            {
                return ActionResult.FAILURE;
            }
        }

        ActionResult actionResult = ActionResult.RUNNING;

        // Start Timer
        if (_pathfindingModule == null)
        {
            if (!_timerStarted)
            {
                _timerStarted = true;
                _intervalTimer.Start();
            }
        }
        else
        {
            actionResult = _pathfindingModule.Execute();
        }
        
        // RUNNING also continues to the children. FAILURE drops the module and fails the node.
        // SUCCESS drops the module, so a new check follows after the next interval.
        switch (actionResult)
        {
            case ActionResult.RUNNING:
                break;
            case ActionResult.FAILURE:
                _pathfindingModule = null;
                return ActionResult.FAILURE;
            case ActionResult.SUCCESS:
                _pathfindingModule = null;
                break;
        }
        
        ActionResult result = ActionResult.SUCCESS;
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
        // Stopping the timer halts a pending interval. The character timer is left as it is, and
        // the next Start restarts it.
        _intervalTimer.Stop();
    }
    
    private void _checkPath(AI ai)
    {
        // Cleared first, so when the target is missing and no module is built, Execute can start
        // the timer again.
        _timerStarted = false;

        // Check for assist
        if (_staffModule.AIModel != null && (_staffModule.AIModel.HandleActionType == HandleActionType.Assist || _staffModule.AIModel.HandleActionType == HandleActionType.Advice))
        {
            CharacterView otherCharacter = _characterModule.AIModel.GetTargetCharacter();
            if (otherCharacter == null)
            {
                return;
            }
            // When assisting or advising, the spots come from the other character rather than from
            // furniture.
            IList<Transform> potentialSpots = _characterModule.AIModel.GetPotentialSpotsForCharacter(otherCharacter);
            _pathfindingModule = new PathfindingModule<Transform>(ai, potentialSpots, (t) => {return t.position;});
        }
        else
        {
            FurnitureView furniture = _characterModule.AIModel.GetTargetFurniture();
            if (furniture == null)
            {
                return;
            }
            IList<Transform> potentialSpots = _characterModule.AIModel.GetPotentialSpots(furniture);
            _pathfindingModule = new PathfindingModule<Transform>(ai, potentialSpots, (t) => {return t.position;});
        }
    }
}
