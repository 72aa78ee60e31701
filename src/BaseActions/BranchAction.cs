/*
 * Builds a branch command from two expanded path properties, then adds the version selector, an
 * optional /noget switch and the shared locking, prompt and recursion options. GetStartDir returns
 * null rather than a directory.
 */
namespace RentaRel.TeamFoundation.SourceControl
{
    using System;
    using CustomActionApi;
    using CustomActionApi.Interop;

    public class BranchAction : BaseAction
    {
        protected override string GetCommand() {
            return "branch";
        }

        public override string GetStartDir() {
            return null;
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            IPropertyStore contextProperties = Context.Properties;

            string fromPath = null;
            string toPath = null;

            // Each path property is expanded as an expression. If expansion fails, building stops
            // with a bare Exception, and the destination path is never read.
            if (!Context.TryExpandExpression("Source Path", contextProperties.PropertyAsString["fromPath"], true, ref fromPath))
            {
                throw new Exception();
            }
            // The path is always wrapped in quotes, whether or not it contains spaces, so a path
            // such as C:\My Src stays one argument.
            commandLine.AddArgument("\"" + fromPath + "\"");

            if (!Context.TryExpandExpression("Destination Path", contextProperties.PropertyAsString["toPath"], true, ref toPath))
            {
                throw new Exception();
            }
            commandLine.AddArgument("\"" + toPath + "\"");


            AddVersionSelector(commandLine);

            // The flag is inverted: doGet true adds nothing, and doGet false adds /noget.
            if (!contextProperties.PropertyAsBoolean["doGet"])
            {
                commandLine.AddArgument("/noget");
            }

            AddLockingType(commandLine);
            commandLine.AddArgument("/noprompt");
            AddRecursion(commandLine);
        }
    }
}
