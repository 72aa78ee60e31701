/*
 * Runs the client's checkin subcommand with comment, check-in notes, override reason, paths,
 * bypass and recursion arguments. Notes are reformatted and written to a temporary file passed as
 * /notes:@file, and that file is deleted when the result is interpreted. Every non-empty output
 * line on either stream is scanned for the client's no-changes messages. The flag is reset in
 * BeforeExecute and, unless failIfNoFilesToCheckIn is set, a detected no-changes run counts as
 * success whatever the exit code.
 */
using System;
using System.IO;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public partial class CheckInAction : BaseAction
    {
        protected override string GetCommand()
        {
            return "checkin";
        }


        /// <summary>
        /// Matching is by substring, so a message embedded in a longer line is still detected.
        /// </summary>
        private bool NoChanges(string Data)
        {
            bool retval = Data.Contains("There are no remaining changes to check in");
            if (!retval)
                retval = Data.Contains("There are no pending changes");

            // some status messages are returned in German, so these are checked as well
            if (!retval)
                retval = Data.Contains("Es sind keine ausstehenden Änderungen vorhanden, die mit den angegebenen Elementen übereinstimmen");
            if (!retval)
                retval = Data.Contains("Es wurden keine Dateien eingecheckt");

            return retval;
        }


        public override void OnStdOut(string Data)
        {
            //line could be multilined, so to be sure that we don't reset it to false we need this:
            if (!String.IsNullOrEmpty(Data))
            {
                bNoFilesToCheckIn |= NoChanges(Data);
                base.OnStdOut(Data);
            }
        }


        public override void OnStdErr(string Data)
        {
            //line could be multilined, so to be sure that we don't reset it to false we need this:
            if (!String.IsNullOrEmpty(Data))
            {
                bNoFilesToCheckIn |= NoChanges(Data);
                base.OnStdErr(Data);
            }
        }


        public override bool OnInterpretResult(int iRes)
        {
            // AFTER execution - clean up tmp file
            if (!String.IsNullOrEmpty(_tempNotesFilename) && File.Exists(_tempNotesFilename))
            {
                try
                {
                    // A failed deletion is only logged as a warning and does not affect the result
                    // below.
                    File.Delete(_tempNotesFilename);
                }
                catch
                {
                    Context.SendLogMessage("Could not delete temporary file containing check-in notes. Location: " + _tempNotesFilename, StatusType.stWarning);
                }
            }

            IPropertyStore properties = Context.Properties;

            //only check on return code if it's blank.
            if (bNoFilesToCheckIn && !properties.PropertyAsBoolean["failIfNoFilesToCheckIn"])
                return true;

            return base.OnInterpretResult(iRes);
        }


        public override bool BeforeExecute()
        {
            // Reset before each run so that a no-changes message from a previous execution of this
            // instance cannot mark the new run as successful.
            bNoFilesToCheckIn = false;

            return base.BeforeExecute();
        }


        /// <summary>
        /// Argument order is the comment, /noprompt, notes, an optional /override with newlines
        /// flattened, explicit paths when usePathNames is set, /bypass, and then recursion.
        /// </summary>
        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            IPropertyStore properties = Context.Properties;

            AddComment(commandLine);
            commandLine.AddArgument("/noprompt");

            AddNotesSection(commandLine);

            if (properties.PropertyAsBoolean["Override"])
            {
                string reason = Context.ExpandExpression(properties.PropertyAsString["OverrideReason"], true);
                reason = reason.Replace('\n', ' ');
                commandLine.AddArgument("/override", reason, Quoting.Automatic | Quoting.Force);
            }

            if (properties.PropertyAsBoolean["usePathNames"])
                AddDefinitePathNames(commandLine);

            if (properties.PropertyAsBoolean["Bypass"])
                commandLine.AddArgument("/bypass");

            AddRecursion(commandLine);

        }


        /// <summary>
        /// A line containing '=' starts a new Name=Value field. A line without one continues the
        /// previous field's value on a new line, and a continuation before any field throws. Double
        /// quotes become single quotes. Example: lines A=1, x and B=2 give A=1, newline, x; then
        /// CRLF and B=2;
        /// </summary>
        private void AddNotesSection(CommandLineBuilder CommandLine)
        {
            string notes;
            string finalNotes = string.Empty;

            try
            {
                notes = Context.ExpandExpression(Context.Properties.PropertyAsString["Notes"], true);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not expand Checkin Notes field : " + ex.Message);
            }
            if (String.IsNullOrEmpty(notes))
                return;

            // Splitting only on CRLF, with empty entries removed, skips blank lines; text that
            // uses bare LF line ends stays a single line.
            string[] lines = notes.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length == 0)
                return;

            string prevFieldName = null;
            string prevFieldValue = null;

            foreach (string line in lines)
            {
                if (line.Contains("="))
                {
                    //set the previous one in finalNotes;
                    if (!String.IsNullOrEmpty(prevFieldName))
                    {
                        finalNotes += String.Format("{0}={1};\r\n", prevFieldName, prevFieldValue);
                        prevFieldName = null;
                        prevFieldValue = null;
                    }
                    //split the name/value;
                    int pos = line.IndexOf("=");
                    // Only the first '=' splits the line, so a value may itself contain '='.
                    prevFieldName = line.Substring(0, pos).Replace('"', '\'');    // escape double-quotes
                    prevFieldValue = line.Substring(pos + 1).Replace('"', '\'');  // escape double-quotes
                }
                else
                {
                    if (String.IsNullOrEmpty(prevFieldName))
                        throw new Exception("Checkin Note is not in format FieldName=FieldValue : \"" + line + '"');

                    prevFieldValue += Environment.NewLine + line.Replace('"', '\'');  // escape double-quotes
                }
            }

            if (!String.IsNullOrEmpty(prevFieldName))
            {
                finalNotes += String.Format("{0}={1};", prevFieldName, prevFieldValue);
            }

            // the notes are written to a temp file so that special characters are not passed on the command line
            _tempNotesFilename = Path.GetTempFileName();
            using (var fileStream = new FileStream(_tempNotesFilename, FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    writer.Write(finalNotes);
                }
            }

            // "@FilePath" passes the notes file to the command
            CommandLine.AddArgument("/notes", string.Format("@{0}", _tempNotesFilename), Quoting.Automatic);
        }
    }
}
