/*
 * Builds the argument list for a tf "branch" command: the quoted source and destination paths,
 * then the version selector, /noget when the doGet property is false, the locking type, /noprompt
 * and recursion.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class BranchAction : BaseAction
    {
        protected override string GetCommand()
        {
            return "branch";
        }


        public override string GetStartDir() { return null; }


        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            IPropertyStore properties = Context.Properties;

            string fromPath = null;
            string toPath = null;
            // Each path is expanded before use, and a failed expansion aborts with a bare
            // exception. The paths are wrapped in double quotes so that spaces inside them
            // survive.
            if (!Context.TryExpandExpression("Source Path", properties.PropertyAsString["fromPath"], true, out fromPath))
                throw new System.Exception();

            commandLine.AddArgument("\"" + fromPath + "\"");

            if (!Context.TryExpandExpression("Destination Path", properties.PropertyAsString["toPath"], true, out toPath))
                throw new System.Exception();
            commandLine.AddArgument("\"" + toPath + "\"");

            AddVersionSelector(commandLine);

            if (!properties.PropertyAsBoolean["doGet"])
                commandLine.AddArgument("/noget");

            AddLockingType(commandLine);

            commandLine.AddArgument("/noprompt");
            AddRecursion(commandLine);
        }
    }
}
