/*
 * Builds the Add command. Its arguments are appended in a fixed order: path names, locking type, a
 * no-prompt switch, the no-ignore option and recursion.
 */
namespace RentaRel.TeamFoundation.SourceControl
{
    using CustomActionApi;

    public class AddAction : BaseAction
    {
        protected override string GetCommand() {
            return "Add";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            AddDefinitePathNames(commandLine);
            AddLockingType(commandLine);
            // Unlike the helper-driven options around it, /noprompt is always added.
            commandLine.AddArgument("/noprompt");
            AddNoIgnore(commandLine);
            AddRecursion(commandLine);
        }
    }
}
