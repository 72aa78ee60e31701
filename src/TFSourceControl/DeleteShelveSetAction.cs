using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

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
         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         commandLine.AddArgument("/delete", null);

         AddShelveSet(commandLine);
      }
   }
}
