/*
 * Builds a workfold /unmap command for a local folder, optionally naming the workspace, and runs
 * it from that folder when the folder exists.
 */
using System;
using System.IO;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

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
         // A folder that does not exist gives an empty start directory rather than a path to a
         // missing folder.
         if (!Directory.Exists(localPath)) return "";

         return localPath;
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         // UNMAP
         commandLine.AddArgument("/unmap", null);

         // Workspace name, only when a specific workspace is used.
         if (Convert.ToBoolean(ExpandProperty("useWorkspace")))
         {
             var workspace = ExpandProperty("workspace");
             commandLine.AddArgument("/workspace", workspace, Quoting.WithQuotes);
         }

         // LocalFolder
         var localFolder = ExpandProperty("localPath");
         // Paths containing a space are wrapped in quotes by hand before being added, so C:\My
         // Work becomes "C:\My Work".
         if (localFolder.IndexOf(" ", StringComparison.Ordinal) > -1)
         {
             localFolder = "\"" + localFolder + "\"";
         }
         commandLine.AddArgument(localFolder, null);
      }
   }
}
