/*
 * Builds a merge command from boolean option flags, a version selector, and the expanded source
 * and destination paths, which come last in that order. GetStartDir returns null instead of the
 * base start directory.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class MergeAction : BaseAction
    {
        protected override string GetCommand()
        {
            return "merge";
        }

        public override string GetStartDir()
        {
            return null;
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            var properties = Context.Properties;

            string fromPath = null;
            string toPath = null;


            AddRecursion(commandLine);

            if (properties.PropertyAsBoolean("force"))
                commandLine.AddArgument("/force");

            if (properties.PropertyAsBoolean("candidate"))
                commandLine.AddArgument("/candidate");

            if (properties.PropertyAsBoolean("discard"))
                commandLine.AddArgument("/discard");


            // Unlike GetAction, the version selector is always added here, whichever flags are
            // set.
            AddVersionSelector(commandLine);

            if (properties.PropertyAsBoolean("preview"))
            {
                commandLine.AddArgument("/preview");
            }

            if (properties.PropertyAsBoolean("baseless"))
            {
                commandLine.AddArgument("/baseless");
            }


            commandLine.AddArgument("/noprompt");
            // Each path is expanded just before it is added, and a failed expansion throws. Both
            // paths are always wrapped in quotes, even without spaces, so $/Proj/Main becomes
            // "$/Proj/Main".
            if (!Context.TryExpandExpression("Source Path", properties.PropertyAsString("fromPath"), true, out fromPath))
            {
                throw new Exception();
            }

            commandLine.AddArgument("\"" + fromPath + "\"");
            if (!Context.TryExpandExpression("Destination Path", properties.PropertyAsString("toPath"), true, out toPath))
            {
                throw new Exception();
            }

            commandLine.AddArgument("\"" + toPath + "\"");
        }
    }
}
