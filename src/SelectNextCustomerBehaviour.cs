/*
 * Delegates every tick to one child node, chosen at Start from the customer model's next
 * behaviour. On the first Start for an AI it maps five behaviour values to the children whose
 * action names match. Later Starts only ask the model for the behaviour and look up the node.
 * Execute returns whatever that node returns.
 */
using System.Collections.Generic;
using System.Linq;
using RAIN.Action;
using RAIN.BehaviorTrees;
using RAIN.Core;

[RAINDecision]
public class SelectNextCustomerBehaviour : RAINDecision
{
    private BTNode _currentNode;
    private AI _ai;     // To know if agent is changed in Start()
    private CustomerModule _customerModule;
    Dictionary<CustomerAIModel.Behaviour, BTNode> behaviourDictionary;
    
    public SelectNextCustomerBehaviour() {}

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _customerModule = new CustomerModule(ai);

            behaviourDictionary = new Dictionary<CustomerAIModel.Behaviour, BTNode>();
            // First throws if no child carries the name, and the cast throws if a child is not a
            // RAINAction. The tree must therefore contain one action per name.
            behaviourDictionary.Add(CustomerAIModel.Behaviour.EXAMINE, _children.First(x => ((RAINAction) x).ActionName == "EXAMINE"));
            behaviourDictionary.Add(CustomerAIModel.Behaviour.TRY, _children.First(x => ((RAINAction) x).ActionName == "TRY"));
            behaviourDictionary.Add(CustomerAIModel.Behaviour.PAY, _children.First(x => ((RAINAction) x).ActionName == "PAY"));
            behaviourDictionary.Add(CustomerAIModel.Behaviour.VISIT, _children.First(x => ((RAINAction) x).ActionName == "VISIT"));
            behaviourDictionary.Add(CustomerAIModel.Behaviour.EXIT, _children.First(x => ((RAINAction) x).ActionName == "EXIT"));
        }

        CustomerAIModel.Behaviour nextBehaviour = _customerModule.AIModel.GetBehaviour(ai.Body.transform);
		// A behaviour value outside the five mapped ones makes the dictionary indexer throw
		// KeyNotFoundException.
		_currentNode = behaviourDictionary[nextBehaviour];
    }

    public override ActionResult Execute(AI ai)
    {
        return _currentNode.Run(ai);
    }

    public override void Stop(AI ai)
    {
        base.Stop(ai);
    }
}
