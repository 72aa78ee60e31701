/*
 * Builds a workfold /unmap command for a local path, optionally naming the workspace. GetStartDir
 * uses the expanded local path only when that directory exists, and otherwise returns an empty
 * string.
 */
using System;
using System.IO;
using RentaRel.CustomActionApi;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class UnmapWorkFolderAction : BaseAction
    {
        
        protected override string GetCommand()
        {
            return "workfold";
        }

        public override string GetStartDir()
        {
            var localPath = ExpandProperty("localPath", true);
            if (!Directory.Exists(localPath))
            {
                return "";
            }
            return localPath;
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            commandLine.AddArgument("/unmap");
            string localPath;

            // Convert.ToBoolean gives false for a null expansion and throws for text other than
            // true or false.
            if (Convert.ToBoolean(ExpandProperty("useWorkspace")))
            {
                string workspace = ExpandProperty("workspace");
                commandLine.AddArgument("/workspace", workspace, Quoting.Force);
            }

            localPath = ExpandProperty("localPath");
            // Uses an ordinal search for a space. A path such as C:\My Work becomes "C:\My Work".
            if (localPath.IndexOf(" ", StringComparison.Ordinal) > -1)
            {
                localPath = "\"" + localPath + "\"";

            }

            commandLine.AddArgument(localPath);

        }


    }
}
