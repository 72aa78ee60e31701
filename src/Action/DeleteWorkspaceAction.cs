/*
 * Builds the arguments for a workspace delete command and decides whether a failed run still
 * counts as success. GetCommandArguments clears the not-found flag, OnStdErr sets it when error
 * output contains the no-workspace error code, and OnInterpretResult reads it along with the exit
 * code. The calls must run in that order (arguments, then error output, then result) for the flag
 * to describe the current run.
 */
using System;
using RentaRel.CustomActionApi;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class DeleteWorkspaceAction : BaseAction
    {
        
        protected override string GetCommand()
        {
           
            return "workspace";
        }

        public override string GetStartDir()
        {
           
            return "";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            // Reset here so that a flag left over from an earlier run on this instance cannot turn
            // a later exit code 100 into success.
            _seenWorkspaceNotFoundError = false;
            var properties = Context.Properties;
            commandLine.AddArgument("/delete");
            commandLine.AddArgument("/noprompt");            
            var workspace = properties.PropertyAsString("workspace");
            // A failed expansion of the name or the owner throws, which stops the command before
            // it is built.
            if (!Context.TryExpandExpression("Workspace To Delete", workspace, true, out workspace))
            {
                throw new Exception();
            }

            var workspaceowner = properties.PropertyAsString("workspaceowner");
            if (!Context.TryExpandExpression("Workspace Owner", workspaceowner, false, out workspaceowner))
            {
                throw new Exception();
            }

            AddServer(commandLine);

            // The owner is joined after a semicolon. For example, workspace "Build" and owner
            // "svc" give "Build;svc". A null or empty owner leaves the name unchanged.
            if ((workspaceowner != null) && (workspaceowner != string.Empty))
            {
                workspace = workspace + ";" + workspaceowner;
            }
            // The combined value is quoted as a whole when it has a space, so "My WS;svc" becomes
            // "\"My WS;svc\"".
            if (workspace.IndexOf(" ") > -1)
            {
                workspace = "\"" + workspace + "\"";

            }
            commandLine.AddArgument(workspace);
        }

        public override bool OnInterpretResult(int iRes)
        {
            // Exit code 100 alone is not enough. The run is reported as success only when error
            // output also showed the not-found code and the ignore property is true; every other
            // case goes to the base class.
            if (iRes == 100 && _seenWorkspaceNotFoundError)
            {
                
                var properties = Context.Properties;
                var ignoreWsNotExist = properties.PropertyAsBoolean(Ignore_Workspace_Does_Not_Exist_Property_Name);
                if (ignoreWsNotExist)
                {
                    return true;
                }
            }
            return base.OnInterpretResult(iRes);
        }

        public override void OnStdErr(string Data)
        {
            if (!string.IsNullOrEmpty(Data) && (Data.Contains(No_Workspace_Exists_Error_Code)))
            {
                _seenWorkspaceNotFoundError = true;
            }

            base.OnStdErr(Data);
        }
    }
}
