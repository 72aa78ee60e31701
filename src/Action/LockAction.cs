/*
 * Builds a lock command from definite path names, the locking type, no prompting and recursion.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class LockAction : BaseAction
    {
        
        protected override string GetCommand()
        {
            return "lock";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            
            AddDefinitePathNames(commandLine);
            AddLockingType(commandLine);
            commandLine.AddArgument("/noprompt");
            AddRecursion(commandLine);

        }
    }
}
