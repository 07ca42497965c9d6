/*
 * Drops everything a customer carries in one tick. Execute clears props and baked products from
 * the character, clears the carried asset in the model with true passed, then clears holding
 * animations, and always returns SUCCESS.
 */
using RAIN.Action;
using RAIN.Serialization;
using UnityEngine;

[RAINAction]
public class ClearCarriedAssetAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CustomerModule _customerModule;
	
    public ClearCarriedAssetAction()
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
        _customerModule.ClearAllPropsAndBakedProducts();
        _customerModule.AIModel.ClearCarriedAsset(true);
        _customerModule.ClearHoldingAnimations();

        return ActionResult.SUCCESS;
    }

    public override void Stop(RAIN.Core.AI ai)
    {
        base.Stop(ai);  
    }
}
