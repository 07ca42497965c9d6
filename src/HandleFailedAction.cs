/*
 * Staff action that passes a failed action to the staff model's HandleActionFailed and always
 * returns SUCCESS, so the tree continues after that report.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class HandleFailedAction : RAINAction
{
    private AI _ai;
    private StaffModule _staffModule;

    public HandleFailedAction()
    {
    }

    public override void Start(AI ai)
    {
        base.Start(ai);

        // The staff module is rebuilt only when a different AI starts this node.
        if (_ai != ai)
        {
            _ai = ai;
            _staffModule = new StaffModule(ai);
        }
    }

    public override ActionResult Execute(AI ai)
    {
        _staffModule.AIModel.HandleActionFailed();
        return ActionResult.SUCCESS;
    }

    public override void Stop(AI ai)
    {
        base.Stop(ai);
    }
}
