/*
 * Customer action that calls StopQueueing only when the model reports it is queueing, and returns
 * SUCCESS either way, so it can run whether or not the customer is in a queue.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class LeaveQueueAction : RAINAction
{
    private AI _ai;
    private CustomerModule _customerModule;

    public LeaveQueueAction()
    {
    }

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _customerModule = new CustomerModule(ai);
        }
    }

    public override ActionResult Execute(AI ai)
    {
        // The guard skips StopQueueing for a customer that is not in a queue.
        if (_customerModule.AIModel.IsQueueing())
        {
            _customerModule.AIModel.StopQueueing();
        }

        return ActionResult.SUCCESS;
    }

    public override void Stop(AI ai)
    {
        base.Stop(ai);
    }
}
