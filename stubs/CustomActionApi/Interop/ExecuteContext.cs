// Stand-in of the host's API (RentaRel.CustomActionApi.Interop): the context the host hands an action
// for its run and for its validation. Log messages and variables are written to the host's log as they come.
namespace RentaRel.CustomActionApi.Interop
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;

    public class ExecuteContext : ICustomActionExecuteContext
    {
        private static readonly Regex Reference = new Regex("%([^%\\s]+)%");

        private readonly OptionsObject _options;
        private readonly TextWriter _log;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

        public ExecuteContext(IPropertyStore properties, OptionsObject options, TextWriter log)
        {
            Properties = properties;
            _options = options;
            _log = log;
        }

        public IPropertyStore Properties { get; private set; }

        public IOptionsObject GetOptionsObject(string category, string name)
        {
            if (category != _options.Category || name != _options.Name)
            {
                throw new KeyNotFoundException("There is no options page '" + category + "' / '" + name + "'.");
            }

            return _options;
        }

        public void SendLogMessage(string message)
        {
            _log.WriteLine(message);
        }

        public void SendLogMessage(string message, StatusType status)
        {
            _log.WriteLine(status + ": " + message);
        }

        /// <summary>
        /// Replaces each %NAME% by the variable set during the run, else by the environment variable.
        /// An unknown name throws when throwOnUnknown is true, and is left as written when it is false.
        /// </summary>
        public string ExpandExpression(string expression, bool throwOnUnknown)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return expression;
            }

            return Reference.Replace(expression, match =>
            {
                string name = match.Groups[1].Value;
                string value;
                if (!_variables.TryGetValue(name, out value))
                {
                    value = Environment.GetEnvironmentVariable(name);
                }

                if (value == null && throwOnUnknown)
                {
                    throw new ArgumentException("The variable '" + name + "' is not known.");
                }

                return value ?? match.Value;
            });
        }

        /// <summary>
        /// Expands the expression, failing on an unknown name, and on an empty result when required.
        /// A failure is logged with the caption.
        /// </summary>
        public bool TryExpandExpression(string caption, string expression, bool required, ref string result)
        {
            string expanded;
            try
            {
                expanded = ExpandExpression(expression, true);
            }
            catch (ArgumentException ex)
            {
                SendLogMessage(caption + ": " + ex.Message, StatusType.Error);
                return false;
            }

            if (required && string.IsNullOrEmpty(expanded))
            {
                SendLogMessage(caption + ": a value is required.", StatusType.Error);
                return false;
            }

            result = expanded;
            return true;
        }

        public void SetVariable(string name, string value)
        {
            _variables[name] = value;
            _log.WriteLine("Variable " + name + " = " + value);
        }
    }
}
