/*
 * Builds a shelve command whose /move and /replace switches follow boolean properties, then adds
 * comment, recursion, shelveset and optional paths through base-class helpers, ending with
 * /noprompt.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class ShelveAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "shelve";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         IPropertyStore actionProperties = Context.Properties;
          
         if (actionProperties.get_PropertyAsBoolean("move"))
         {
            commandLine.AddArgument("/move", null);
         }

         if (actionProperties.get_PropertyAsBoolean("replace"))
         {
            commandLine.AddArgument("/replace", null);
         }

         AddComment(commandLine);

         AddRecursion(commandLine);

         AddShelveSet(commandLine);

         // This overload is given an empty string as its second argument, as in the unshelve
         // command.
         AddOptionalPathNames(commandLine, "");

         commandLine.AddArgument("/noprompt", null);
      }
   }
}
