/*
 * Deletes a workspace by name and optional owner, and can treat a missing workspace as success.
 * GetCommandArguments resets _seenWorkspaceNotFoundError and builds the /delete command, and
 * OnStdErr sets that flag whenever an error line carries the TF14061 code. OnInterpretResult then
 * accepts exit code 100 as success only when the flag is set and the IgnoreWorkspaceNotFound
 * property is true. Any other result is passed to the base class.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class DeleteWorkspaceAction : BaseAction
   {
      const string No_Workspace_Exists_Error_Code = "TF14061";

      const string Ignore_Workspace_Does_Not_Exist_Property_Name = "IgnoreWorkspaceNotFound";

      // Flag to track if we have seen an expected error:
      private bool _seenWorkspaceNotFoundError = false;

      protected override string GetCommand()
      {
         return "workspace";
      }

      public override string GetStartDir()
      {
         // An empty start directory is returned instead of the base one.
         return "";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         // Reset this every time we get the arguments
         _seenWorkspaceNotFoundError = false;

         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         // Delete the workspace.

         commandLine.AddArgument("/delete");

         // Prompt or no prompt, here we want NO prompt
         commandLine.AddArgument("/noprompt");

         // name
         // *******************************************************
         string name = actionProperties.get_PropertyAsString("workspace");
         // If the name or owner fails to expand, an exception is thrown and the command line is
         // not completed.
         if (!Context.TryExpandExpression("Workspace To Delete", name, true, ref name ))
         {
            throw new Exception();
         }

         // owner
         // *******************************************************
         string owner = actionProperties.get_PropertyAsString("workspaceowner");
         if (!Context.TryExpandExpression("Workspace Owner", owner, false, ref owner ))
         {
            throw new Exception();
         }

         AddServer(commandLine);

         // The owner joins the name after a semicolon, so name "My WS" with owner "svc" becomes My
         // WS;svc, which the space check below then wraps in quotes.
         if ((owner != null) && (owner != ""))
         {
            name = name + ";" + owner;
         }

         if (name.IndexOf(" ") > -1)
         {
            name = "\"" + name + "\"";
         }

         commandLine.AddArgument(name);
      }

      public override bool OnInterpretResult(int iRes)
      {
         if ((iRes == 100) && _seenWorkspaceNotFoundError)
         {
            IPropertyStore actionProperties = Context.Properties;

            if (actionProperties.get_PropertyAsBoolean(Ignore_Workspace_Does_Not_Exist_Property_Name))
            {
               return true;
            }
         }

         return base.OnInterpretResult(iRes);
      }

      public override void OnStdErr(string Data)
      {
         // Do we have any intereting evants we want to set a flag for:
         if (!string.IsNullOrEmpty(Data) && Data.Contains(No_Workspace_Exists_Error_Code))
         {
            _seenWorkspaceNotFoundError = true;
         }

         base.OnStdErr(Data);
      }
   }
}
