/*
 * Bundles a ContestRequirement with a ContestRequirementContent in two settable properties,
 * without any logic or checks of its own.
 */
using SellaZo.Models.DB;

namespace SellaZo.Services
{
public class ContestRequirementGoParameter
{
    public ContestRequirementContent ShortcutCondition{ get; set;}
    public ContestRequirement Requirement{ get;set;}

    public ContestRequirementGoParameter ()
    {
    }
}
}
