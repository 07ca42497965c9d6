/*
 * Runs its children in sequence while the character's target furniture has no attachment. The
 * check repeats every tick, so an attachment appearing fails the node mid-sequence. Children that
 * already succeeded are skipped through _lastRunning, which Start resets.
 */
using System;
using RAIN.Action;
using RAIN.Core;

[RAINDecision]
public class WhileTargetFurnitureNotHasAttachment : RAINDecision
{
    private int _lastRunning = 0;
    private AI _ai;     // To know if agent is changed in Start()
    private CharacterModule _characterModule;
    
    public WhileTargetFurnitureNotHasAttachment() {}

    public override void Start(AI ai)
    {
        base.Start(ai);
        _lastRunning = 0;

        if (_ai != ai)
        {
            _ai = ai;
            _characterModule = new CharacterModule(ai);
        }
    }
    
    public override ActionResult Execute(AI ai)
    {
        if (_characterModule.AIModel.IsTargetFurnitureHasAttachment())
        {
            return ActionResult.FAILURE;
        }

        ActionResult result = ActionResult.SUCCESS;
        // The first child not returning SUCCESS ends the tick with its result. An empty child list
        // yields SUCCESS.
        while(_lastRunning < _children.Count)
        {
            result = _children[_lastRunning].Run(ai);
			if (result != ActionResult.SUCCESS)
            {
                break;
            }
            _lastRunning++;
        }
        return result;
    }

    public override void Stop(AI ai)
    {
        base.Stop(ai);
    }
}
