/*
 * Delegates every tick to one child node, chosen at Start from the staff model's next behaviour.
 * On the first Start for an AI it maps three behaviour values to the children named HANDLE,
 * REGISTER and IDLE. Execute returns that node's result.
 */
using System.Collections.Generic;
using System.Linq;
using RAIN.Action;
using RAIN.BehaviorTrees;
using RAIN.Core;

[RAINDecision]
public class SelectNextStaffBehaviour : RAINDecision
{
    private BTNode _currentNode;
    private AI _ai;     // To know if agent is changed in Start()
    private StaffModule _staffModule;
    Dictionary<StaffAIModel.Behaviour, BTNode> behaviourDictionary;
    
    public SelectNextStaffBehaviour() {}

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _staffModule = new StaffModule(ai);

            behaviourDictionary = new Dictionary<StaffAIModel.Behaviour, BTNode>();
            // Each lookup throws if no child has that action name or if a child is not a
            // RAINAction.
            behaviourDictionary.Add(StaffAIModel.Behaviour.HANDLE, _children.First(x => ((RAINAction) x).ActionName == "HANDLE"));
            behaviourDictionary.Add(StaffAIModel.Behaviour.REGISTER, _children.First(x => ((RAINAction) x).ActionName == "REGISTER"));
            behaviourDictionary.Add(StaffAIModel.Behaviour.IDLE, _children.First(x => ((RAINAction) x).ActionName == "IDLE"));
        }

        StaffAIModel.Behaviour nextBehaviour = _staffModule.AIModel.GetBehaviour(ai.Body.transform);
		// A behaviour other than the three mapped ones throws KeyNotFoundException here.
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
