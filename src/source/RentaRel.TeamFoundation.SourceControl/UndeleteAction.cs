/*
 * Builds an undelete command from /noget (unless doGet is set), locking type, an optional quoted
 * new name, recursion, and the required paths last.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
    public class UndeleteAction : BaseAction
    {
        protected override string GetCommand()
        {
            return "undelete";
        }

        protected override void GetCommandArguments(CommandLineBuilder commandLine)
        {
            IPropertyStore actionProperties;
            actionProperties = Context.Properties;

            // Don't get
            if (actionProperties.get_PropertyAsBoolean("doGet") == false)
            {
                commandLine.AddArgument("/noget", null);
            }

            // Locking type is added before /newname, so the switch order on the command line
            // follows these calls.
            AddLockingType(commandLine);

            // New name
            if (actionProperties.get_PropertyAsBoolean("useNewName"))
            {
                string newName = actionProperties.get_PropertyAsString("newname");
                if (!Context.TryExpandExpression("New Filename", newName, true, ref newName))
                {
                    throw new System.Exception();
                }
                commandLine.AddArgument("/newname", newName, Quoting.WithQuotes);
            }

            AddRecursion(commandLine);

            // What's the source repository folder to restore?
            AddDefinitePathNames(commandLine);
        }
    }
}
