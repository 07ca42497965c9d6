/*
 * Keeps a sequence running while the character's target furniture exists and one of its potential
 * spots can be reached. Start reads the check interval in seconds, creates a one-shot timer for a
 * new AI, and runs a first path check that builds a PathfindingModule over the spots. Execute
 * advances that module: failure fails the node, and success discards it. When no module exists,
 * Execute starts the timer, whose Elapsed handler queues the next check onto the main thread.
 * Children run in sequence from the first unfinished one.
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
public class WhileTargetFurnitureReachable : RAINDecision
{
	public Expression PathfindingInterval;	    // This parameter is used to repeatedly check if there is no accessible spot around the target furniture

    private int _lastRunning = 0;
    /// <summary>
    /// Seconds, parsed from PathfindingInterval on every Start.
    /// </summary>
    private float _pathfindingInterval;
    
    private AI _ai;     // To know if agent is changed in Start()
    private CharacterModule _characterModule;
    private PathfindingModule<Transform> _pathfindingModule;

    private Timer _intervalTimer;
    private bool _timerStarted;
    
    public WhileTargetFurnitureReachable() {}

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

            _intervalTimer = new Timer();
            _intervalTimer.AutoReset = false; // We don't need this repeated anymore, since we do it ourselves
            // System.Timers raises Elapsed on a thread-pool thread, so the check is queued to the
            // main thread, where Unity objects may be accessed. The handler captures the ai passed
            // at creation.
            _intervalTimer.Elapsed += delegate(System.Object sender, ElapsedEventArgs e) { UIThreadDispatcher.Instance.EnqueueOnMainThread(() => _checkPath(ai)); };
        }

        _timerStarted = false;
        // The check of path need to be done after actions of UI
        _intervalTimer.Interval =  _pathfindingInterval * 1000;
        _checkPath(ai);
    }
    
    public override ActionResult Execute(AI ai)
    {
        // All the customer should check there are any target furniture before entering the visit state
        if (_characterModule.AIModel.GetTargetFurniture() == null)
        {
            return ActionResult.FAILURE;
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

        // RUNNING also continues to the children, so the sequence advances while a path check is
        // pending or still searching.
        switch (actionResult)
        {
            case ActionResult.RUNNING:
                break;
            case ActionResult.FAILURE:
                _pathfindingModule = null;
                return ActionResult.FAILURE;
            case ActionResult.SUCCESS:
                // The module is dropped on success, so the next tick starts the timer and a fresh
                // check follows after one interval.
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
        // Stopping the timer halts a pending interval so no new check is scheduled for a stopped
        // node.
        _intervalTimer.Stop();
    }
    
    private void _checkPath(AI ai)
    {
        // Cleared first, so if no module is built because the furniture is missing, Execute can
        // start the timer again.
        _timerStarted = false;

        FurnitureView furniture = _characterModule.AIModel.GetTargetFurniture();
        if (furniture == null)
        {
            return;
        }
        IList<Transform> potentialSpots = _characterModule.AIModel.GetPotentialSpots(furniture);
        // Each check replaces the module with a new search over the current spots, which follows
        // any change of target furniture.
        _pathfindingModule = new PathfindingModule<Transform>(ai, potentialSpots, (t) => {return t.position;});
    }
}
