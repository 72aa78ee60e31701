/*
 * Removes a label by running "unlabel" with the recursion switch, the label name and the required
 * path names from the base class, in that order.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class UnlabelAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "unlabel";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         AddRecursion(commandLine);

         AddLabelName(commandLine);

         AddDefinitePathNames(commandLine);
      }
   }
}
