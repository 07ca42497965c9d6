/*
 * Picks trying furniture for the customer and makes it the move target. Execute returns FAILURE
 * with a tagged error when the model finds none; otherwise it sets the furniture's ContentView
 * object and transform as the move target and returns SUCCESS.
 */
using RAIN.Action;
using RAIN.Serialization;

[RAINAction]
public class GetFittingRoomAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CustomerModule _customerModule;

    public GetFittingRoomAction()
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
        var fittingRoom = _customerModule.AIModel.FindTryingFurniture();

	    if (fittingRoom == null)
	    {
	        EvdaFen.EvdaFenDebugTrace.TaggedError("ai", "Could not find trying furniture! Should not reach this point.");
            return ActionResult.FAILURE;
	    }
        else
	    {
	        _customerModule.SetMoveTarget(ai, fittingRoom.ContentView.gameObject, fittingRoom.ContentView);
	        return ActionResult.SUCCESS;
	    }
    }
}
