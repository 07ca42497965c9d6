/*
 * Customer action that tries on the carried asset. When the model says the customer should exit or
 * continue visiting, it clears props, baked products and holding animations. It returns SUCCESS or
 * FAILURE to match the try-on result.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class TryOnAssetAction : RAINAction
{
    private AI _ai;
    private CustomerModule _customerModule;

    public TryOnAssetAction()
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
        bool result = _customerModule.AIModel.TryOnCarriedAsset();
        // The cleanup runs whether or not the try-on succeeded.
        if(_customerModule.AIModel.ShouldExit() || _customerModule.AIModel.ShouldContinueToVisit(ai.Body.transform))
        {
            _customerModule.ClearAllPropsAndBakedProducts();
            _customerModule.ClearHoldingAnimations();
        }
        return result ? ActionResult.SUCCESS : ActionResult.FAILURE;
    }
}
