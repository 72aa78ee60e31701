/*
 * Undoes pending changes by running "undo" with the recursion switch, the path names from
 * AddOptionalPathNames (passing "*"), and /noprompt last.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class UndoChangesAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "undo";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         AddRecursion(commandLine);

         AddOptionalPathNames(commandLine, "*");

         // Prompt or no prompt, here we want NO prompt
         commandLine.AddArgument("/noprompt");
      }
   }
}
