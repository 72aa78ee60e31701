/*
 * Creates a Team Foundation workspace with "tf workspace /new", chooses the directory the command
 * starts in, and interprets its outcome. GetCommandArguments resets the already-exists flag and
 * stores the workspace name, template and server name in fields, so it must run before the result
 * callbacks that read them. OnStdErr sets that flag when a stderr line matches the already-exists
 * pattern. OnInterpretResult then reports exit code 100 as success if the flag is set and the
 * ignore property is checked. On other successes with no template, OnSuccess runs a second tf
 * process to unmap $/.
 */
using System;
using System.Diagnostics;
using System.IO;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using System.Text.RegularExpressions;
using Process = System.Diagnostics.Process;

namespace RentaRel.TeamFoundation.SourceControl
{
    public partial class CreateWorkspaceAction : BaseAction
    {
        static CreateWorkspaceAction()
        {
            // Matches stderr text such as "The workspace X already exists" in any letter case; at
            // least one character must come between "workspace " and "already".
            Workspace_Exists_Expression = new Regex("The\\sworkspace\\s.+already exists", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }


        protected override string GetCommand()
        {
            return "workspace";
        }


        /// <summary>
        /// Reads defaultWorkspacePath from the team source control options and expands it. The
        /// value is returned only when it is non-empty and the directory exists. Every other path
        /// logs a message and returns "", which is reported as using the current working directory.
        /// </summary>
        private string GetDefaultStartDir()
        {
            string workspace;

            try
            {
                IPropertyStore options = Context.GetOptionsObject("Version Control Systems", "Team Foundation Source Control").Properties;

                workspace = options.PropertyAsString["defaultWorkspacePath"];
                workspace = Context.ExpandExpression(workspace, true);

                if (String.IsNullOrEmpty(workspace))
                {   
                    Context.SendLogMessage("Using current working directory.", StatusType.stInformation);

                    return "";
                }

                Context.SendLogMessage("Default working directory is [" + workspace + "].", StatusType.stInformation);
            }

            catch (Exception exception)
            {
                Context.SendLogMessage("An error occured trying to set the workspace directory. Error [" + exception.Message + "]", StatusType.stWarning);
                Context.SendLogMessage("Using current working directory.", StatusType.stWarning);
                return "";
            }

            // The existence check sits outside the try, so a missing directory is logged as its
            // own warning rather than as an error.
            if (!Directory.Exists(workspace))
            {
                Context.SendLogMessage("The workspace directory [" + workspace + "] does not exist.", StatusType.stWarning);
                Context.SendLogMessage("Using current working directory.", StatusType.stWarning);
                return "";
            }

            Context.SendLogMessage("Workspace Directory: [" + workspace + "]", StatusType.stInformation);
            return workspace;
        }


        /// <summary>
        /// Precedence: the action's CurrentWorkingDir property, expanded, when it is set and
        /// exists. If the property is empty or its expansion fails, the option-based default is
        /// used.
        /// </summary>
        public override string GetStartDir()
        {
            string directory = Context.Properties.PropertyAsString["CurrentWorkingDir"];

            if (String.IsNullOrEmpty(directory))
                return GetDefaultStartDir();

            string expandedDir = "";
            if (!Context.TryExpandExpression("Working Directory", directory, false, out expandedDir))
            {
                Context.SendLogMessage("Unable to use the workspace directory [" + directory + "]. Attempting to use option setting.", StatusType.stWarning);
                return GetDefaultStartDir();
            }

            if (!Directory.Exists(expandedDir))
            {
                Context.SendLogMessage("The workspace directory [" + expandedDir + "] does not exist. Attempting to use option setting.", StatusType.stWarning);
                return base.GetStartDir();
            }

            Context.SendLogMessage("Working directory is [" + expandedDir + "].", StatusType.stInformation);
            return expandedDir;
        }


        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            // Resets the flag on every run, so that an already-exists message seen in an earlier
            // run cannot turn this run's exit code 100 into success.
            _seenWorkspaceExistsError = false;

            IPropertyStore properties = Context.Properties;

            commandLine.AddArgument("/new");
            commandLine.AddArgument("/noprompt");

            _workspace = properties.PropertyAsString["workspace"];
            // Name, owner, template, template owner and computer are all expanded before use. Any
            // failed expansion aborts argument building with an exception.
            if (!Context.TryExpandExpression("New Workspace Name", _workspace, true, out _workspace))
                throw new System.Exception();

            string owner = properties.PropertyAsString["workspaceowner"];
            if (!Context.TryExpandExpression("New Workspace Owner", owner, false, out owner))
                throw new System.Exception();

            _template = properties.PropertyAsString["WorkspaceTemplate"];
            if (!Context.TryExpandExpression("Template Workspace", _template, false, out _template))
                throw new System.Exception();

            string templateOwner = properties.PropertyAsString["TemplateOwner"];
            if (!Context.TryExpandExpression("Template Owner", templateOwner, false, out templateOwner))
                throw new System.Exception();

            // The template owner is appended only when a template is given. For example, template
            // "Build" with owner "svc" becomes /template "Build;svc".
            if (_template != null && _template != "")
            {
                if (templateOwner != null && templateOwner != "")
                {
                    _template += ';' + templateOwner;
                }
                commandLine.AddArgument("/template", _template, Quoting.Automatic);
            }

            string computername = properties.PropertyAsString["computername"];
            if (!Context.TryExpandExpression("Remote Computer", computername, false, out computername))
                throw new System.Exception();

            if (computername != null && computername != "")
            {
                commandLine.AddArgument("/computer", computername, Quoting.Automatic);
            }

            AddComment(commandLine);
            // The server name written here is kept in _servername and reused by the workfold
            // command in OnSuccess.
            AddServer(commandLine, out _servername);

            string permission = properties.PropertyAsString["Permission"];
            if(!String.IsNullOrEmpty(permission))
            {
                commandLine.AddArgument("/permission", permission);
            }
            
            // An owner suffix turns "MyWs" into "MyWs;svc". This suffixed value stays in
            // _workspace and is later passed to workfold as well.
            if (owner != null && owner != "")
            {
                _workspace += ';' + owner;
            }

            //names containing spaces are quoted
            if (_workspace.IndexOf(" ") > -1)
                _workspace = "\"" + _workspace + "\"";

            commandLine.AddArgument(_workspace);

            // A missing TFS2012AndUp option counts as false; /location is added only when that
            // option is present and true.
            IProperty tfs2012AndUpProperty = GetOptions().Properties["TFS2012AndUp"];
            if (tfs2012AndUpProperty != null && tfs2012AndUpProperty.AsBoolean)
            {
                string location = properties.PropertyAsString["Location"];
                commandLine.AddArgument("/location",location);
            }
        }


