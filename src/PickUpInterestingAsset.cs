/*
 * Customer action that calls the model's PickUpInterestingAsset and always returns SUCCESS,
 * whatever that call does or finds.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class PickUpInterestingAsset : RAINAction
{
    private AI _ai;
    private CustomerModule _customerModule;

    public PickUpInterestingAsset()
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
        _customerModule.AIModel.PickUpInterestingAsset();

        return ActionResult.SUCCESS;
    }
}
