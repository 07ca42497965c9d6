/*
 * Decision node that runs its children in order under a time limit. Start sets the child index to
 * zero and starts the character model's timer for the parsed TimeOut. Each tick fails once the
 * timer has elapsed. Otherwise the tick resumes from the stored child index and moves past each
 * SUCCESS. It returns the first non-success result, or SUCCESS when every child has succeeded.
 */
using RAIN.Action;
using RAIN.Core;
using RAIN.Representation;

/// <summary>Sequences its branches, returning failure if any fail.</summary>
[RAINDecision]
public class SequencerWithTimeout : RAINDecision
{
    public Expression TimeOut;

    private AI _ai;
    private CharacterModule _characterModule;
    /// <summary>
    /// Index of the child to resume from on the next tick.
    /// </summary>
    private int _lastRunning;

    public SequencerWithTimeout()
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

        _lastRunning = 0;
        // The expression's text is parsed as a number of the timer's length; float.Parse throws on
        // non-numeric text and reads it in the current culture.
        float timerLength = float.Parse(TimeOut.ExpressionAsEntered);
        _characterModule.AIModel.CharacterTimer.Start(timerLength);
    }

    public override ActionResult Execute(AI ai)
    {
        if (_characterModule.AIModel.CharacterTimer.HasElapsed)
        {
            return ActionResult.FAILURE;
        }

        var result = ActionResult.SUCCESS;
        // With three children, if child 1 returns RUNNING, the index stays at 1 and the next tick
        // starts at child 1 again. With no children the loop is skipped and SUCCESS is returned.
        while (_lastRunning < _children.Count)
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
