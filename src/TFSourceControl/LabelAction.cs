/*
 * Builds a label command from the label name, optional owner, required paths, version, comment,
 * child mode and recursion, in that order.
 */
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class LabelAction : BaseAction
   {
      protected override string GetCommand()
      {
         return "label";
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         string labelOwner = ExpandProperty("labelowner");

         AddLabelName(commandLine);

         // An empty or null owner adds no /owner switch.
         if (!string.IsNullOrEmpty(labelOwner))
         {
            commandLine.AddArgument("/owner", labelOwner, Quoting.WithQuotes);
         }

         AddDefinitePathNames(commandLine);

         AddVersionSelector(commandLine);

         AddComment(commandLine);

         // Both flags are expanded text parsed with Convert.ToBoolean; if both are true, replace
         // wins and merge is never added.
         if (System.Convert.ToBoolean(ExpandProperty("childReplace")))
         {
            commandLine.AddArgument("/child", "replace");
         }
         else if (System.Convert.ToBoolean(ExpandProperty("childMerge")))
         {
            commandLine.AddArgument("/child", "merge");
         }

         AddRecursion(commandLine);
      }
   }
}
