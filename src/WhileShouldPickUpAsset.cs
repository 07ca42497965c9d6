/*
 * Runs its children in sequence only while the customer model says an interesting asset should be
 * picked up. The check repeats every tick, so a false answer fails the node even mid-sequence.
 * Children that already succeeded are skipped on later ticks through _lastRunning, which Start
 * resets.
 */
using System;
using RAIN.Action;
using RAIN.Core;

[RAINDecision]
public class WhileShouldPickUpAsset : RAINDecision
{
    private int _lastRunning = 0;
    private AI _ai;     // To know if agent is changed in Start()
    private CustomerModule _customerModule;
    
    public WhileShouldPickUpAsset() {}

    public override void Start(AI ai)
    {
        base.Start(ai);
        _lastRunning = 0;

        if (_ai != ai)
        {
            _ai = ai;
            _customerModule = new CustomerModule(ai);
        }
    }
    
    public override ActionResult Execute(AI ai)
    {
        if (!_customerModule.AIModel.ShouldPickUpInterestingAsset())
        {
            return ActionResult.FAILURE;
        }

        ActionResult result = ActionResult.SUCCESS;
        // The first child not returning SUCCESS ends the tick with its result. An empty child list
        // yields SUCCESS.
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
