/*
 * Builds, runs and reports on a command-line version-control tool invocation for a host that
 * drives custom actions. GetCommandLine writes the subcommand from GetCommand, then a /login
 * credential pair, then the subclass's arguments from GetCommandArguments, and stores the
 * resulting text. BeforeExecute logs that stored text with the password masked, clears it, and
 * sets the process to run hidden with redirected output and a wait for exit. Output lines reach
 * OnStdOut or OnStdErr through OnOutput, and InterpretResult routes the exit code through
 * OnInterpretResult to OnSuccess or OnFailure. The protected helpers read context properties and
 * the shared options object to append single switches.
 */
namespace RentaRel.TeamFoundation.SourceControl
{
    using System;
    using System.IO;

    using CustomActionApi;
    using CustomActionApi.Interop;

    using Microsoft.Win32;

    public abstract class BaseAction : ExecuteProgramAction
    {
        /// <summary>
        /// Subcommand placed first on the command line, ahead of the credentials and every other
        /// argument.
        /// </summary>
        protected abstract string GetCommand();

        /// <summary>
        /// Appends the subclass's own switches; it runs after the credentials and the ':' separator
        /// are in place, and any exception it throws makes GetCommandLine return false.
        /// </summary>
        protected abstract void GetCommandArguments(CommandLineBuilder commandLine);

        /// <summary>
        /// Holds the full command line from the last successful GetCommandLine until BeforeExecute
        /// logs it; empty or null means there is nothing to log.
        /// </summary>
        private string _commandLineString = "";

        #region IProgramAction Members
        /// <summary>
        /// Logs the stored command line, then configures the process; it returns true in every
        /// case, so a masking problem only changes the log text.
        /// </summary>
        public override bool BeforeExecute()
        {
            if (!string.IsNullOrEmpty(_commandLineString))
            {
                string sLogMessage = _commandLineString;
                // Disguise password...
                if (sLogMessage.IndexOf("/login:") > -1)
                {
                    // The comma searched for is the one after the quoted username, since
                    // GetCredentialsString emits "user","pw"; searching from firstComma + 2 skips
                    // the password's opening quote and lands on its closing quote.
                    int firstComma = sLogMessage.IndexOf(",", sLogMessage.IndexOf("/login:"));
                    int secondQuote = sLogMessage.IndexOf("\"", firstComma + 2);
                    if ((firstComma == -1) || (secondQuote == -1))
                    {
                        // Either delimiter is missing, so the whole line is replaced rather than
                        // logging text that may still hold the password.
                        sLogMessage = "(An error occured : Could not disguise password)";
                    }
                    else
                    {
                        // Keeps everything up to and including the comma and everything after the
                        // closing quote, e.g. checkin /login:"u","p1" /noprompt becomes checkin
                        // /login:"u",*PASSWORD* /noprompt.
                        sLogMessage = sLogMessage.Substring(0, firstComma + 1) + "*PASSWORD*" +
                                      sLogMessage.Substring(secondQuote + 1);
                    }
                }

                Context.SendLogMessage("Command line: " + sLogMessage);
            }

            // Clearing the text means a later BeforeExecute logs nothing until GetCommandLine
            // stores a new line.
            _commandLineString = null;

            HideWindow = true;
            RedirectStdErr = true;
            RedirectStdOut = true;
            WaitForCompletion = true;

            return true;
        }

        /// <summary>
        /// Returns false, after logging the reason, when any argument cannot be built; the text is
        /// stored only on success, so a failed build leaves the previous value in place.
        /// </summary>
        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            try
            {
                commandLine.AddArgument(GetCommand());

                // Set after the subcommand and before the named switches, so they are written as
                // name:value, which is the /login: form the masking in BeforeExecute looks for.
                commandLine.NameValueSeparator = ":";

                try
                {
                    // Credential errors get their own catch so the log names the username/password
                    // step instead of the generic message.
                    AddCredentialArguments(commandLine);
                }
                catch (Exception ex)
                {
                    Context.SendLogMessage("Could not add username/password details : ");
                    Context.SendLogMessage(ex.Message);
                    return false;
                }

                GetCommandArguments(commandLine);
            }
            catch (Exception ex)
            {
                Context.SendLogMessage("An error occured generating the command line:");
                Context.SendLogMessage(ex.Message);
                return false;
            }

            _commandLineString = commandLine.ToString();
            return true;
        }

