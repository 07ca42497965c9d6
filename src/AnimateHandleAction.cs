/*
 * Plays a staff member's handling animation. Start registers a sequence of sound, animation, prop
 * and pause steps on the animation module, chosen by the staff model's HandleActionType. Execute
 * returns the module's PlayAnimation result each tick, and Stop clears props and disposes the
 * animation. The staff and animation modules are built once per agent and reused when the same
 * agent starts the action again.
 */
using System;
using RAIN.Action;
using SellaZo.Models.DB;

[RAINAction]
public class AnimateHandleAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private StaffModule _staffModule;
    private AnimationModule _animationModule;

    public AnimateHandleAction()
    {
    }

    public override void Start(RAIN.Core.AI ai)
    {
        base.Start(ai);

        // Modules are rebuilt only when a different agent runs this action instance; the animation
        // module is built on the staff module, so both are replaced together.
        if (_ai != ai)
        {
            _ai = ai;

            _staffModule = new StaffModule(ai);
            _animationModule = new AnimationModule(ai, _staffModule);
        }

        switch (_staffModule.AIModel.HandleActionType)
        {
            case HandleActionType.CleanUp:
                _animationModule.PlaySound("CleanUp");
                // The prop is attached for the CleanUp clip and removed by the very next step, so
                // it only appears while that clip plays.
                _animationModule.AnimateAndEquipPropsAndWait("CleanUp", "CleanStick_L01");
                _animationModule.UnequipProps("CleanStick_L01");
                _animationModule.AddInterval(0.3f);
                break;
            case HandleActionType.Assist:
                _animationModule.AnimateAndWait("StaffDiscussThenBye");
                break;
            case HandleActionType.Advice:
                
                _animationModule.PlaySound("CleanUp");
                _animationModule.AnimateAndEquipPropsAndWait("CleanUp", "CleanStick_L01");
                _animationModule.UnequipProps("CleanStick_L01");  
                break;
            case HandleActionType.Stock:

                // Stock takes its sound from the record for the target furniture's type;
                // GetStockSound yields null when the user data service has no record for that type
                // id.
                var furnitureType = _staffModule.AIModel.GetTargetFurniture().FurnitureTypeId;
                var sound = GetStockSound(furnitureType);
                _animationModule.PlaySound(sound);
                
                _animationModule.AnimateAndEquipPropsAndWait("Stock", "BigBox1_L01");
                _animationModule.UnequipProps("BigBox1_L01");
                _animationModule.AddInterval(0.5f);
                break;
            case HandleActionType.ReceiveMoney:

                _animationModule.AnimateAndWait("ThankYou");
                _animationModule.AddInterval(0.5f);
                break;
            case HandleActionType.WorkRegister:
                // WorkRegister adds no steps to the sequence.
                break;
            default:
                // Any other value throws from Start before a step is registered for it.
                throw new CharacterAIException("GetHandleAnimation", String.Format("Unrecognised HandleActionType: {0}", _staffModule.AIModel.HandleActionType));
        }

        
    }

    private string GetStockSound(FurnitureType.TypeIds furnitureTypeId)
    {
        var furnitureType = GameController.Instance.UserDataService.GetFurnitureType((int)furnitureTypeId);
        
        if (furnitureType != null)
            return furnitureType.StockSound;
        
        return null;
    }
    
    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        return _animationModule.PlayAnimation();
    }

    public override void Stop(RAIN.Core.AI ai)
    {
        // Props and baked products are cleared on stop, which also covers a sequence cut off
        // before its UnequipProps step runs.
        _staffModule.ClearAllPropsAndBakedProducts();
        _animationModule.DisposeAnimation();
        base.Stop(ai);
    }
}
