/*
 * Behaviour-tree action that sends the character to a random free grid position. Start picks the
 * position and wraps it as the only candidate of a pathfinding module. Execute forwards that
 * module's result each tick and sets the move target once it reports SUCCESS.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;
using System.Collections.Generic;

[RAINAction]
public class GetRandomLocationAction : RAINAction
{
    private AI _ai;
    private CharacterModule _characterModule;
    private GridQueueModule _gridQueueModule;
    private PathfindingModule<Vector3> _pathfindingModule;
    private Vector3 _targetLocation;

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _characterModule = new CharacterModule(ai);
            _gridQueueModule = new GridQueueModule(ai);
        }
		
        // Picked on every Start, even when the modules are cached, so each run of the node aims at
        // a fresh position.
        _targetLocation = _gridQueueModule.GetRandomFreePosition();
        _pathfindingModule = new PathfindingModule<Vector3>(ai, new List<Vector3> { _targetLocation }, (position) => position);
    }

    public override ActionResult Execute(AI ai)
    {
        var result = _pathfindingModule.Execute();
        if (result == ActionResult.SUCCESS)
        {
            // No dynamic target is passed, only the fixed position.
            _characterModule.SetMoveTarget(ai, _targetLocation, null);
        }
        return result;
    }

    public override void Stop(AI ai)
    {
        base.Stop(ai);
    }
}
