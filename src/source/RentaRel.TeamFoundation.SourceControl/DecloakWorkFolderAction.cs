/*
 * Removes a cloak from a repository folder by running "workfold /decloak", always with an empty
 * start directory. The arguments are /decloak, the expanded repository path, the server from
 * AddServer and, when useWorkspace is set, a quoted /workspace value. A failed expansion of the
 * path or the workspace throws.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class DecloakWorkFolderAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "workfold";
      }

      public override string GetStartDir()
      {
         return "";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         string remotePath = null;
         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         commandLine.AddArgument("/decloak", null);

         // repository path
         // *******************************************************
         if (!Context.TryExpandExpression("Repository Folder",
             actionProperties.get_PropertyAsString("remotePath"),
             true, ref remotePath))
         {
            throw new System.Exception();
         }
         // For example, $/Team Project/Src becomes "$/Team Project/Src", while $/Src stays bare.
         if ( remotePath.IndexOf(" ") > -1)
         {
            remotePath = "\"" + remotePath + "\"" ;
         }
         commandLine.AddArgument(remotePath, "");

         AddServer(commandLine);

         // workspace name
         // *******************************************************
         if (actionProperties.get_PropertyAsBoolean("useWorkspace"))
         {
            string workspace = actionProperties.get_PropertyAsString("workspace");
            if (!Context.TryExpandExpression("Workspace Name", workspace, true, ref workspace ))
            {
               throw new System.Exception();
            }
            commandLine.AddArgument("/workspace", workspace, Quoting.WithQuotes);
         }
      }
   }
}
