/*
 * Sends a customer to the closest interesting furniture. Execute asks the model for it relative to
 * the body's transform and logs a tagged error and fails when none comes back. Otherwise it sets
 * the furniture's ArtModel object and transform as the move target and succeeds.
 */
using RAIN.Action;
using RAIN.Serialization;
using EvdaFen;

[RAINAction]
public class GetInterestingFurnitureAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CustomerModule _customerModule;

    public GetInterestingFurnitureAction()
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
        var closestInterestingFurniture = _customerModule.AIModel.FindClosestInterestingFurniture(ai.Body.transform);

        if (!closestInterestingFurniture)
        {
            EvdaFenDebugTrace.TaggedError("ai", ai.Body.name + " failed to get interesting furniture!");

            return ActionResult.FAILURE;
        }

        _customerModule.SetMoveTarget(ai, closestInterestingFurniture.ArtModel.gameObject, closestInterestingFurniture.ArtModel);

        return ActionResult.SUCCESS;
    }
}
