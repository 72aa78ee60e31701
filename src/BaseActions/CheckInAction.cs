/*
 * Builds and runs a checkin command, adding comment, notes, policy override, path and recursion
 * switches through the BaseAction helpers. Check-in notes are parsed from FieldName=FieldValue
 * lines into a temporary file passed as /notes:@file, which OnInterpretResult deletes after the
 * run. Every output line is scanned for known English and German "nothing to check in" messages;
 * BeforeExecute resets that flag for each run. A run that finds nothing to check in counts as
 * success unless failIfNoFilesToCheckIn is set.
 */
namespace RentaRel.TeamFoundation.SourceControl
{
    using System.IO;

    using CustomActionApi;
    using CustomActionApi.Interop;

    public class CheckInAction : BaseAction
    {
        /// <summary>
        /// Sticky for one run: set once any output line matches a no-changes message and cleared
        /// only in BeforeExecute.
        /// </summary>
        private bool bNoFilesToCheckIn;
        /// <summary>
        /// Set by AddNotesSection when notes exist; OnInterpretResult deletes the file only if it
        /// is still on disk.
        /// </summary>
        private string _tempNotesFilename;

        protected override string GetCommand()
        {
            return "checkin";
        }

        /// <summary>
        /// Plain substring tests against known messages; the first match ends the checks.
        /// </summary>
        private bool NoChanges(string Data)
        {
            // en
            bool result = Data.Contains("There are no remaining changes to check in");
            if (!result)
            {
                // en, de
                result = Data.Contains("There are no pending changes");
            }
            if (!result)
            {
                // de
                result = Data.Contains("Es sind keine ausstehenden Änderungen vorhanden, die mit den angegebenen Elementen übereinstimmen");
            }
            if (!result)
            {
                // de
                result = Data.Contains("Es wurden keine Dateien eingecheckt");
            }

            return result;
        }

        public override void OnStdOut(string Data)
        {
            // Empty lines are neither scanned nor logged.
            if (!string.IsNullOrEmpty(Data))
            {
                bNoFilesToCheckIn = bNoFilesToCheckIn || NoChanges(Data);
                base.OnStdOut(Data);
            }
        }

        public override void OnStdErr(string Data)
        {
            if (!string.IsNullOrEmpty(Data))
            {
                bNoFilesToCheckIn = bNoFilesToCheckIn || NoChanges(Data);
                base.OnStdErr(Data);
            }
        }

        /// <summary>
        /// Deletes the notes file before deciding the result, so cleanup happens on success and
        /// failure alike; a failed delete is only a warning.
        /// </summary>
        public override bool OnInterpretResult(int iRes)
        {
            // Cleanup temp checkin notes file if a reference to it exists.
            if (!string.IsNullOrEmpty(_tempNotesFilename) && File.Exists(_tempNotesFilename))
            {
                try
                {
                    File.Delete(_tempNotesFilename);
                }
                catch
                {
                    Context.SendLogMessage("Could not delete temporary file containing check-in notes. Location: " + _tempNotesFilename, StatusType.Warning);
                }
            }

            IPropertyStore properties = Context.Properties;
            // With nothing to check in and the option off, any exit code is accepted as success.
            if (bNoFilesToCheckIn && !properties.PropertyAsBoolean["failIfNoFilesToCheckIn"])
                return true;
            else
                return base.OnInterpretResult(iRes);
        }

        public override bool BeforeExecute()
        {
            bNoFilesToCheckIn = false;
            return base.BeforeExecute();
        }

        /// <summary>
        /// Order of switches: comment, /noprompt, notes, override, path names, bypass, recursion;
        /// without usePathNames no paths are added and AddRecursion adds /recursive.
        /// </summary>
        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            var contextProperties = Context.Properties;

            AddComment(commandLine);

            commandLine.AddArgument("/noprompt");



            // Throws Exception if Expression to expand is invalid.
            AddNotesSection(commandLine);

            if (contextProperties.PropertyAsBoolean["Override"])
            {
                var overrideReason = Context.ExpandExpression(contextProperties.PropertyAsString["OverrideReason"], true);
                // Line feeds become spaces, matching how AddComment flattens text.
                overrideReason = overrideReason.Replace('\n', ' ');
                commandLine.AddArgument("/override", overrideReason, Quoting.ArgumentCompositeCRT);
            }

            if (contextProperties.PropertyAsBoolean["usePathNames"])
            {
                AddDefinitePathNames(commandLine);
            }

            if (contextProperties.PropertyAsBoolean["Bypass"])
            {
                commandLine.AddArgument("/bypass");
            }

            AddRecursion(commandLine);
        }

        /// <summary>
        /// A line containing = starts a new field, split at the first =; lines without = continue
        /// the previous value; double quotes become single quotes. E.g. "A=1\r\nB=2\r\nmore" writes
        /// "A=1;\r\nB=2" + newline + "more;".
        /// </summary>
        private void AddNotesSection(CommandLineBuilder CommandLine)
        {
            var contextProperties = Context.Properties;

            string notesFileText = string.Empty;
            string notesText;
            try
            {
                notesText = contextProperties.PropertyAsString["Notes"];
                notesText = Context.ExpandExpression(notesText, true);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Could not expand Checkin Notes field : " + ex.Message);
            }

            if (string.IsNullOrEmpty(notesText))
                return;

            // Only CRLF separates lines, and empty lines are dropped.
            var notes = notesText.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            if (notes.Length == 0)
                return;

            string fieldName = null;
            string fieldValue = null;

            foreach (var note in notes)
            {
                if (note.Contains("="))
                {
                    if (!string.IsNullOrEmpty(fieldName))
                    {
                        // The previous field is finished before the new one replaces it.
                        notesFileText += string.Format("{0}={1};\r\n", fieldName, fieldValue);
                        fieldName = null;
                        fieldValue = null;
                    }

                    var separator = note.IndexOf("=");
                    fieldName = note.Substring(0, separator).Replace("\"", "'");
                    fieldValue = note.Substring(separator + 1).Replace("\"", "'");
                }
                else
                {
                    // Handle continuations of a note more the one line
                    if (string.IsNullOrEmpty(fieldName))
                    {
                        // A continuation line before any FieldName=FieldValue line has no field to
                        // join and fails the command-line build.
                        throw new System.Exception("Checkin Note is not in format FieldName=FieldValue : \"" + note + "\"");
                    }

                    fieldValue += System.Environment.NewLine + note.Replace("\"", "'");
                }
            }

            if (!string.IsNullOrEmpty(fieldName))
            {
                // The last field gets ";" with no trailing line break.
                notesFileText += string.Format("{0}={1};", fieldName, fieldValue);
            }

            // Create temp file containing the notes
            _tempNotesFilename = Path.GetTempFileName();
            // FileMode.Create overwrites the empty file GetTempFileName made; the writer is
            // disposed before the argument is added, so the text is flushed.
            using (FileStream stream = new FileStream(_tempNotesFilename, FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(notesFileText);
                }
            }

            // Enclose filename inquotes if it contains spaces.
            CommandLine.AddArgument("/notes", string.Format("@{0}", _tempNotesFilename), Quoting.Argument);
        }
    }
}