        /// <summary>
        /// Reads the shared options object, resolves the path and logs it; the overload below
        /// throws when no usable path exists.
        /// </summary>
        public override string GetExecutablePath()
        {
            IPropertyStore options = GetOptions().Properties;
            string path = GetExecutablePath(options);
            Context.SendLogMessage("Path to Executable: " + path);
            return path;
        }

        /// <summary>
        /// Resolves the tool path from the ExecutablePath option, falling back to a registry
        /// lookup; it never returns null or empty and throws instead.
        /// </summary>
        public string GetExecutablePath(IPropertyStore properties)
        {
            string path = null;
            try
            {
                // A missing or unreadable property counts as unset and triggers the registry
                // fallback.
                path = properties.PropertyAsString["ExecutablePath"];
            }
            catch
            {
                path = null;
            }

            if ((path == null) || (path == ""))
            {
                using RegistryKey key =
                    Registry.LocalMachine.OpenSubKey(
                        "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\devenv.exe");
                if (key != null)
                {
                    // The default value of the App Paths key is the full path of devenv.exe; the
                    // tool is looked for in that same folder.
                    path = (string) key.GetValue(null);
                    if (path != null)
                    {
                        // Swaps the file name for tf.exe, e.g. C:\A\devenv.exe becomes
                        // C:\A\tf.exe; with no backslash, LastIndexOf gives -1 and only the bare
                        // file name remains.
                        path = path.Substring(0, path.LastIndexOf('\\') + 1) + "tf.exe";
                        if (!File.Exists(path))
                        {
                            // Second candidate in the same folder: the tf.exe path is cut at its
                            // last backslash and h.exe appended.
                            path = path.Substring(0, path.LastIndexOf('\\') + 1) + "h.exe";
                            if (!File.Exists(path))
                            {
                                path = null;
                            }
                        }
                        // Writes the result back into the options, including null when neither
                        // file exists, so a found path is read directly next time.
                        properties.PropertyAsString["ExecutablePath"] = path;
                    }
                }
            }

            // Check the file exists.
            if (!string.IsNullOrEmpty(path) && !File.Exists(path))
            {
                // Reached only for a configured path that is missing on disk; detected paths were
                // already checked with File.Exists.
                throw new Exception("The specified path: " + path + " does not exist.");
            }

            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }

