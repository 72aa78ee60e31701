/*
 * Builds a tf "checkout" command whose arguments are, in order, the locking type, the recursion
 * option and the path names, each added by a base-class helper.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class CheckOutAction : BaseAction
    {
        protected override string GetCommand()
        {
            return "checkout";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            AddLockingType(commandLine);
            AddRecursion(commandLine);
            AddDefinitePathNames(commandLine);
        }
    }
}
