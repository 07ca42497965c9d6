/*
 * Empties the customer's shopping cart through its AI model in a single Execute and always returns
 * SUCCESS; the customer module is created once per agent in Start.
 */
using RAIN.Action;
using RAIN.Serialization;

[RAINAction]
public class EmptyShoppingCartAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CustomerModule _customerModule;

    public EmptyShoppingCartAction()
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
		_customerModule.AIModel.EmptyShoppingCart();
	    
		return ActionResult.SUCCESS;
	}

    public override void Stop(RAIN.Core.AI ai)
	{
        base.Stop(ai);
	}
}
