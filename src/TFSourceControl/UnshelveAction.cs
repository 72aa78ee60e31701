/*
 * Builds an unshelve command with /move when that property is set, then shelveset, recursion and
 * optional paths, and /noprompt last.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class UnshelveAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "unshelve";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         IPropertyStore actionProperties = Context.Properties;

         // The property is read directly as a boolean, without expression expansion.
         if (actionProperties.get_PropertyAsBoolean("move"))
         {
            commandLine.AddArgument("/move", null);
         }

         AddShelveSet(commandLine);

         AddRecursion(commandLine);

         AddOptionalPathNames(commandLine, "");

         commandLine.AddArgument("/noprompt", null);
      }
   }
}
