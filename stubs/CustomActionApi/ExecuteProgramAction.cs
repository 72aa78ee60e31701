// Stand-in of the host's API (RentaRel.CustomActionApi): the base of an action that has the host run a program.
namespace RentaRel.CustomActionApi
{
    using System.Collections.Generic;

    using Interop;

    public abstract class ExecuteProgramAction
    {
        private readonly List<string> _validationErrors = new List<string>();

        public ICustomActionExecuteContext Context { get; set; }

        public ICustomActionValidateContext ValidateContext { get; set; }

        public IPropertyStore Properties { get; set; }

        public bool HideWindow { get; set; }

        public bool RedirectStdErr { get; set; }

        public bool RedirectStdOut { get; set; }

        public bool WaitForCompletion { get; set; }

        /// <summary>The errors found by Validate, each as "field: message".</summary>
        public IList<string> ValidationErrors
        {
            get { return _validationErrors; }
        }

        public virtual bool BeforeExecute()
        {
            return true;
        }

        public virtual bool GetCommandLine(CommandLineBuilder commandLine)
        {
            return true;
        }

        public virtual string GetExecutablePath()
        {
            return null;
        }

        public virtual string GetStartDir()
        {
            return null;
        }

        public virtual bool InterpretResult(int resultCode)
        {
            return resultCode == 0;
        }

        public virtual void OnOutput(string output, OutputType type)
        {
        }

        public virtual void Validate()
        {
        }

        protected void SendValidationError(string field, string message)
        {
            _validationErrors.Add(field + ": " + message);
        }

        protected string ExpandProperty(string name)
        {
            return ExpandProperty(name, false);
        }

        protected string ExpandProperty(string name, bool throwOnUnknown)
        {
            return Context.ExpandExpression(Properties.get_PropertyAsString(name), throwOnUnknown);
        }
    }
}
