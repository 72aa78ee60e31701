/*
 * Builds a label command from the label name, optional owner, definite paths, version selector,
 * comment, child mode and recursion, in that order.
 */
using System;
using RentaRel.CustomActionApi;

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
            var labelowner = ExpandProperty("labelowner");

            AddLabelName(commandLine);

            if (!string.IsNullOrEmpty(labelowner))
                commandLine.AddArgument("/owner", labelowner,Quoting.Force);            

            AddDefinitePathNames(commandLine);

            AddVersionSelector(commandLine);

            AddComment(commandLine);

            // childReplace takes priority over childMerge when both are true; if neither is true,
            // no /child option is added. Convert.ToBoolean gives false for null and throws for
            // text other than true or false.
            if (Convert.ToBoolean(ExpandProperty("childReplace")))
            {
                commandLine.AddArgument("/child", "replace");
            }
            else if (Convert.ToBoolean(ExpandProperty("childMerge")))
            {
                commandLine.AddArgument("/child", "merge");
            }

            AddRecursion(commandLine);
        }
    }
}
