/*
 * Builds an undo command with recursion, optional path names with "*" as the second argument, and
 * no prompting.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class UndoChangesAction : BaseAction
    {
        
        protected override string GetCommand()
        {
            return "undo";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            var properties = Context.Properties;

            AddRecursion(commandLine);
            AddOptionalPathNames(commandLine, "*");
            commandLine.AddArgument("/noprompt");

        }
    }
}
