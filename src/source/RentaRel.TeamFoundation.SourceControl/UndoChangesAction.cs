using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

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
         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         AddRecursion(commandLine);

         AddOptionalPathNames(commandLine, "*");

         // Prompt or no prompt, here we want NO prompt
         commandLine.AddArgument("/noprompt");
      }
   }
}
