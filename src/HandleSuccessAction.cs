/*
 * Staff action that reports success to the staff model through HandleActionSuccess and always
 * returns SUCCESS.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class HandleSuccessAction : RAINAction
{
    private AI _ai;
    private StaffModule _staffModule;

    public HandleSuccessAction()
    {
    }

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _staffModule = new StaffModule(ai);
        }
    }

    public override ActionResult Execute(AI ai)
    {
        _staffModule.AIModel.HandleActionSuccess();
        return ActionResult.SUCCESS;
    }
}
