/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using SellaZo.Models.DB;
using SellaZo.Services;

public class ContestRequirementChecker
{
    public ContestRequirementChecker ()
    {
    }
}
