/*
 * Renames an item by running the "rename" command with the locking type from AddLockingType,
 * followed by the expanded source and destination names. Both names are always wrapped in double
 * quotes. A failed expansion of either name throws, so no command is built.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class RenameAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "rename";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         string fromPath = null;
         string toPath = null;

         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         AddLockingType(commandLine);

         if (!Context.TryExpandExpression("Source Filename",
                 actionProperties.get_PropertyAsString("fromPath"),
                 true, ref fromPath))
         {
            throw new System.Exception();
         }
         // Quoting here is unconditional, unlike the space check used by the work folder actions.
         commandLine.AddArgument("\"" + fromPath + "\"", null);
         if (!Context.TryExpandExpression("Destination Filename",
                actionProperties.get_PropertyAsString("toPath"), true, ref toPath))
         {
            throw new System.Exception();
         }
         commandLine.AddArgument("\"" + toPath + "\"", null);
      }
   }
}
