/*
 * Creates a new workspace with the "workspace /new" command. After a successful run without a
 * template, it launches the executable again to remove the default $/ working folder mapping.
 * GetStartDir takes the start directory from the CurrentWorkingDir property and falls back to the
 * defaultWorkspacePath option or to the current directory. GetCommandArguments stores the
 * workspace name, the template and the server in fields that OnSuccess reads later, so it must run
 * before OnSuccess. OnStdErr sets a flag when stderr reports an existing workspace, and
 * OnInterpretResult and OnSuccess combine that flag with exit code 100.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class CreateWorkspaceAction : BaseAction
   {
      /// <summary>
      /// Name of a boolean action property; when it is set, exit code 100 together with the
      /// already-exists stderr line is accepted as a good result.
      /// </summary>
      private const string Ignore_Workspace_Exists_Property = "IgnoreWorkspaceAlreadyExists";

      /// <summary>
      /// Matches stderr text such as "The workspace Build;Owner1 already exists" regardless of
      /// case, with any text between the word workspace and "already exists".
      /// </summary>
      private static Regex Workspace_Exists_Expression = new Regex("The\\sworkspace\\s.+already exists", RegexOptions.Compiled | RegexOptions.IgnoreCase);

      // Flag to track if we have seen an expected error:
      private bool _seenWorkspaceExistsError = false;

      /// <summary>
      /// The expanded workspace name; it is later extended with ";owner", quoted if it contains a
      /// space, and passed by OnSuccess to the unmap call.
      /// </summary>
      string _workspace;
      /// <summary>
      /// The expanded template name, with ";templateowner" appended when one is given; OnSuccess
      /// skips the unmap whenever this is non-empty.
      /// </summary>
      string _template;
      /// <summary>
      /// The server name reported by AddServer, used for /server in the unmap call.
      /// </summary>
      string _servername;

      protected override string GetCommand()
      {
         return "workspace";
      }

      /// <summary>
      /// Reads defaultWorkspacePath from the Team Foundation options, expands it, and returns it
      /// only if that directory exists. An empty value, a missing directory or any exception logs
      /// that the current working directory is used and returns an empty string.
      /// </summary>
      private string GetDefaultStartDir()
      {
         string startDir;

         try
         {
            startDir = Context.GetOptionsObject("Version Control Systems", "Team Foundation Source Control").Properties.
                get_PropertyAsString("defaultWorkspacePath");
            startDir = Context.ExpandExpression(startDir, true);
            if (string.IsNullOrEmpty(startDir))
            {
               Context.SendLogMessage("Using current working directory.");
               return "";
            }
            Context.SendLogMessage("Default working directory is [" + startDir + "].");
         }
         catch (Exception ex)
         {
            Context.SendLogMessage("An error occured trying to set the workspace directory. Error " +
               "[" + ex.Message + "]", StatusType.Error);
            Context.SendLogMessage("Using current working directory.", StatusType.Error);
            return "";
         }

         if (!Directory.Exists(startDir))
         {
            Context.SendLogMessage("The workspace directory [" + startDir + "] does not exist.", StatusType.Error);
            Context.SendLogMessage("Using current working directory.", StatusType.Error);
            return "";
         }
         else
         {
            Context.SendLogMessage("Workspace Directory: [" + startDir + "]");
            return startDir;
         }
      }

      /// <summary>
      /// A non-empty CurrentWorkingDir is used when it expands and the directory exists. A failed
      /// expansion falls back to GetDefaultStartDir.
      /// </summary>
      public override string GetStartDir()
      {
         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         string startDir = actionProperties.get_PropertyAsString("CurrentWorkingDir");
         if (string.IsNullOrEmpty(startDir))
         {
            return GetDefaultStartDir();
         }
         else
         {
            string startDirResolved = "";
            if (!Context.TryExpandExpression("Working Directory", startDir, false, ref startDirResolved))
            {
               Context.SendLogMessage("Unable to use the workspace directory [" + startDir + "]. " +
                  "Attempting to use option setting.", StatusType.Error);
               return GetDefaultStartDir();
            }

            if (!Directory.Exists(startDirResolved))
            {
               Context.SendLogMessage(
                  "The workspace directory [" + startDirResolved + "] does not exist. Attempting to use option setting.",
                  StatusType.Error);
               // A resolved directory that does not exist defers to the base class start
               // directory.
               return base.GetStartDir();
            }
            Context.SendLogMessage("Working directory is [" + startDirResolved + "].");
            return startDirResolved;
         }
      }

      /// <summary>
      /// Argument order: /new, /noprompt, optional /template, optional /computer, the comment, the
      /// server, optional /permission, the workspace name, and /location when the TFS2012AndUp
      /// option is on.
      /// </summary>
      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         // Reset this every time we get the arguments
         _seenWorkspaceExistsError = false;

         // Create the workspace.

         commandLine.AddArgument("/new");

         // Prompt or no prompt, here we want NO prompt

         commandLine.AddArgument("/noprompt");

         // get the current workspace name
         // *******************************************************

         _workspace = actionProperties.get_PropertyAsString("workspace");
         // Each failed expansion in this method throws a bare Exception, so no command line is
         // produced.
         if (!Context.TryExpandExpression("New Workspace Name", _workspace, true, ref _workspace))
         {
            throw new Exception();
         }

         // get owner 
         // *******************************************************
         string owner = actionProperties.get_PropertyAsString("workspaceowner");
         if (!Context.TryExpandExpression("New Workspace Owner", owner, false, ref owner ))
         {
            throw new Exception();
         }

         _template = actionProperties.get_PropertyAsString("WorkspaceTemplate");
         if (!Context.TryExpandExpression("Template Workspace", _template, false, ref _template))
         {
            throw new Exception();
         }

         string templateowner = actionProperties.get_PropertyAsString("TemplateOwner");
         if (!Context.TryExpandExpression("Template Owner", templateowner, false, ref templateowner ))
         {
            throw new Exception();
         }

         // For example, template Base with template owner Owner1 gives /template "Base;Owner1". An
         // empty template adds nothing, and the template owner is then ignored.
         if ((_template != null) && (_template != ""))
         {
            if ((templateowner != null) && (templateowner != ""))
            {
               _template += ";" + templateowner;
            }
            commandLine.AddArgument("/template", _template, Quoting.WithQuotes);
         }

         string computername = actionProperties.get_PropertyAsString("computername");
         if (!Context.TryExpandExpression("Remote Computer", computername, false, ref computername ))
         {
            throw new Exception();
         }

         if ((computername != null) && (computername != ""))
         {
            commandLine.AddArgument("/computer", computername, Quoting.WithQuotes);
         }


         AddComment(commandLine);

         // AddServer also reports the server name, which is stored for the unmap in OnSuccess.
         AddServer(commandLine, out _servername);

         string permission = actionProperties.get_PropertyAsString("Permission");
         if ( !string.IsNullOrEmpty(permission))
         {
            commandLine.AddArgument("/permission", permission);
         }


         // For example, workspace Build with owner Owner1 becomes Build;Owner1, while My Ws with
         // the same owner becomes "My Ws;Owner1". The unmap call reuses this quoted and extended
         // form.
         if ((owner != null) && (owner != ""))
         {
            _workspace = _workspace + ";" + owner;
         }

         // Ensure workspace argument is double-quoted
         if (_workspace.IndexOf(" ") > -1)
         {
            _workspace = "\"" + _workspace + "\"";
         }
         commandLine.AddArgument(_workspace);

         // /location is added only when the TFS2012AndUp option exists and is true; the Location
         // value is passed without expansion.
         IProperty prop = GetOptions().Properties.get_PropertiesByName("TFS2012AndUp");
         if (prop != null && prop.AsBoolean)
         {
            string location = actionProperties.get_PropertyAsString("Location");
            commandLine.AddArgument("/location", location);
         }
      }

      /// <summary>
      /// The unmap runs only for a non-empty workspace with no template. Failures of that cleanup
      /// are logged as warnings and never change the result, which always comes from
      /// base.OnSuccess.
      /// </summary>
      public override bool OnSuccess(int Result)
      {
         // An already existing workspace is reported with exit code 100; treat that as success.
         if ((Result == 100) && _seenWorkspaceExistsError)
         {
            return true;
         }

         // Remove the default working folder mapping of $/ so it cannot get in the way of later actions.
         // The mapping is kept when a template was used, because then the user expects the mappings to sync.
         if (_workspace != "")
         {
            if ((_template == "") || (_template == null))
            {
               try
               {
                  Context.SendLogMessage("Cleaning up default working folder...");

                  ProcessStartInfo deleteDefaultMappingProcInfo = new ProcessStartInfo();
                  deleteDefaultMappingProcInfo.FileName = GetExecutablePath(GetOptions().Properties);
                  deleteDefaultMappingProcInfo.WindowStyle = ProcessWindowStyle.Hidden;
                  deleteDefaultMappingProcInfo.RedirectStandardError = true;
                  deleteDefaultMappingProcInfo.RedirectStandardOutput = true;
                  deleteDefaultMappingProcInfo.UseShellExecute = false;
                  deleteDefaultMappingProcInfo.CreateNoWindow = true;

                  // Build the executable arguments
                  deleteDefaultMappingProcInfo.Arguments = "workfold /unmap /workspace:" + _workspace + " /noprompt" + (string.IsNullOrEmpty(_servername) ? "" : " /server:" + _servername);

                  // Add credentials if any
                  string creds = GetCredentialsString();
                  // Credentials from GetCredentialsString are added as /login only when they are
                  // non-empty.
                  if (creds != "")
                  {
                     deleteDefaultMappingProcInfo.Arguments += " /login:" + creds;
                  }

                  // Specify to delete the default mapping
                  deleteDefaultMappingProcInfo.Arguments += " $/";

                  // $/ is the last argument, so the command reads, for example, workfold /unmap
                  // /workspace:Build /noprompt /server:S $/.
                  Process deleteMappingProcess = new Process();
                  deleteMappingProcess.StartInfo = deleteDefaultMappingProcInfo;
                  deleteMappingProcess.Start();
                  deleteMappingProcess.WaitForExit();
                  if (deleteMappingProcess.ExitCode != 0)
                  {
                     Context.SendLogMessage("WARNING : Failed to delete default working folder mapping $/:", StatusType.Error);
                     // Stderr is read only after the process has exited, and only when the exit
                     // code is non-zero.
                     Context.SendLogMessage(deleteMappingProcess.StandardError.ReadToEnd(), StatusType.Error);
                  }
                  deleteMappingProcess.Close();
               }
               catch (Exception e)
               {
                  Context.SendLogMessage("WARNING : An error occured while trying to delete the default working folder mapping $/:", StatusType.Error);
                  Context.SendLogMessage(e.Message, StatusType.Error);
                  return (base.OnSuccess(Result));
               }

            }
         }

         return (base.OnSuccess(Result));
      }

      /// <summary>
      /// Exit code 100 with the already-exists flag counts as success only if the
      /// IgnoreWorkspaceAlreadyExists property is set; every other result goes to the base class.
      /// </summary>
      public override bool OnInterpretResult(int iRes)
      {
         if ((iRes == 100) && _seenWorkspaceExistsError)
         {
            IPropertyStore actionProperties = Context.Properties;

            if (actionProperties.get_PropertyAsBoolean(Ignore_Workspace_Exists_Property))
            {
               return true;
            }
         }

         return base.OnInterpretResult(iRes);
      }

      /// <summary>
      /// Every stderr line is checked against the regex before the base handler sees it. The flag
      /// is reset in GetCommandArguments, so it covers only the current run.
      /// </summary>
      public override void OnStdErr(string Data)
      {
         // Do we have any intereting evants we want to set a flag for:
         if (Workspace_Exists_Expression.IsMatch(Data))
         {
            _seenWorkspaceExistsError = true;
         }

         base.OnStdErr(Data);
      }
   }
}
