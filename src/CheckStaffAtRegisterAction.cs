/*
 * Holds a customer at the register. Execute returns RUNNING until the customer model records that
 * it has been served there, then SUCCESS. The customer module is built once per agent in Start.
 */
using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using UnityEngine;

[RAINAction]
public class CheckStaffAtRegisterAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CustomerModule _customerModule;

    public CheckStaffAtRegisterAction()
    {
    }

    public override void Start(RAIN.Core.AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;

            _customerModule = new CustomerModule(ai);
        }
    }

    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        if (!_customerModule.AIModel.HasBeenServedAtRegister)
        {
            return ActionResult.RUNNING;
        }
        else
        {
            return ActionResult.SUCCESS;
        }
    }
}
