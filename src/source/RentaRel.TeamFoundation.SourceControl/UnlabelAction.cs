using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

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
         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         AddRecursion(commandLine);

         AddLabelName(commandLine);

         AddDefinitePathNames(commandLine);
      }
   }
}
