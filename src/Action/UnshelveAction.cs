/*
 * Builds an unshelve command from an optional move flag, the shelveset, recursion, optional path
 * names with an empty second argument, and then no prompting.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class UnshelveAction : BaseAction
    {
        
        protected override string GetCommand()
        {
            return "unshelve";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            
            

            if (Context.Properties.PropertyAsBoolean("move"))
            {
                commandLine.AddArgument("/move");
            }

            AddShelveSet(commandLine);

            AddRecursion(commandLine);

            AddOptionalPathNames(commandLine, "");

            commandLine.AddArgument("/noprompt");


        }
    }
}
