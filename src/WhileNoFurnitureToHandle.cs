/*
 * Runs its children in sequence only while the staff model reports both Available and
 * AvailableForCharacter. The check repeats every tick, so losing either flag fails the node even
 * partway through the sequence. Children that already succeeded are skipped through _lastRunning,
 * which Start resets to zero.
 */
using System;
using RAIN.Action;
using RAIN.Core;

[RAINDecision]
public class WhileNoFurnitureToHandle : RAINDecision
{
    private int _lastRunning = 0;
    private AI _ai;     // To know if agent is changed in Start()
    private StaffModule _staffModule;
    
    public WhileNoFurnitureToHandle() {}

    public override void Start(AI ai)
    {
        base.Start(ai);
        _lastRunning = 0;

        if (_ai != ai)
        {
            _ai = ai;
            _staffModule = new StaffModule(ai);
        }
    }
    
    public override ActionResult Execute(AI ai)
    {
        if (!_staffModule.AIModel.Available || !_staffModule.AIModel.AvailableForCharacter)
        {
            return ActionResult.FAILURE;
        }

        ActionResult result = ActionResult.SUCCESS;
        // With no children the loop is skipped and SUCCESS is returned. A child returning RUNNING
        // or FAILURE stops the loop and is resumed or reported.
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
