/*
 * Builds a checkout command that adds locking type and recursion first and the path names last,
 * the reverse of the Add command's order.
 */
namespace RentaRel.TeamFoundation.SourceControl
{
    using CustomActionApi;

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
