/*
 * Builds a workfold /map command that maps a repository folder to a local folder, optionally
 * inside a named workspace. GetStartDir and GetCommandArguments each expand localPath separately.
 * When verifyBeforeMap is set, the start directory is the expanded folder, or null if expansion
 * fails. Otherwise the start directory is an empty string.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class MapWorkFolderAction : BaseAction
    {
        
        protected override string GetCommand()
        {
            return "workfold";
        }

        public override string GetStartDir()
        {
            var properties = Context.Properties;
            string localDir = null;
            if (Context.Properties.PropertyAsBoolean("verifyBeforeMap"))
            {
                if (!Context.TryExpandExpression("Local folder to map", properties.PropertyAsString("localPath"), true,
                                                 out localDir))
                {
                    return null;
                }
                return localDir;
            }
            return "";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            var properties = Context.Properties;
            string repoDir = null;
            string localDir = null;

            // A failed expansion throws before any argument has been added.
            if (!Context.TryExpandExpression("Local folder to map", properties.PropertyAsString("localPath"), true, out localDir))
            {
                throw new Exception("Map work folder failed.");
            }
            

            commandLine.AddArgument("/map");


            AddServer(commandLine);


            // The workspace option is added only when useWorkspace is true, and its value is
            // always force-quoted.
            if (properties.PropertyAsBoolean("useWorkspace"))
            {
                var workspace = properties.PropertyAsString("workspace");
                if (!Context.TryExpandExpression("Workspace Name", workspace, true, out workspace))
                {
                    throw new Exception();
                }
                commandLine.AddArgument("/workspace", workspace, Quoting.Force);
            }
            
            if (!Context.TryExpandExpression("Repository Folder", properties.PropertyAsString("remotePath"), true, out repoDir))
            {
                throw new Exception();
            }
            
            // Paths that contain a space are quoted here, so C:\My Src becomes "C:\My Src". The
            // repository path is added before the local path.
            if (repoDir.IndexOf(" ") > -1)
            {
                repoDir = "\"" + repoDir + "\"";
            }

            if (localDir.IndexOf(" ") > -1)
            {
                localDir = "\"" + localDir + "\"";
            }

            commandLine.AddArgument(repoDir, "");
            commandLine.AddArgument(localDir, "");
        }
    }
}
