/*
 * Builds a resolve command from required paths, /noprompt and recursion, followed by an automatic
 * resolution switch taken from the Mode property.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class ResolveAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "resolve";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         IPropertyStore actionProperties = Context.Properties;

         AddDefinitePathNames(commandLine);

         // Prompt or no prompt, here we want NO prompt
         commandLine.AddArgument("/noprompt");

         AddRecursion(commandLine);

         // Mode is appended without expansion, so Mode AcceptYours gives /auto:AcceptYours.
         commandLine.AddArgument("/auto:" + actionProperties.get_PropertyAsString("Mode"), "");
      }
   }
}
