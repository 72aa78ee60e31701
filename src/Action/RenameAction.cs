/*
 * Builds a rename command with the locking type first, then the expanded source and destination
 * filenames. Each filename is wrapped in quotes whether or not it contains spaces.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class RenameAction : BaseAction
    {
        
        protected override string GetCommand()
        {
            return "rename";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            var properties = Context.Properties;
            string fromPath = null;
            string toPath = null;
            AddLockingType(commandLine);
            
            // A failed expansion of either name throws. The source is added before the destination
            // is expanded, so the command line always lists source before destination.
            if (!Context.TryExpandExpression("Source Filename", properties.PropertyAsString("fromPath"), true, out fromPath))
            {
                throw new Exception();
            }

            commandLine.AddArgument("\"" + fromPath + "\"");
            if (!Context.TryExpandExpression("Destination Filename", properties.PropertyAsString("toPath"), true, out toPath))
            {
                throw new Exception();
            }

            commandLine.AddArgument("\"" + toPath + "\"");
        }
    }
}
