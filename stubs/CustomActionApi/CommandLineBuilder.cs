// Stand-in of the host's API (RentaRel.CustomActionApi): builds the command line the host starts the program with.
namespace RentaRel.CustomActionApi
{
    using System.Collections.Generic;
    using System.Text;

    public class CommandLineBuilder
    {
        private readonly List<string> _arguments = new List<string>();

        public CommandLineBuilder()
        {
            NameValueSeparator = " ";
        }

        public string NameValueSeparator { get; set; }

        public void AddArgument(string name, string value = null, Quoting quoting = Quoting.None)
        {
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(value))
            {
                return;
            }

            if (string.IsNullOrEmpty(value))
            {
                _arguments.Add(name);
                return;
            }

            value = Quote(value, quoting);
            _arguments.Add(string.IsNullOrEmpty(name) ? value : name + NameValueSeparator + value);
        }

        public override string ToString()
        {
            return string.Join(" ", _arguments);
        }

        private static string Quote(string value, Quoting quoting)
        {
            switch (quoting)
            {
                case Quoting.Argument:
                    return value.Contains(" ") && !value.Contains("\"") ? "\"" + value + "\"" : value;
                case Quoting.ArgumentCompositeCRT:
                    return QuoteForCRT(value);
                case Quoting.WithQuotes:
                    return "\"" + value + "\"";
                default:
                    return value;
            }
        }

        // Backslashes are literal unless they stand before a quote: there each one is doubled,
        // and the quote itself gets one more backslash. Those before the closing quote are doubled too.
        private static string QuoteForCRT(string value)
        {
            var result = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    result.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    result.Append('\\', backslashes);
                }

                result.Append(c);
                backslashes = 0;
            }

            result.Append('\\', backslashes * 2);
            return result.Append('"').ToString();
        }
    }
}
