/*
 * Finds the latest version number by running a recursive history over all items and keeping its
 * standard output. OnStdOut buffers each line, and OnSuccess picks the first line that begins with
 * digits and stores those digits in the variable named by SaveToVariable. The action fails when no
 * line begins with digits.
 */
using System.Text;
using System.Text.RegularExpressions;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   public class LatestVersionAction : BaseAction
   {
      private const string Property_SaveToVariable = "SaveToVariable";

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
         string[] outputLines = _output.ToString().Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);

         // The digit group may be empty, so a line starting with letters, such as a header, yields
         // an empty match and is skipped; a line "1234   user   comment" yields 1234.
         Regex r = new Regex(@"^(?<v>[0-9]*)\s*.*");
         string versionNumber = null;
         foreach (string line in outputLines)
         {
            versionNumber = r.Match(line).Groups["v"].Value;
            if (!string.IsNullOrEmpty(versionNumber))
            {
               break;
            }
         }

         if (string.IsNullOrEmpty(versionNumber))
         {
            Context.SendLogMessage("No version number was found in the following output from TF.exe:", StatusType.Fail);
            Context.SendLogMessage(_output.ToString(), StatusType.Fail);
            // Returning false marks the run as failed after the full output has been logged.
            return false;
         }

         Context.SetVariable(Context.Properties.get_PropertyAsString(Property_SaveToVariable), versionNumber.Trim());
         Context.SendLogMessage(string.Concat("Latest version number is ",versionNumber.Trim()));
         return true;
      }

      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         _output.Clear();
         // Get the recursive history of all items
         commandLine.AddArgument("*");
         commandLine.AddArgument("/recursive");
         // Prompt or no prompt, here we want NO prompt
         commandLine.AddArgument("/noprompt");
      }
   }
}