        public override bool OnSuccess(int Result)
        {
            // An existing workspace was not created by this run, so cleanup is skipped and success
            // is returned without calling the base handler.
            if (Result == 100 && _seenWorkspaceExistsError)
            {
                return true;
            }

            // The $/ unmap runs only when a workspace name is set and no template was given.
            if (_workspace != "")
            {
                if (_template == "" || _template == null)
                {
                    try
                    {
                        Context.SendLogMessage("Cleaning up default working folder...", StatusType.stInformation);

                        Process proc = new Process();
                        // Runs the same executable configured in the options, hidden.
                        // UseShellExecute must be false for the output redirection to work.
                        proc.StartInfo.FileName = GetExecutablePath(GetOptions().Properties);
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        proc.StartInfo.RedirectStandardError = true;
                        proc.StartInfo.RedirectStandardOutput = true;
                        proc.StartInfo.UseShellExecute = false;
                        proc.StartInfo.CreateNoWindow = true;

                        // workfold removes the $/ mapping created by the workspace command above
                        proc.StartInfo.Arguments = "workfold /unmap /workspace:" + _workspace + " /noprompt /server:" + _servername;

                        //add login and password here if they exist.
                        string credentials = GetCredentialsString();
                        // Login is added only when credentials are non-empty. The final arguments
                        // look like "workfold /unmap /workspace:MyWs;svc /noprompt
                        // /server:<server> /login:<credentials> $/".
                        if (credentials != "")
                        {
                            proc.StartInfo.Arguments += " /login:" + credentials;
                        }

                        proc.StartInfo.Arguments += " $/";

                        proc.Start();
                        // Waits for the process to end before reading ExitCode; stderr is read
                        // only when the exit code is nonzero.
                        proc.WaitForExit();

                        if (proc.ExitCode != 0)
                        {
                            Context.SendLogMessage("WARNING : Failed to delete default working folder mapping $/:", StatusType.stWarning);
                            Context.SendLogMessage(proc.StandardError.ReadToEnd(), StatusType.stWarning);
                        }
                        proc.Close();
                    }
                    catch (Exception exception)
                    {
                        // Cleanup failures are only logged as warnings; the result still comes
                        // from base.OnSuccess.
                        Context.SendLogMessage("WARNING : An error occured while trying to delete the default working folder mapping $/:", StatusType.stWarning);
                        Context.SendLogMessage(exception.Message, StatusType.stWarning);
                    }
                }
            }

            return base.OnSuccess(Result);
        }


        public override bool OnInterpretResult(int iRes)
        {
            IPropertyStore properties = Context.Properties;

            //override the result if a "workspace already exists" error occurs
            if(iRes == 100 && _seenWorkspaceExistsError)
            {
                // The workspace-exists error is forgiven only if the user checked the ignore
                // property; otherwise the base interpretation decides.
                if (properties.PropertyAsBoolean[Ignore_Workspace_Exists_Property])
                {
                    //report success if it was a "workspace already exists" error and that override is checked.
                    return true;
                }
            }

            return base.OnInterpretResult(iRes);
        }


        /// <summary>
        /// Parses through tf.exe error messages and assigns _seenWorkspaceExistsError to true if a "workspace already exists" message is sent
        /// </summary>
        /// <param name="Data"></param>
        public override void OnStdErr(string Data)
        {
            // Once set, the flag stays true until the next GetCommandArguments call resets it.
            if (Workspace_Exists_Expression.IsMatch(Data))
            {
                _seenWorkspaceExistsError = true;
            }

            // Every stderr chunk still goes to the base handler, whether or not it matched.
            base.OnStdErr(Data);
        }
    }
}
