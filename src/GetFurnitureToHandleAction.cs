/*
 * Chooses what a staff member handles next and where it walks. For Assist and Advice it looks up a
 * character to handle. For any other action type it looks up furniture and points the move target
 * at that furniture's ContentView. The result depends on whether the lookup found something, with
 * the furniture case shown below.
 */
using RAIN.Action;
using RAIN.Serialization;
using SellaZo.Models.DB;
using UnityEngine;

[RAINAction]
public class GetFurnitureToHandleAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private StaffModule _staffModule;
    private CharacterModule _characterModule;
    private PathfindingModule<Transform> _pathfindingModule;

    public GetFurnitureToHandleAction()
    {
    }

    public override void Start(RAIN.Core.AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;

            _staffModule = new StaffModule(ai);
            _characterModule = new CharacterModule(_ai);
        }
    }

    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        // Assist and Advice target a character rather than furniture, and the result depends only
        // on whether FindCharacterToHandle returned one.
        if (_staffModule.AIModel.HandleActionType == HandleActionType.Assist || _staffModule.AIModel.HandleActionType == HandleActionType.Advice)
        {
            var targetCharacter = _staffModule.AIModel.FindCharacterToHandle();
            var target = _staffModule.AIModel.GetTargetCharacter();
            var spots = _characterModule.AIModel.GetPotentialSpotsForCharacter(_characterModule.AIModel.GetTargetCharacter());

            _pathfindingModule = new PathfindingModule<Transform>(ai, spots, t=>t.position);

            // OnSuccess is set to make the chosen spot's object and transform the move target.
            _pathfindingModule.OnSuccess = spot =>
            {
                var upperBody = _characterModule.AIModel.GetTargetCharacter().ContentView;

                _characterModule.SetMoveTarget(ai, spot.gameObject, spot);
            };


            return targetCharacter != null ? ActionResult.SUCCESS : ActionResult.FAILURE;
        }

        var furnitureToHandle = _staffModule.AIModel.FindFurnitureToHandle();
        var targetFurniture = _staffModule.AIModel.GetTargetFurniture();

        // When the model holds no target furniture after the search, the action succeeds without
        // setting a move target.
        if (targetFurniture == null)
        {
            return ActionResult.SUCCESS;
        }

        _staffModule.SetMoveTarget(ai, targetFurniture.ContentView.gameObject, targetFurniture.ContentView);
        // With a target furniture set, the move target is always updated, but the result reflects
        // this search, so a null search result with a target still in the model sets that target
        // and then fails.
        return furnitureToHandle != null ? ActionResult.SUCCESS : ActionResult.FAILURE;
    }
}
