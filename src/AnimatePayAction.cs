/*
 * Plays a customer's paying sequence. Start clears equipment and holding animations, then
 * registers the money handover, taking the bag from the register and the bag-holding pose. Execute
 * reports the animation module's progress, and Stop disposes the animation.
 */
using RAIN.Action;
using SellaZo.Models.DB;

[RAINAction]
public class AnimatePayAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CharacterModule _characterModule;
    private AnimationModule _animationModule;

    public AnimatePayAction()
    {
    }

    public override void Start(RAIN.Core.AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;

            _characterModule = new CharacterModule(ai);
            _animationModule = new AnimationModule(ai, _characterModule);
        }

        // Auto pose stays off while the steps are registered and is turned back on only just
        // before PlayPose; the other customer animation actions use the same bracket.
        _animationModule.SetAutoActionToPose(false);

        _animationModule.UnequipAll();
        // Earlier holding animations are cleared as a step of the sequence, ahead of the GiveMoney
        // clip.
        _animationModule.AddCallback( _characterModule.ClearHoldingAnimations );
        _animationModule.AnimateAndEquipPropsAndWait("GiveMoney", "Money1_L01");
        _animationModule.UnequipProps("Money1_L01");
        _animationModule.AnimateAndEquipPropsAndWait("TakeBagFromRegister", "ShoppingBag_L01");
        _animationModule.StartHolding("HoldShoppingBag");

        _animationModule.SetAutoActionToPose(true);
        _animationModule.PlayPose();
    }

    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        return _animationModule.PlayAnimation();
    }

    public override void Stop(RAIN.Core.AI ai)
    {
        _animationModule.DisposeAnimation();
        base.Stop(ai);
    }
}
