/*
 * Customer action that calls PayForAssets on the customer model and always returns SUCCESS, so no
 * result from the payment reaches the tree.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class PayForAssetsAction : RAINAction
{
    private AI _ai;
    private CustomerModule _customerModule;

    public PayForAssetsAction()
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
        _customerModule.AIModel.PayForAssets();
        return ActionResult.SUCCESS;
    }
}
