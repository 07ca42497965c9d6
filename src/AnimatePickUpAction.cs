/*
 * Plays a customer picking up its target product and then holding it. Start finds the product's
 * behaviour data and registers an animate-and-equip step, followed by the product's hold animation
 * and the final pose. Execute reports the animation module's progress, and Stop disposes it.
 */
using System;
using RAIN.Action;
using SellaZo.Models.DB;
using UnityEngine;

[RAINAction]
public class AnimatePickUpAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CustomerModule _customerModule;
    private AnimationModule _animationModule;

    public AnimatePickUpAction()
    {
    }

    public override void Start(RAIN.Core.AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;

            _customerModule = new CustomerModule(ai);
            _animationModule = new AnimationModule(ai, _customerModule);
        }

        try
        {
            var targetProduct = _customerModule.AIModel.GetTargetProduct();
            ProductBehaviour productBehaviour = _customerModule.AIModel.GetProductBehaviour(targetProduct);

            // With no ProductBehaviour there is no hold animation to use, so this throws into the
            // catch below, which only logs; Execute then runs with no steps from this Start.
            if (productBehaviour == null)
            {
                throw new InvalidOperationException("No product behaviour");
            }

            _animationModule.SetAutoActionToPose(false);
            _animationModule.AnimateAndEquipAndWait(targetProduct, productBehaviour);
            // The hold clip comes from the product's behaviour record, so different products can
            // be carried with different clips.
            _animationModule.StartHolding(productBehaviour.HoldAnimation);
            _animationModule.SetAutoActionToPose(true);
            _animationModule.PlayPose();
        }
        catch (InvalidOperationException e)
        {
            Debug.LogException(e);
        }
    }
    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        return _animationModule.PlayAnimation();
    }

    public override void Stop(RAIN.Core.AI ai)
    {
        _animationModule.DisposeAnimation();
        base.Stop(ai);
    }
}
