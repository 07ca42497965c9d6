/*
 * Customer action that calls the model's RequestStaffAtTargetRegister and always returns SUCCESS,
 * so the tree does not wait for any staff response here.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class RequestStaffAtRegisterAction : RAINAction
{
    private AI _ai;
    private CustomerModule _customerModule;

    public RequestStaffAtRegisterAction()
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
        _customerModule.AIModel.RequestStaffAtTargetRegister();
        return ActionResult.SUCCESS;
    }

    public override void Stop(AI ai)
    {
    	base.Stop(ai);
    }
}
