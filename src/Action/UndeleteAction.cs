/*
 * Builds an undelete command that can skip fetching restored items, apply a locking type, restore
 * under a new name and recurse. Definite path names are added last.
 */
using System;
using RentaRel.CustomActionApi;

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
            var properties = Context.Properties;

            // /noget is the inverse of doGet and is added only when doGet is false.
            if (!properties.PropertyAsBoolean("doGet"))
            {
                commandLine.AddArgument("/noget");
            }


            AddLockingType(commandLine);


            if (properties.PropertyAsBoolean("useNewName"))
            {
                string newname = properties.PropertyAsString("newname");
                // The new name is expanded and force-quoted only when useNewName is true. A failed
                // expansion throws.
                if (!Context.TryExpandExpression("New Filename", newname, true, out newname))
                {
                    throw new Exception();
                }
                commandLine.AddArgument("/newname",newname,Quoting.Force);
            }


            AddRecursion(commandLine);


            AddDefinitePathNames(commandLine);
        }
    }
}
