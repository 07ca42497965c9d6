/*
 * Staff action that runs one handler per tick based on the model's HandleActionType. Assist and
 * Advice go to HandleCharacter, and every other type goes to HandleFurniture. Either way it
 * returns SUCCESS.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class HandleFurnitureAction : RAINAction
{
    private AI _ai;
    private StaffModule _staffModule;

    public HandleFurnitureAction()
    {
    }

    public override void Start(AI ai)
    {
        base.Start(ai);

        // The staff module is cached per AI instance and rebuilt only when the AI changes.
        if (_ai != ai)
        {
            _ai = ai;
            _staffModule = new StaffModule(ai);
        }
    }

    public override ActionResult Execute(AI ai)
    {
        if(_staffModule.AIModel.HandleActionType == HandleActionType.Assist || _staffModule.AIModel.HandleActionType == HandleActionType.Advice){
            _staffModule.AIModel.HandleCharacter();
        }else{
            _staffModule.AIModel.HandleFurniture();
        }
        return ActionResult.SUCCESS;
    }
}
