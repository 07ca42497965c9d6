/*
 * Action that clears the character's props, baked products and holding animations each time the
 * node starts, even for the same AI. Execute then returns SUCCESS at once.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class UnequipAllAssetAnimationsAction : RAINAction
{
    private AI _ai;
    private CharacterModule _characterModule;

    public UnequipAllAssetAnimationsAction()
    {
    }

    public override void Start(AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _characterModule = new CharacterModule(ai);
        }

        _characterModule.ClearAllPropsAndBakedProducts();
        _characterModule.ClearHoldingAnimations();
    }

    public override ActionResult Execute(AI ai)
    {
        return ActionResult.SUCCESS;
    }

    public override void Stop(AI ai)
    {
        base.Stop(ai);
    }
}
