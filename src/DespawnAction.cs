/*
 * Removes a character from play in Start. Props, baked products and holding animations are cleared
 * first, then the model despawns, the character service removes the character found on the body's
 * parent CharacterView, and working memory is wiped. Execute then reports SUCCESS.
 */
using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using UnityEngine;

[RAINAction]
public class DespawnAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CharacterModule _characterModule;
    public DespawnAction()
    {
    }

    public override void Start(RAIN.Core.AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;

            _characterModule = new CharacterModule(ai);
        }

        _characterModule.ClearAllPropsAndBakedProducts();
        _characterModule.ClearHoldingAnimations();
        _characterModule.AIModel.Despawn();
        GameController.Instance.CharacterService.RemoveCustomer(ai.Body.GetComponentInParent<CharacterView>().Character);
        ai.WorkingMemory.Clear();
    }

    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        return ActionResult.SUCCESS;
    }

    public override void Stop(RAIN.Core.AI ai)
    {
        base.Stop(ai);
    }
}
