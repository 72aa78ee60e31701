/*
 * Builds a shelve command from optional move and replace flags, a comment, recursion, the
 * shelveset and optional path names, and ends with no prompting.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class ShelveAction : BaseAction
    {
        protected override string GetCommand()
        {
            return "shelve";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            var properties = Context.Properties;

            if (properties.PropertyAsBoolean("move"))
            {
                commandLine.AddArgument("/move");
            }

            if (properties.PropertyAsBoolean("replace"))
            {
                commandLine.AddArgument("/replace");
            }

            AddComment(commandLine);

            AddRecursion(commandLine);

            AddShelveSet(commandLine);

            // Passes an empty string as the second argument, where UndoChangesAction passes "*".
            AddOptionalPathNames(commandLine, "");

            commandLine.AddArgument("/noprompt");


        }
    }
}
