/*
 * Runs a history query and stores its whole standard output in a context variable.
 * GetCommandArguments reads and expands the action properties, clears the output buffer and builds
 * switches from them, with the item spec last. OnStdOut appends each line to the buffer, and
 * OnSuccess copies the text into the variable named by the SaveToVariable property. Because the
 * buffer is cleared while arguments are built, a reused instance does not carry output from an
 * earlier run.
 */
using System;
using System.Text;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class HistoryAction : BaseAction
   {
      // Consts for extracting property values
      private const string Property_ItemSpec = "ItemSpec";
      private const string Property_VersionSpec = "VersionSpec";
      private const string Property_HistoryLimit = "HistoryLimit";
      private const string Property_Recursive = "Recursive";
      private const string Property_User = "User";
      private const string Property_BriefFormat = "BriefFormat";
      private const string Property_SlotMode = "SlotMode";
      private const string Property_SaveToVariable = "SaveToVariable";

      /// <summary>
      /// Collects stdout lines with one line break after each, and is shared between OnStdOut and
      /// OnSuccess.
      /// </summary>
      StringBuilder _output = new StringBuilder();

      protected override string GetCommand()
      {
         return "history";
      }

      public override void OnStdOut(string Data)
      {
         _output.AppendLine(Data);
      }

      public override bool OnSuccess(int iRes)
      {
         // The variable name is read raw, without the expression expansion that the item, version
         // and user values get.
         Context.SetVariable(Context.Properties.get_PropertyAsString(Property_SaveToVariable), _output.ToString());
         return true;
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         string itemSpec;
         string versionSpec;
         string user;
         int historyLimit;
         bool recursive;
         bool briefFormat;
         bool slotMode;

         GetPropertyValues(Context, out itemSpec, out versionSpec, out user, out historyLimit, out recursive, out briefFormat, out slotMode);

         // Cleared here so that output from a previous run of the same instance is not saved
         // again.
         _output.Clear();

         if (!String.IsNullOrEmpty(versionSpec))
         {
            commandLine.AddArgument("/version", versionSpec, Quoting.WithQuotes);
         }

         // Zero or a negative limit adds no switch; a limit of 25 adds /stopafter with the value
         // 25.
         if (historyLimit > 0)
         {
            commandLine.AddArgument("/stopafter", historyLimit.ToString());
         }

         if (recursive)
         {
            commandLine.AddArgument("/recursive", string.Empty);
         }

         if (!string.IsNullOrEmpty(user))
         {
            commandLine.AddArgument("/user", user, Quoting.WithQuotes);
         }

         // Detailed format is requested unless brief output is asked for, in which case no /format
         // switch is passed.
         if (!briefFormat)
         {
            commandLine.AddArgument("/format", "detailed");
         }

         if (slotMode)
         {
            commandLine.AddArgument("/slotmode", "");
         }

         // Prompt or no prompt, here we want NO prompt
         commandLine.AddArgument("/noprompt", "");

         // The item to show the history of
         commandLine.AddArgument("", itemSpec, Quoting.WithQuotes);
      }

      /// <summary>
      /// Text properties go through expression expansion, while the limit and the flags are read
      /// directly as typed values.
      /// </summary>
      private void GetPropertyValues(ICustomActionExecuteContext context, out string itemSpec, out string versionSpec, out string user, out int historyLimit, out bool recursive, out bool briefFormat, out bool slotMode)
      {
         itemSpec = GetExpandedProperty(context, Property_ItemSpec);
         versionSpec = GetExpandedProperty(context, Property_VersionSpec);
         user = GetExpandedProperty(context, Property_User);
         historyLimit = context.Properties.get_PropertyAsInteger(Property_HistoryLimit);
         recursive = context.Properties.get_PropertyAsBoolean(Property_Recursive);
         briefFormat = context.Properties.get_PropertyAsBoolean(Property_BriefFormat);
         slotMode = context.Properties.get_PropertyAsBoolean(Property_SlotMode);
      }

      private string GetExpandedProperty(ICustomActionExecuteContext context, string propName)
      {
         return context.ExpandExpression(context.Properties.get_PropertyAsString(propName), true);
      }
   }
}
