/*
 * Behaviour-tree action that asks the customer model for a trying-furniture piece and fails if
 * none converts to true; otherwise it points the customer's move target at that piece's art model
 * and succeeds.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class GetRandomFittingRoomAction : RAINAction
{
    private AI _ai;
    private CustomerModule _customerModule;

    public GetRandomFittingRoomAction()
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
        var targetFittingRoom = _customerModule.AIModel.FindTryingFurniture();

        if (!targetFittingRoom)
        {
            return ActionResult.FAILURE;
        }

        // The art model's game object is the fixed target, and the art model is also passed as the
        // dynamic target.
        _customerModule.SetMoveTarget(ai, targetFittingRoom.ArtModel.gameObject, targetFittingRoom.ArtModel);

        return ActionResult.SUCCESS;
    }
}
