/*
 * Builds a lock command with required paths, locking type, /noprompt and recursion, relying on
 * base-class helpers for everything except /noprompt.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class LockAction : BaseAction
   {
      protected override string GetCommand()
      {
          return "lock";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         AddDefinitePathNames(commandLine);
         AddLockingType(commandLine);

         // Prompt or no prompt, here we want NO prompt
         commandLine.AddArgument("/noprompt");

         AddRecursion(commandLine);
      }
   }
}
