/*
 * Builds a workfold /cloak command for one expanded repository folder, followed by the server
 * option. When useWorkspace is set, a /workspace argument is added as well. GetStartDir returns an
 * empty string rather than null.
 */
namespace RentaRel.TeamFoundation.SourceControl
{
    using System;
    using CustomActionApi;
    using CustomActionApi.Interop;

    public class CloakWorkFolderAction : BaseAction
    {
        protected override string GetCommand()
        {
            return "workfold";
        }

        public override string GetStartDir()
        {
            return  "";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            IPropertyStore contextProperties = Context.Properties;

            string remotePath = null;

            commandLine.AddArgument("/cloak");

            if (!Context.TryExpandExpression("Repository Folder", contextProperties.PropertyAsString["remotePath"], true, ref remotePath))
            {
                throw new Exception();
            }

            // Quotes are added only when the expanded folder contains a space. For example, $/A B
            // becomes "$/A B", while $/AB stays bare.
            if (remotePath.IndexOf(" ") > -1)
            {
                remotePath = "\"" + remotePath + "\"";
            }

            commandLine.AddArgument(remotePath, "");

            AddServer(commandLine);

            if (contextProperties.PropertyAsBoolean["useWorkspace"])
            {
                string workspace = contextProperties.PropertyAsString["workspace"];
                // The raw property value is expanded into the same variable, replacing it. A
                // failed expansion throws.
                if (!Context.TryExpandExpression("Workspace Name", workspace, true, ref workspace))
                {
                    throw new Exception();
                }
                // Quoting here is left to the builder, unlike the manual quoting of the folder
                // above.
                commandLine.AddArgument("/workspace", workspace, Quoting.Argument);
            }
        }
    }
}
