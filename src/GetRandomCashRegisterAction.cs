/*
 * Behaviour-tree action that succeeds when the customer model finds a random cash register and
 * fails when the lookup result converts to false; the register itself is not kept or used here.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class GetRandomCashRegisterAction : RAINAction
{
    private AI _ai;
    private CustomerModule _customerModule;

    public GetRandomCashRegisterAction()
    {
    }

    public override void Start(AI ai)
    {
        base.Start(ai);

        // The customer module is rebuilt only when a different AI starts this node, so one AI
        // reuses it across runs.
        if (_ai != ai)
        {
            _ai = ai;
            _customerModule = new CustomerModule(ai);
        }
    }

    public override ActionResult Execute(AI ai)
    {
        var targetRegister = _customerModule.AIModel.FindRandomCashRegister();

        if (!targetRegister)
        {
            return ActionResult.FAILURE;
        }
        return ActionResult.SUCCESS;
    }
}
