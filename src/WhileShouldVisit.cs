/*
 * Runs its children in sequence while the customer should keep visiting. The check repeats every
 * tick, and _lastRunning lets children that already succeeded be skipped until the next Start.
 */
using System;
using RAIN.Action;
using RAIN.Core;

[RAINDecision]
public class WhileShouldVisit : RAINDecision
{
    private int _lastRunning = 0;
    private AI _ai;     // To know if agent is changed in Start()
    private CustomerModule _customerModule;
    private CharacterModule _characterModule;
    
    public WhileShouldVisit() {}

    public override void Start(AI ai)
    {
        base.Start(ai);
        _lastRunning = 0;

        if (_ai != ai)
        {
            _ai = ai;
            _customerModule = new CustomerModule(ai);
            _characterModule = new CharacterModule(ai);
        }
    }
    
    public override ActionResult Execute(AI ai)
    {
        // The node fails only when both checks fail. A customer flagged NeedAssist keeps running
        // even when ShouldContinueToVisit would say no, and in that case the visit check is not
        // evaluated.
        if (!_characterModule.AIModel.NeedAssist && !_customerModule.AIModel.ShouldContinueToVisit(ai.Body.transform))
        {
            return ActionResult.FAILURE;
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
    }
}
