/*
 * Releases the agent's grid-queue claims in one tick. Execute leaves the square it occupies and
 * releases any square locked for waiting, and always returns SUCCESS.
 */
using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using UnityEngine;

[RAINAction]
public class DeoccupySquare : RAINAction
{
    private RAIN.Core.AI _ai;
    private GridQueueModule _gridQueueModule;
    private CharacterModule _characterModule;
    public DeoccupySquare()
    {
    }

    public override void Start(RAIN.Core.AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;
            _gridQueueModule = new GridQueueModule(ai);
            _characterModule = new CharacterModule(ai);
        }
    }

    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        // The two checks are independent, so an agent holding both claims loses both, and one
        // holding neither passes straight through.
        if (_gridQueueModule.IsOccupyingSquare())
        {
            _gridQueueModule.LeaveSquare();
        }

        if (_gridQueueModule.HasLockedForWaiting())
        {
            _gridQueueModule.ReleaseSquareForWaiting();
        }

        return ActionResult.SUCCESS;
    }

    public override void Stop(RAIN.Core.AI ai)
    {
        base.Stop(ai);
    }
}
