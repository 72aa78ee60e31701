/*
 * Builds a resolve command for definite paths, with no prompting, recursion and an automatic
 * resolution mode.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class ResolveAction : BaseAction
    {
        protected override string GetCommand()
        {
            return "resolve";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            var properties = Context.Properties;
            AddDefinitePathNames(commandLine);
            commandLine.AddArgument("/noprompt");
            AddRecursion(commandLine);
            // The Mode text is appended unexpanded after /auto:. For example, Mode "KeepYours"
            // gives /auto:KeepYours, and an empty Mode leaves a bare /auto:.
            commandLine.AddArgument("/auto:" + properties.PropertyAsString("Mode"), "");
        }
    }
}
