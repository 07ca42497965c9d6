/*
 * Staff setup action with no work of its own; it always returns SUCCESS.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class InitialiseStaffAction : RAINAction
{
    public InitialiseStaffAction()
    {
    }

    public override ActionResult Execute(AI ai)
    {
        return ActionResult.SUCCESS;
    }
}
