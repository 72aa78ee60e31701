using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.SourceControl
{
   /// <summary>
   /// Builds a merge: switches first, then /noprompt, then the quoted source and destination paths.
   /// </summary>
   public class MergeAction : BaseAction
   {
      protected override string GetCommand()
      {
          return "merge";
      }

      public override string GetStartDir()
      {
          // this action should always be executed from the parent folder
          // TF.exe will report "Path to working folder is ambiguous" when executing from a dir that is both parent and destination
          return null;
      }

      /// <summary>
      /// Each boolean property adds its switch only when it is true. The version selector sits
      /// between /discard and /preview.
      /// </summary>
      protected override void GetCommandArguments(CommandLineBuilder commandLine)
      {
         IPropertyStore actionProperties;
         actionProperties = Context.Properties;

         string fromPath = null;
         string toPath = null;

         AddRecursion(commandLine);

         if (actionProperties.get_PropertyAsBoolean("force"))
         {
            commandLine.AddArgument("/force", null);
         }

         if (actionProperties.get_PropertyAsBoolean("candidate"))
         {
            commandLine.AddArgument("/candidate", null);
         }

         if (actionProperties.get_PropertyAsBoolean("discard"))
         {
            commandLine.AddArgument("/discard", null);
         }

         AddVersionSelector(commandLine);

         if (actionProperties.get_PropertyAsBoolean("preview"))
         {
            commandLine.AddArgument("/preview", null);
         }

         if (actionProperties.get_PropertyAsBoolean("baseless"))
         {
            commandLine.AddArgument("/baseless", null);
         }

         // Prompt or no prompt, here we want NO prompt
         commandLine.AddArgument("/noprompt");

         // frompath and topath
         if (!Context.TryExpandExpression("Source Path",
                actionProperties.get_PropertyAsString("fromPath"), true, ref fromPath))
         {
            throw new System.Exception();
         }
         // Both merge paths are always wrapped in quotes, whether or not they contain spaces. The
         // source is expanded and added before the destination is read.
         commandLine.AddArgument("\"" + fromPath + "\"", null);
         if (!Context.TryExpandExpression("Destination Path",
                actionProperties.get_PropertyAsString("toPath"), true, ref toPath))
         {
            throw new System.Exception();
         }
         commandLine.AddArgument("\"" + toPath + "\"", null);
      }
   }
}
