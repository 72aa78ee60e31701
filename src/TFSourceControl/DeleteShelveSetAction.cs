/*
 * Deletes a shelveset by running the base action's command with verb "shelve", putting the /delete
 * switch first and then the shelveset from AddShelveSet.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class DeleteShelveSetAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "shelve";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         commandLine.AddArgument("/delete", null);

         AddShelveSet(commandLine);
      }
   }
}
