/*
 * Customer setup action that stores the spawn, entrance and exit positions in working memory and
 * spawns the character through its model. It then clears the assist need when no interesting
 * furniture is found for the body.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class InitialiseCustomerAction : RAINAction
{
    public InitialiseCustomerAction()
    {
    }

    public override ActionResult Execute(AI ai)
    {
        ai.WorkingMemory.SetItem<Vector3>("spawn_position", GameController.Instance.SpawnPoint.position);
        ai.WorkingMemory.SetItem<Vector3>("entrance_position", GameController.Instance.Entrance.position);
        // exit_position is read from the entrance transform, so it holds the same value as
        // entrance_position.
        ai.WorkingMemory.SetItem<Vector3>("exit_position", GameController.Instance.Entrance.position);

        var characterModule = new CharacterModule(ai);
        var customerModule = new CustomerModule(ai);

        characterModule.AIModel.Spawn();
        // Only when both hold are the character's NeedAssist and the character service's HasAssist
        // flag cleared together.
        if(customerModule.AIModel.FindClosestInterestingFurniture(ai.Body.transform) == null && characterModule.AIModel.NeedAssist){
            characterModule.AIModel.NeedAssist = false;
            GameController.Instance.CharacterService.HasAssist = false;
        }

        return ActionResult.SUCCESS;
    }
}
