/*
 * Customer action that calls the model's MarkTargetFurnitureUninteresting on each Execute and
 * always returns SUCCESS. The customer module is built at Start and reused while the same AI runs
 * the node.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

/// <summary>Marks the current target furniture as uninteresting.</summary>
[RAINAction]
public class MarkTargetFurnitureUninterestingAction : RAINAction
{
    private AI _ai;
    private CustomerModule _customerModule;

    public MarkTargetFurnitureUninterestingAction()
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
        _customerModule.AIModel.MarkTargetFurnitureUninteresting();
        return ActionResult.SUCCESS;
    }

    public override void Stop(AI ai)
    {
        base.Stop(ai);
    }
}
