/*
 * Builds the delete command line, adding locking type, recursion and then the required path names
 * through base-class helpers.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class DeleteAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "delete";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         AddLockingType(commandLine);

         AddRecursion(commandLine);

         AddDefinitePathNames(commandLine);
      }
   }
}
