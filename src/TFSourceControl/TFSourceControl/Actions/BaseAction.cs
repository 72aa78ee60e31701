/*
 * Supplies the shared machinery for actions that run the Team Foundation command-line client as an
 * external program. GetCommandLine writes the subcommand, a /login argument and the subclass's own
 * arguments, then caches the rendered text. When it has run before BeforeExecute, that method logs
 * the cached text with the password masked, clears it, and sets the process to run hidden with
 * redirected output and to be awaited to completion. Output lines arrive through OnOutput and are
 * routed to the log, and InterpretResult turns the exit code into OnSuccess or OnFailure. The
 * protected Add helpers translate action properties and tool options into individual switches for
 * subclasses.
 */
using System;
using System.Collections;
using System.IO;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public abstract partial class BaseAction : ExecuteProgramAction
    {
        protected BaseAction()
        {
            // Starts empty so that BeforeExecute skips logging unless GetCommandLine has rendered
            // a command line.
            _commandLineString = "";
        }


        public override bool BeforeExecute()
        {
            if (!string.IsNullOrEmpty(_commandLineString))
            {
                string cmd = _commandLineString;
                // do not log passwords
                if (cmd.IndexOf("/login:") > -1)
                {
                    //Find comma after pattern /login:"
                    int posComma = cmd.IndexOf(",", cmd.IndexOf("/login:"));
                    //Find quote after comma
                    int posQuote = cmd.IndexOf("\"", posComma + 2);
                    // The password lies between the comma after /login: and the next quote
                    // searched from two characters past that comma, which skips the quote that
                    // opens the password. Example: /login:"user","secret" keeps everything through
                    // the comma and becomes /login:"user",*PASSWORD* plus whatever followed the
                    // closing quote. If either position is missing, the whole logged text is
                    // replaced instead.
                    if (posComma == -1 || posQuote == -1)
                        cmd = "(An error occured : Could not disguise password)";
                    else
                        cmd = cmd.Substring(0, posComma + 1) + "*PASSWORD*" + cmd.Substring(posQuote + 1);
                }

                Context.SendLogMessage("Command line: " + cmd, StatusType.stInformation);
            }
            // Cleared after logging so that a later BeforeExecute on the same instance does not
            // log a stale line, and so the reference to the credential-bearing text is dropped.
            _commandLineString = null;

            // The client runs without a window, both output streams are captured so they can reach
            // OnOutput, and completion is awaited so that InterpretResult gets the exit code.
            HideWindow = true;
            RedirectStdErr = true;
            RedirectStdOut = true;
            WaitForCompletion = true;
            return true;
        }


        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            // Any exception is logged and turned into false; credential failures get their own
            // message. Only a fully built line is cached in _commandLineString.
            try
            {
                commandLine.AddArgument(GetCommand());
                // Set after the subcommand so that name/value arguments such as /login and
                // /version render as /name:value.
                commandLine.NameValueSeparator = ":";

                try
                {
                    AddCredentialArguments(commandLine);
                }
                catch (Exception exception)
                {
                    Context.SendLogMessage("Could not add username/password details : ", StatusType.stInformation);
                    Context.SendLogMessage(exception.Message, StatusType.stInformation);
                    return false;
                }

                GetCommandArguments(commandLine);
            }
            catch (Exception exception)
            {
                Context.SendLogMessage("An error occured generating the command line:", StatusType.stInformation);
                Context.SendLogMessage(exception.Message, StatusType.stInformation);
                return false;
            }
            _commandLineString = commandLine.ToString();
            return true;
        }


        /// <summary>
        /// Resolves the path from the shared tool options and logs it; exceptions from the overload
        /// propagate to the caller.
        /// </summary>
        public override string GetExecutablePath()
        {
            IPropertyStore options = GetOptions().Properties;
            string retval = GetExecutablePath(options);

            Context.SendLogMessage("Path to Executable: " + retval, StatusType.stInformation);
            return retval;
        }


        /// <summary>
        /// Resolution order is the ExecutablePath option first, then the folder of devenv.exe
        /// registered under App Paths, trying tf.exe and then h.exe there. An autodetected result,
        /// or null when neither file exists, is written back to ExecutablePath. A path that does
        /// not exist, or no path at all, throws.
        /// </summary>
        public string GetExecutablePath(IPropertyStore properties)
        {
            string retval = null;

            try
            {
                // A failing property read is treated the same as an unset value and falls through
                // to autodetection.
                retval = properties.PropertyAsString["ExecutablePath"];
            }
            catch
            {
                retval = null;
            }

            if (retval == null || retval == "")
            {
                using Microsoft.Win32.RegistryKey key =
                 Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                  "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\devenv.exe");

                if (key != null)
                {
                    // The key's default value is the full devenv.exe path; everything after its
                    // last backslash is replaced with the client's file name. Example:
                    // C:\VS\IDE\devenv.exe becomes C:\VS\IDE\tf.exe.
                    retval = (string)key.GetValue(null);
                    if (retval != null)
                    {
                        retval = retval.Substring(0, retval.LastIndexOf('\\') + 1) + "tf.exe";
                        if (!File.Exists(retval))
                        {
                            // retval now ends in tf.exe, so cutting at its last backslash again
                            // yields the same folder.
                            retval = retval.Substring(0, retval.LastIndexOf('\\') + 1) + "h.exe";
                            if (!File.Exists(retval))
                            {
                                retval = null;
                            }
                        }

                        properties.PropertyAsString["ExecutablePath"] = retval;
                    }
                }
            }

            // This also applies to a configured path, so a stale setting fails here rather than
            // when the process starts.
            if (!String.IsNullOrEmpty(retval) && !File.Exists(retval))
            {
                throw new Exception("The specified path: " + retval + " does not exist.");
            }

            if (!String.IsNullOrEmpty(retval))
            {
                return retval;
            }

            throw new Exception("The path to the Team Foundation executable has not been specified and cannot be autodetected.");
        }


        /// <summary>
        /// The action's customWorkspacePath wins when useCustomWorkspacePath is set; otherwise the
        /// tool's defaultWorkspacePath is used. Either value is expanded before use. On any error
        /// the method logs and returns an empty string instead of throwing.
        /// </summary>
        public override string GetStartDir()
        {
            string workspace;

            try
            {
                IPropertyStore options = Context.GetOptionsObject("Version Control Systems", "Team Foundation Source Control").Properties;
                IPropertyStore addinProperties = Context.Properties;

                if (addinProperties.PropertyAsBoolean["useCustomWorkspacePath"])
                {
                    workspace = addinProperties.PropertyAsString["customWorkspacePath"];
                }
                else
                {
                    workspace = options.PropertyAsString["defaultWorkspacePath"];
                }

                workspace = Context.ExpandExpression(workspace, true);
            }

            catch (Exception exception)
            {
                Context.SendLogMessage("An error occured trying to set the workspace directory.", StatusType.stInformation);
                Context.SendLogMessage(exception.Message, StatusType.stInformation);
                return "";
            }

            Context.SendLogMessage("Workspace Directory: " + workspace, StatusType.stInformation);
            return workspace;
        }


        /// <summary>
        /// InterpretResult ignores this return value and reports failure regardless; overrides can
        /// add logging or cleanup.
        /// </summary>
        public virtual bool OnFailure(int iRes)
        {
            Context.SendLogMessage("Failed!", StatusType.stInformation);
            return false;
        }


        /// <summary>
        /// OnInterpretResult decides success from the exit code. On success, OnSuccess's answer
        /// becomes the result; on failure, OnFailure runs and false is returned.
        /// </summary>
        public override bool InterpretResult(int resultCode)
        {
            bool result = OnInterpretResult(resultCode);

            if (result)
            {
                result = OnSuccess(resultCode);
                return result;
            }
            else
            {
                OnFailure(resultCode);
                return result;
            }
        }


        /// <summary>
        /// Exit code 0 is success and anything else is failure; CheckInAction overrides this to
        /// accept a run that found no changes.
        /// </summary>
        public virtual bool OnInterpretResult(int iRes)
        {
            return iRes == 0;
        }


        /// <summary>
        /// Output types other than stdout and stderr are ignored.
        /// </summary>
        public override void OnOutput(string output, OutputType type)
        {
            switch (type)
            {
                case OutputType.otStdOut:
                    OnStdOut(output);
                    break;
                case OutputType.otStdErr:
                    OnStdErr(output);
                    break;
            }
        }


        /// <summary>
        /// Every stderr line is logged as an error, even though only the exit code decides the
        /// result here.
        /// </summary>
        public virtual void OnStdErr(string Data)
        {
            Context.SendLogMessage("Error: " + Data, StatusType.stError);
        }


        public virtual void OnStdOut(string Data)
        {
            Context.SendLogMessage(Data, StatusType.stInformation);
        }


        public virtual bool OnSuccess(int iRes)
        {
            Context.SendLogMessage("Done.", StatusType.stSuccess);
            return true;
        }


        public override void Validate()
        {
            OnValidate();
        }


        /// <summary>
        /// Validation checks only that an executable path can be resolved, reading options through
        /// ValidateContext instead of Context. Because GetExecutablePath may write back an
        /// autodetected path, validation can update the stored option.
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


        protected IOptionsObject GetOptions()
        {
            return Context.GetOptionsObject("Version Control Systems", "Team Foundation Source Control");
        }


        /// <summary>
        /// Builds the /version value from the first set flag among versionDate, versionDateTime,
        /// versionChangeset, versionLabel and versionWorkspace, prefixing D, D, C, L or W; with
        /// none set, it uses T. Example: versionChangeset with ChangeSet expanding to 1234 gives
        /// /version:C1234.
        /// </summary>
        protected void AddVersionSelector(CommandLineBuilder CommandLine)
        {
            IPropertyStore properties = Context.Properties;
            string result;

            if (properties.PropertyAsBoolean["versionDate"])
            {
                // The date-only branch formats with the current culture's short date pattern.
                result = 'D' + Utils.DelphiDateTimeConvert(properties.PropertyAsDouble["Date"]).ToShortDateString();
            }
            else if (properties.PropertyAsBoolean["versionDateTime"])
            {
                double date = properties.PropertyAsDouble["Date"];
                // The Date and Time doubles are summed into one value before conversion. The
                // result is formatted with the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss), so the
                // time of day is kept.
                date += properties.PropertyAsDouble["Time"];

                result = 'D' + Utils.DelphiDateTimeConvert(date).ToString("s");
            }
            else if (properties.PropertyAsBoolean["versionChangeset"])
            {
                string Changeset = properties.PropertyAsString["ChangeSet"];
                // Convert.ToInt32 throws on non-numeric or overflowing text, which GetCommandLine
                // catches and logs.
                int changesetID = Convert.ToInt32(Context.ExpandExpression(Changeset, false));
                result = 'C' + changesetID.ToString();
            }
            else if (properties.PropertyAsBoolean["versionLabel"])
            {
                result = 'L' + properties.PropertyAsString["Label"];
            }
            else if (properties.PropertyAsBoolean["versionWorkspace"])
            {
                result = 'W' + properties.PropertyAsString["WorkspaceName"];
            }
            else
            {
                result = "T";
            }

            try
            {
                // The whole selector is expanded again, so expressions inside a label or workspace
                // name are resolved; a failure is rethrown with the selector text.
                result = Context.ExpandExpression(result, true);
            }
            catch (Exception exception)
            {
                throw new Exception("Could not expand selector argument : " + result + " " + exception.Message);
            }

            CommandLine.AddArgument("/version", result, Quoting.Automatic);
        }


        protected void AddOptionalPathNames(CommandLineBuilder CommandLine)
        {
            AddOptionalPathNames(CommandLine, ".");
        }


        /// <summary>
        /// With usePathNames set, at least one listed path is required; otherwise a single
        /// catch-all argument is added, "." by default.
        /// </summary>
        protected void AddOptionalPathNames(CommandLineBuilder CommandLine, string CatchAllWildcard)
        {
            if (Context.Properties.PropertyAsBoolean["usePathNames"])
            {
                AddDefinitePathNames(CommandLine);
            }
            else
            {
                CommandLine.AddArgument(CatchAllWildcard);
            }
        }


        protected void AddDefinitePathNames(CommandLineBuilder CommandLine)
        {
            string[] PathNames;
            ExtractPathNames(out PathNames);

            if (PathNames == null || PathNames.Length ==0)
            {
                throw new Exception("No pathnames were found.");
            }

            for (int i = 0; i < PathNames.Length; i++)
            {
                // Each path is wrapped in literal quotes so that a path containing spaces stays
                // one argument.
                CommandLine.AddArgument("\"" + PathNames[i] + "\"");
            }
        }


        protected void ExtractPathNames(out string[] result)
        {
            string pathString = null;

            if (!Context.TryExpandExpression("Pathnames", Context.Properties.PropertyAsString["Pathnames"], true, out pathString))
                throw new Exception("Paths could not be expanded.");

            // Paths may be separated by newlines or tabs. Trimming removes the \r left by CRLF
            // line ends, and blank entries are dropped, so an all-blank field yields an empty
            // array that AddDefinitePathNames rejects.
            string[] paths = pathString.Split('\n', '\t');
            //clear empty lines out

            ArrayList resultArray = new ArrayList();

            for (int i =0; i < paths.Length; i++)
            {
                paths[i] = paths[i].Trim(' ', '\r','\n', '\t');
                if (paths[i] != "")
                    resultArray.Add(paths[i]);
            }

            result = (string[]) resultArray.ToArray(typeof(string));
        }


        /// <summary>
        /// /recursive is always added in whole-tree mode; in path mode it follows recursePathNames.
        /// If reading usePathNames throws, the code falls back to recursePathNames.
        /// </summary>
        protected void AddRecursion(CommandLineBuilder commandLine)
        {
            IPropertyStore properties = Context.Properties;

            try
            {
                if (!properties.PropertyAsBoolean["usePathNames"])
                {
                    commandLine.AddArgument("/recursive");
                    return;
                }
            }
            catch
            {
                //sink
            }

            if (properties.PropertyAsBoolean["recursePathNames"])
                commandLine.AddArgument("/recursive");
        }


        protected void AddComment(CommandLineBuilder commandLine)
        {
            string comment = Context.ExpandExpression(Context.Properties.PropertyAsString["Comment"], true);

            if (String.IsNullOrEmpty(comment))
                return;

            // Newlines become spaces so that a multi-line comment is passed on one line, and
            // quoting is forced.
            comment = comment.Replace('\n', ' ');

            commandLine.AddArgument("/comment", comment, Quoting.Automatic | Quoting.Force);
        }


        protected void AddServer(CommandLineBuilder commandLine)
        {
            string serverName;
            AddServer(commandLine, out serverName);
        }


        /// <summary>
        /// No argument is added when serverName expands to empty. The TFS2012AndUp option, when
        /// present, selects /collection with forced quoting; otherwise the /s switch is used, and a
        /// missing option counts as false.
        /// </summary>
        protected void AddServer(CommandLineBuilder commandLine, out string serverName)
        {
            bool tfs2012AndUp = false;

            IPropertyStore options = GetOptions().Properties;

            serverName = ExpandProperty("serverName");

            if (String.IsNullOrEmpty(serverName))
                return;

            IProperty tfs2012AndUpProperty = options["TFS2012AndUp"];
            if (tfs2012AndUpProperty != null)
                tfs2012AndUp = tfs2012AndUpProperty.AsBoolean;

            if (tfs2012AndUp)
                commandLine.AddArgument("/collection", serverName, Quoting.Automatic | Quoting.Force);
            else
                commandLine.AddArgument("/s", serverName);
        }


        /// <summary>
        /// Check-out locking takes precedence over check-in; with neither set, /lock:none is passed
        /// explicitly.
        /// </summary>
        protected void AddLockingType(CommandLineBuilder CommandLine)
        {
            IPropertyStore properties = Context.Properties;

            if (properties.PropertyAsBoolean["LockCheckOut"])
            {
                CommandLine.AddArgument("/lock", "checkout");
            }
            else if (properties.PropertyAsBoolean["LockCheckIn"])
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
            IPropertyStore properties = Context.Properties;

            if (properties.PropertyAsBoolean["NoIgnore"])
            {
                CommandLine.AddArgument("/noignore");
            }
        }


        /// <summary>
        /// Passes the expanded shelveset name as a positional argument, with ;owner appended when
        /// useOwner is set and Owner is non-empty. Example: name Fix and owner dev give Fix;dev. A
        /// failing expansion throws, and an unreadable useOwner counts as false.
        /// </summary>
        protected void AddShelveSet(CommandLineBuilder CommandLine)
        {
            IPropertyStore properties = Context.Properties;

            string shelveSetName = properties.PropertyAsString["shelvesetname"];
            if (!Context.TryExpandExpression("Shelveset Name", shelveSetName, true, out shelveSetName))
                throw new Exception();

            bool hasShelveSetOwner = false;

            try
            {
                hasShelveSetOwner = properties.PropertyAsBoolean["useOwner"];
            }
            catch
            {
                //sink
            }

            if (hasShelveSetOwner)
            {
                string shelveSetOwner = properties.PropertyAsString["Owner"];
                if (shelveSetOwner != "")
                {
                    if (!Context.TryExpandExpression("Shelveset Owner", shelveSetOwner, true, out shelveSetOwner))
                        throw new Exception();

                    shelveSetName += ';' + shelveSetOwner;

                }
            }

            CommandLine.AddArgument(shelveSetName);

        }


        /// <summary>
        /// A label or scope containing a space is wrapped in quotes before they are joined as
        /// label@scope; without a scope, only the label is added. Example: label Build 1 and scope
        /// $/Proj give "Build 1"@$/Proj.
        /// </summary>
        protected void AddLabelName(CommandLineBuilder commandLine)
        {
            string labelname = ExpandProperty("labelname");

            string scope = "";
            if (Properties["labelscope"] != null)
                scope = ExpandProperty("labelscope");

            if (scope.IndexOf(" ", StringComparison.Ordinal) > -1)
                scope = "\"" + scope + "\"";

            if (labelname.IndexOf(" ", StringComparison.Ordinal) > -1)
                labelname = "\"" + labelname + "\"";


            if (!String.IsNullOrEmpty(scope))
                commandLine.AddArgument(labelname + '@' + scope, null, Quoting.Automatic);
            else
                commandLine.AddArgument(labelname, null, Quoting.Automatic);
        }


        /// <summary>
        /// Uses the action's Username and Token when UseCredentials is set, otherwise the tool
        /// defaults DefUsername and DefToken. The token is decrypted and both values are expanded.
        /// Returns an empty string when no username remains, so no /login argument is added.
        /// </summary>
        protected string GetCredentialsString()
        {
            IPropertyStore options = GetOptions().Properties;
            IPropertyStore properties = Context.Properties;

            string username;
            string password;

            if (properties.PropertyAsBoolean["UseCredentials"])
            {
                username = properties.PropertyAsString["Username"];
                password = Context.DecryptString(properties.PropertyAsString["Token"]);
            }
            else
            {
                username = options.PropertyAsString["DefUsername"];
                password = Context.DecryptString(options.PropertyAsString["DefToken"]);
            }

            try
            {
                username = Context.ExpandExpression(username, true);
            }
            catch (Exception exception)
            {
                throw new Exception("Could not expand username : " + exception.Message);
            }

            if (username != "" && username != null)
            {
                try
                {
                    if (username != "")
                    {
                        password = Context.ExpandExpression(password, true);
                    }
                }
                catch (Exception exception)
                {
                    throw new Exception("Could not expand password : " + exception.Message);
                }

                // Example: username u with password p returns "u","p", which
                // AddCredentialArguments passes as /login:"u","p", the form that BeforeExecute
                // masks.
                return '\"' + username + "\",\"" + password + '\"';
            }

            return "";
        }


        /// <summary>
        /// Called from GetCommandLine, where any exception from reading or expanding credentials
        /// makes building the command line fail.
        /// </summary>
        private void AddCredentialArguments(CommandLineBuilder CommandLine)
        {
            string completeLogin = GetCredentialsString();

            if (completeLogin != "")
                CommandLine.AddArgument("/login", completeLogin);
        }
    }
}