            // Neither the option nor the registry produced a path.
            throw new Exception("The path to the Team Foundation executable has not been specified and cannot be autodetected.");
        }

        /// <summary>
        /// Working directory: the action's custom path when useCustomWorkspacePath is set,
        /// otherwise the default from options, with expressions expanded; any failure is logged and
        /// yields an empty string.
        /// </summary>
        public override string GetStartDir()
        {
            string workspacePath;
            try
            {
                IOptionsObject options =
                    Context.GetOptionsObject("Version Control Systems", "Team Foundation Source Control");
                var optionsProperties = options.Properties;
                var contextProperties = Context.Properties;

                if (contextProperties.PropertyAsBoolean["useCustomWorkspacePath"])
                {
                    workspacePath = contextProperties.PropertyAsString["customWorkspacePath"];
                }
                else
                {
                    workspacePath = optionsProperties.PropertyAsString["defaultWorkspacePath"];
                }

                workspacePath = Context.ExpandExpression(workspacePath, true);
            }
            catch (Exception ex)
            {
                Context.SendLogMessage("An error occured trying to set the workspace directory.");
                Context.SendLogMessage(ex.Message);
                return "";
            }

            Context.SendLogMessage("Workspace Directory: " + workspacePath);
            return workspacePath;
        }

        /// <summary>
        /// Called from InterpretResult with a return value that is ignored, so an override cannot
        /// turn a failure into success.
        /// </summary>
        public virtual bool OnFailure(int res)
        {
            Context.SendLogMessage("Failed!");
            return false;
        }

        /// <summary>
        /// OnInterpretResult decides pass or fail from the exit code; on pass, OnSuccess may still
        /// veto with false, and on fail the result stays false.
        /// </summary>
        public override bool InterpretResult(int resultCode)
        {
            bool result = OnInterpretResult(resultCode);
            if (result)
            {
                result = OnSuccess(resultCode);
            }
            else
            {
                OnFailure(resultCode);
            }

            return result;
        }

        /// <summary>
        /// Default rule: only exit code 0 counts as success.
        /// </summary>
        public virtual bool OnInterpretResult(int res)
        {
            return res == 0;
        }

        /// <summary>
        /// Output of any type other than Stdout or Stderr is dropped.
        /// </summary>
        public override void OnOutput(string output, OutputType type)
        {
            switch (type)
            {
                case OutputType.Stdout:
                    OnStdOut(output);
                    break;
                case OutputType.Stderr:
                    OnStdErr(output);
                    break;
            }
        }

        public virtual void OnStdErr(string data)
        {
            Context.SendLogMessage("Error: " + data, StatusType.Fail);
        }

        public virtual void OnStdOut(string data)
        {
            Context.SendLogMessage(data);
        }

        public virtual bool OnSuccess(int res)
        {
            Context.SendLogMessage("Done.", StatusType.Success);
            return true;
        }

        public override void Validate()
        {
            OnValidate();
        }

        /// <summary>
        /// Runs the same path resolution used at execution time against the options from
        /// ValidateContext; a throw becomes a validation error. Validate ignores the return value.
        /// </summary>
        public bool OnValidate()
        {
            IPropertyStore options = ValidateContext.GetOptionsObject("Version Control Systems", "Team Foundation Source Control").Properties;
            try
            {
                GetExecutablePath(options);
            }
            catch
            {
                SendValidationError("Executable Path", "The executable path could not be found. Please go to Tools->Options->Version Control Systems.");
                return false;
            }
            return true;
        }
        #endregion

        protected IOptionsObject GetOptions()
        {
            return Context.GetOptionsObject("Version Control Systems", "Team Foundation Source Control");
        }

        #region Commandline Helpers

        /// <summary>
        /// Appends /version with a selector letter plus value; the first set flag wins in the order
        /// date, date-time, changeset, label, workspace, and T is used when none is set.
        /// </summary>
        protected void AddVersionSelector(CommandLineBuilder CommandLine)
        {
            IPropertyStore contextProperties = Context.Properties;
            string versionSelector;

            if (contextProperties.PropertyAsBoolean["versionDate"])
            {
                versionSelector = "D";
                // Date only, formatted with the current culture's short date pattern.
                var timestamp = Utils.DelphiDateTimeConvert(contextProperties.PropertyAsDouble["Date"]);
                versionSelector += timestamp.ToShortDateString();
            }
            else if (contextProperties.PropertyAsBoolean["versionDateTime"])
            {
                versionSelector = "D";
                var delphiDateTime = contextProperties.PropertyAsDouble["Date"];
                // Adding the time value to the date value before converting gives a single
                // date-time, written in the sortable yyyy-MM-ddTHH:mm:ss form.
                delphiDateTime += contextProperties.PropertyAsDouble["Time"];
                var datetime = Utils.DelphiDateTimeConvert(delphiDateTime);
                versionSelector += datetime.ToString("s");
            }
            else if (contextProperties.PropertyAsBoolean["versionChangeset"])
            {
                string changeSetString = contextProperties.PropertyAsString["ChangeSet"];
                changeSetString = Context.ExpandExpression(changeSetString, false);

                // The expanded changeset must parse as an integer, e.g. "42" gives C42;
                // non-numeric text throws and fails the command-line build.
                int changeSet = Convert.ToInt32(changeSetString);
                versionSelector = "C" + changeSet.ToString();
            }
            else if (contextProperties.PropertyAsBoolean["versionLabel"])
            {
                versionSelector = "L" + contextProperties.PropertyAsString["Label"];
            }
            else if (contextProperties.PropertyAsBoolean["versionWorkspace"])
            {
                versionSelector = "W" + contextProperties.PropertyAsString["WorkspaceName"];
            }
            else
            {
                versionSelector = "T";
            }

            try
            {
                // The whole selector is expanded again, so label and workspace names may contain
                // expressions; failures are rethrown with the selector text added.
                versionSelector = Context.ExpandExpression(versionSelector, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not expand selector argument : " + versionSelector + " " + ex.Message);
            }
            CommandLine.AddArgument("/version", versionSelector, Quoting.Argument);
        }

        protected void AddOptionalPathNames(CommandLineBuilder commandLine)
        {
            AddOptionalPathNames(commandLine, ".");
        }

        /// <summary>
        /// With usePathNames unset, only the wildcard is added (. by default), so the command
        /// covers the working directory.
        /// </summary>
        protected void AddOptionalPathNames(CommandLineBuilder commandLine, string catchAllWildcard)
        {
            if (Context.Properties.PropertyAsBoolean["usePathNames"])
            {
                AddDefinitePathNames(commandLine);
            }
            else
            {
                commandLine.AddArgument(catchAllWildcard);
            }
        }

        /// <summary>
        /// Throws when the expanded Pathnames list is empty; each path is wrapped in double quotes
        /// by hand.
        /// </summary>
        protected void AddDefinitePathNames(CommandLineBuilder commandLine)
        {
            string[] pathnames;

            ExtractPathNames(out pathnames);

            if ((pathnames == null) || (pathnames.Length == 0))
            {
                throw new Exception("No pathnames were found.");
            }

            for (int i = 0; i < pathnames.Length; i++)
            {
                commandLine.AddArgument("\"" + pathnames[i] + "\"");
            }
        }

        /// <summary>
        /// Splits the expanded Pathnames text on line feeds and tabs, trims spaces and CR/LF/tab,
        /// and drops blanks, e.g. "a\r\n\tb\n" gives ["a", "b"].
        /// </summary>
        protected void ExtractPathNames(out string[] result)
        {
            string expandedPathNames = null;
            string[] pathnames;
            System.Collections.ArrayList pathList = new System.Collections.ArrayList();

            if (
                !Context.TryExpandExpression("Pathnames", Context.Properties.PropertyAsString["Pathnames"], true,
                                              ref expandedPathNames))
            {
                // A failed expansion throws, which GetCommandLine turns into a false result.
                throw new Exception("Paths could not be expanded.");
            }

            pathnames = expandedPathNames.Split(new char[] {'\n', '\t'});

            for (int i = 0; i < pathnames.Length; i++)
            {
                pathnames[i] = pathnames[i].Trim(new char[] {' ', '\r', '\n', '\t'});
                if (pathnames[i] != "")
                {
                    pathList.Add(pathnames[i]);
                }
            }

            result = (string[]) pathList.ToArray(typeof (string));
        }

        /// <summary>
        /// Without path names the command always recurses; a missing usePathNames property is
        /// swallowed and falls through to the recursePathNames check.
        /// </summary>
        protected void AddRecursion(CommandLineBuilder commandLine)
        {
            IPropertyStore contextProperties = Context.Properties;
            try
            {
                // When CheckOut doesn't have this property.
                if (!contextProperties.PropertyAsBoolean["usePathNames"])
                {
                    commandLine.AddArgument("/recursive");
                    return;
                }
            }
            catch
            {
            }


            // When pathnames are specified, only recurse into them when the recurse option is checked.
            if (contextProperties.PropertyAsBoolean["recursePathNames"])
            {
                // Path names are in use (or the flag was unreadable) and recursion was requested.
                commandLine.AddArgument("/recursive");
            }
        }

        /// <summary>
        /// Adds /comment only when the expanded text is non-empty.
        /// </summary>
        protected void AddComment(CommandLineBuilder commandLine)
        {
            var comment = Context.Properties.PropertyAsString["Comment"];
            comment = Context.ExpandExpression(comment, true);

            if (string.IsNullOrEmpty(comment))
            {
                return;
            }

            // Line feeds become spaces so the comment stays on a single command line.
            comment = comment.Replace('\n', ' ');
            commandLine.AddArgument("/comment", comment, Quoting.ArgumentCompositeCRT);
        }

        protected void AddServer(CommandLineBuilder commandLine)
        {
            string server;
            AddServer(commandLine, out server);
        }

        /// <summary>
        /// serverName receives the value ExpandProperty returns for serverName; when it is empty no
        /// argument is added.
        /// </summary>
        protected void AddServer(CommandLineBuilder commandLine, out string serverName)
        {
            bool isTFS2012 = false;
            IPropertyStore optionsProperties = GetOptions().Properties;

            serverName = ExpandProperty("serverName");

            if (string.IsNullOrEmpty(serverName))
            {
                return;
            }

            // A missing TFS2012AndUp option leaves the flag false, giving the /s:server form; true
            // selects /collection with composite quoting.
            var tfs2012prop = optionsProperties.PropertiesByName["TFS2012AndUp"];

            if (tfs2012prop != null)
            {
                isTFS2012 = tfs2012prop.AsBoolean;
            }

            if (isTFS2012)
            {
                commandLine.AddArgument("/collection", serverName, Quoting.ArgumentCompositeCRT);
            }
            else
            {
                commandLine.AddArgument("/s", serverName);
            }
        }

        /// <summary>
        /// LockCheckOut takes precedence over LockCheckIn; /lock:none is always written when
        /// neither is set.
        /// </summary>
        protected void AddLockingType(CommandLineBuilder CommandLine)
        {
            IPropertyStore contextProperties = Context.Properties;
            if (contextProperties.PropertyAsBoolean["LockCheckOut"])
            {
                CommandLine.AddArgument("/lock", "checkout");
            }
            else if (contextProperties.PropertyAsBoolean["LockCheckIn"])
            {
                CommandLine.AddArgument("/lock", "checkin");
            }
            else
            {
                CommandLine.AddArgument("/lock", "none");
            }
        }

        protected void AddNoIgnore(CommandLineBuilder CommandLine)
        {
            if (Context.Properties.PropertyAsBoolean["NoIgnore"])
            {
                CommandLine.AddArgument("/noignore");
            }
        }

        /// <summary>
        /// Adds the expanded shelveset name as a positional argument, with ";owner" appended when
        /// useOwner is set and Owner is non-empty, e.g. name s1 and owner o1 give s1;o1.
        /// </summary>
        protected void AddShelveSet(CommandLineBuilder CommandLine)
        {
            IPropertyStore contextProperties = Context.Properties;
            string name = contextProperties.PropertyAsString["shelvesetname"];

            if (!Context.TryExpandExpression("Shelveset Name", name, true, ref name))
            {
                throw new Exception();
            }

            bool useOwner = false;
            try
            {
                // A missing useOwner property is treated as false.
                useOwner = contextProperties.PropertyAsBoolean["useOwner"];
            }
            catch { }
            if (useOwner)
            {
                string owner = contextProperties.PropertyAsString["Owner"];
                if (owner != "")
                {
                    if (!Context.TryExpandExpression("Shelveset Owner", owner, true, ref owner))
                    {
                        throw new Exception();
                    }
                    name += ";" + owner;
                }
            }

            CommandLine.AddArgument(name);
        }

        protected void AddLabelName(CommandLineBuilder commandLine)
        {
            string labelname = ExpandProperty("labelname");
            string labelscope = "";

            // Label Scope is an optional property
            if (Properties.PropertiesByName["labelscope"] != null)
            {
                labelscope = ExpandProperty("labelscope");
            }

            // Name and scope are quoted separately when they contain a space, then joined with @,
            // e.g. label "a b" and scope x give "a b"@x.
            if (labelscope.IndexOf(" ", StringComparison.Ordinal) > -1)
            {
                labelscope = "\"" + labelscope + "\"";

            }

            if (labelname.IndexOf(" ", StringComparison.Ordinal) > -1)
            {
                labelname = "\"" + labelname + "\"";
            }

            if (!string.IsNullOrEmpty(labelscope))
            {
                commandLine.AddArgument(labelname + "@" + labelscope, quoting: Quoting.Argument);
            }
            else
            {
                commandLine.AddArgument(labelname, quoting: Quoting.Argument);
            }

        }

        /// <summary>
        /// Returns "user","pw" with both values expanded, or an empty string when the expanded
        /// username is empty; the action's own credentials replace the defaults from options when
        /// UseCredentials is set.
        /// </summary>
        protected string GetCredentialsString()
        {
            IPropertyStore optionProperties = GetOptions().Properties;
            IPropertyStore contextProperties = Context.Properties;

            string username;
            string pw;

            if (contextProperties.PropertyAsBoolean["UseCredentials"])
            {
                username = contextProperties.PropertyAsString["Username"];
                pw = contextProperties.PropertyAsString["Token"];
            }
            else
            {
                username = optionProperties.PropertyAsString["DefUsername"];
                pw = optionProperties.PropertyAsString["DefToken"];
            }

            try
            {
                username = Context.ExpandExpression(username, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not expand username : " + ex.Message);
            }


            // The password is expanded only when a username exists, so an empty username never
            // evaluates the password expression.
            if (username != "" && username != null)
            {
                try
                {
                    if (username != "")
                    {
                            pw = Context.ExpandExpression(pw, true);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not expand password : " + ex.Message);
                }


                // This comma-and-quote layout is exactly what BeforeExecute's masking searches
                // for.
                return ("\"" + username + "\",\"" + pw + "\"");
            }
            return "";
        }

        /// <summary>
        /// Skips /login entirely when GetCredentialsString returns an empty string.
        /// </summary>
        private void AddCredentialArguments(CommandLineBuilder CommandLine)
        {
            string credentials = GetCredentialsString();
            if (credentials != "")
            {
                CommandLine.AddArgument("/login", credentials);
            }
        }

        #endregion
    }
}
