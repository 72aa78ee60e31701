/*
 * Maps a repository folder to a local folder by running the "workfold" command with /map.
 * GetStartDir returns the expanded local folder as the start directory only when the
 * verifyBeforeMap property is set. It returns null when that expansion fails, and an empty string
 * when the property is off. GetCommandArguments expands the local folder, the optional workspace
 * and the repository path, and throws on any failed expansion. It then appends /map, the server,
 * an optional /workspace, the repository path and finally the local folder.
 */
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
         IPropertyStore actionProperties = Context.Properties;
         string localPath = null;

         if ( Context.Properties.get_PropertyAsBoolean("verifyBeforeMap") )
         {
            // The local folder is expanded here and again in GetCommandArguments, so both calls
            // see the same localPath property.
            if (!Context.TryExpandExpression("Local folder to map",
                   actionProperties.get_PropertyAsString("localPath"), true, ref localPath))
            {
               return null;
            }

            return localPath;
         }
         else
         {
            return "";
         }
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         string remotePath = null;
         string localFolder = null;
         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         // LocalFolder
         if ( !Context.TryExpandExpression("Local folder to map",
                            actionProperties.get_PropertyAsString("localPath"), true, ref localFolder ))
         {
            throw new System.Exception("Map work folder failed.");
         }
         commandLine.AddArgument("/map", null);

         AddServer(commandLine);

         // Workspace name, only when a specific workspace is used.
         if (actionProperties.get_PropertyAsBoolean("useWorkspace"))
         {
            string workspace = actionProperties.get_PropertyAsString("workspace");
            if (!Context.TryExpandExpression("Workspace Name", workspace, true, ref workspace))
            {
               throw new System.Exception();
            }
            commandLine.AddArgument("/workspace", workspace, Quoting.WithQuotes);
         }

         // repository path
         if (!Context.TryExpandExpression("Repository Folder",
             actionProperties.get_PropertyAsString("remotePath"),
             true, ref remotePath))
         {
            throw new System.Exception();
         }
         // Paths that contain a space are wrapped in double quotes by hand, because they are added
         // with an empty second argument; for example C:\My Src becomes "C:\My Src".
         if (remotePath.IndexOf(" ") > -1)
         {
            remotePath = "\"" + remotePath + "\"";
         }
         if ( localFolder.IndexOf(" ") > -1)
         {
            localFolder = "\"" + localFolder + "\"";
         }
         // The positional order is the repository path first, then the local folder.
         commandLine.AddArgument(remotePath, "");
         commandLine.AddArgument(localFolder, "");

      }
   }
}
