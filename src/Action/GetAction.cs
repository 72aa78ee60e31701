/*
 * Builds a get command and manages the local working directory around it. GetStartDir takes the
 * base start directory, creates it when it is missing, and records that in _didCreateWorkingDir.
 * OnFailure uses that record to delete the directory again. A failed get therefore removes only a
 * folder this run created, and leaves a folder that already existed in place.
 */
using System;
using System.IO;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class GetAction : BaseAction
    {
        protected override string GetCommand()
        {
            return "get";
        }

        public override string GetStartDir()
        {
            // Cleared on each call so that a directory created by an earlier run is not deleted
            // when a later run fails.
            _didCreateWorkingDir = false;
            _workingDir = base.GetStartDir();
            if (!Directory.Exists(_workingDir))
            {
                // The warning is logged before the creation attempt, so it appears even when
                // creation then fails and an error message follows.
                Context.SendLogMessage(string.Format("The workspace directory '{0}' did not exist, it has been created.",_workingDir),StatusType.stWarning);
                try
                {
                    Directory.CreateDirectory(_workingDir);
                    _didCreateWorkingDir = true;
                }
                catch (Exception e)
                {
                    // A creation failure is logged but not thrown, and the missing path is still
                    // returned as the start directory.
                    Context.SendLogMessage("Could not create workspace directory: " + e.Message, StatusType.stError);
                }
            }
            return _workingDir;
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            var properties = Context.Properties;
            AddOptionalPathNames(commandLine);

            var getVersionLatest = properties.PropertyAsBoolean("versionLatest");

            //version
            if (!getVersionLatest)
            {
                // A version selector is added only when the latest version is not requested.
                AddVersionSelector(commandLine);
            }

            if (properties.PropertyAsBoolean("All"))
                commandLine.AddArgument("/all");

            if (properties.PropertyAsBoolean("Overwrite"))
                commandLine.AddArgument("/overwrite");

            if (properties.PropertyAsBoolean("Pretend"))
                commandLine.AddArgument("/preview");



            AddRecursion(commandLine);

            commandLine.AddArgument("/noprompt");
        }

        public override bool OnFailure(int iRes)
        {
            if (_didCreateWorkingDir)
            {
                try
                {
                    // The delete is recursive, so files fetched before the failure are removed
                    // together with the folder. Any error is logged only as a warning.
                    Directory.Delete(_workingDir, true);
                }
                catch (Exception e)
                {
                    Context.SendLogMessage("Failed to delete the working directory: " + e.Message, StatusType.stWarning);
                }
            }

            return base.OnFailure(iRes);
        }
    }
}
