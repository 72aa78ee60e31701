/*
 * Builds a get command and manages its working directory around the run. GetStartDir resolves the
 * base start directory, creates it when it is missing, and records in _didCreateWorkingDir whether
 * this run made it. OnFailure reads that flag and deletes the directory again, so a failed get
 * does not leave behind a folder it created, while a folder that already existed is never removed.
 * GetStartDir must therefore run before OnFailure. Version, all, overwrite and preview switches
 * follow the action properties, and /noprompt is always added.
 */
using System;
using System.IO;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class GetAction : BaseAction
   {
      /// <summary>
      /// Set only when GetStartDir itself created _workingDir, and reset at the start of every
      /// GetStartDir call.
      /// </summary>
      bool _didCreateWorkingDir;
      string _workingDir;
      protected override string GetCommand()
      {
         return "get";
      }

      public override string GetStartDir()
      {
         _didCreateWorkingDir = false;

         _workingDir = base.GetStartDir();
         // A missing working directory is reported as an error and then created
         if (!Directory.Exists(_workingDir))
         {
            Context.SendLogMessage(string.Format("The workspace directory '{0}' did not exist, it has been created.", _workingDir), StatusType.Error);
            try
            {
               // If creation fails, the failure is logged but the path is still returned, and the
               // flag stays false so OnFailure leaves the path alone.
               Directory.CreateDirectory(_workingDir);
               _didCreateWorkingDir = true;
            }
            catch (Exception ex)
            {
               Context.SendLogMessage("Could not create workspace directory: " + ex.Message, StatusType.Fail);
            }
         }

         return _workingDir;
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         AddOptionalPathNames(commandLine);

         if (actionProperties.get_PropertyAsBoolean("versionLatest") == false)
         {
            AddVersionSelector(commandLine);
         }

         if (actionProperties.get_PropertyAsBoolean("All") == true)
         {
            commandLine.AddArgument("/all", null);
         }

         if (actionProperties.get_PropertyAsBoolean("Overwrite") == true)
         {
            commandLine.AddArgument("/overwrite", null);
         }

         if (actionProperties.get_PropertyAsBoolean("Pretend") == true)
         {
            commandLine.AddArgument("/preview", null);
         }

         AddRecursion(commandLine);

         // Prompt or no prompt, here we want NO prompt
         commandLine.AddArgument("/noprompt");
      }

      public override bool OnFailure(int iRes)
      {
         if (_didCreateWorkingDir)
         {
            // Remove the working directory that was created for this get, since nothing was retrieved into it
            try
            {
               Directory.Delete(_workingDir, true);
            }
            catch (Exception ex)
            {
               Context.SendLogMessage("Failed to delete the working directory: " + ex.Message, StatusType.Error);
            }
         }

         return base.OnFailure(iRes);
      }

   }
}
