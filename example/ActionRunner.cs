// The host's part: runs one action of the package as the build-automation host does, since the host can't be had.
namespace RentaRel.TeamFoundation.SourceControl.Example
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text.Json;

    using CustomActionApi;
    using CustomActionApi.Interop;

    /// <summary>
    /// Reads the action and option definitions from the actions.json resource in the assembly
    /// holding BaseAction. It builds the named action with those values, overridden by the
    /// arguments, then runs validation, command line, start directory, BeforeExecute, the process
    /// and InterpretResult in that order, stopping at the first step that reports false.
    /// </summary>
    public static class ActionRunner
    {
        /// <summary>
        /// Runs the action class named by the first argument; the others are Name=Value pairs that set its
        /// properties or the options. Log messages and variables are written to the log. Returns the exit status.
        /// </summary>
        public static int Run(string[] args, TextWriter log)
        {
            try
            {
                // Bad arguments, a missing resource entry or any other exception from building or
                // running the action lands in the catch below, so the caller sees status 1 for
                // failure of any kind.
                return Execute(CreateAction(args, log), log) ? 0 : 1;
            }
            catch (Exception ex)
            {
                log.WriteLine("Failed: " + ex.Message);
                return 1;
            }
        }

        private static ExecuteProgramAction CreateAction(string[] args, TextWriter log)
        {
            if (args.Length == 0)
            {
                throw new ArgumentException("Usage: <ActionClass> [Name=Value]...");
            }

            var assembly = typeof(BaseAction).Assembly;
            using (var definitions = JsonDocument.Parse(assembly.GetManifestResourceStream("actions.json")))
            {
                // The class must exist in BaseAction's namespace and also have an entry under
                // "actions"; lacking either, it is reported as unknown.
                Type type = assembly.GetType(typeof(BaseAction).Namespace + "." + args[0]);
                JsonElement actionDefinition;
                if (type == null || !definitions.RootElement.GetProperty("actions").TryGetProperty(args[0], out actionDefinition))
                {
                    throw new ArgumentException("Unknown action: " + args[0]);
                }

                JsonElement optionsDefinition = definitions.RootElement.GetProperty("options");
                PropertyStore properties = Load(actionDefinition);
                PropertyStore options = Load(optionsDefinition.GetProperty("properties"));

                for (int i = 1; i < args.Length; i++)
                {
                    // For example, Timeout=30 gives separator 7, name Timeout and value 30. An
                    // argument without '=' gets separator -1 and is rejected below even when the
                    // name matches.
                    int separator = args[i].IndexOf('=');
                    string name = separator > 0 ? args[i].Substring(0, separator) : args[i];
                    // A name defined both as an action property and as an option sets the action
                    // property.
                    PropertyStore store = properties.get_PropertiesByName(name) != null ? properties
                        : options.get_PropertiesByName(name) != null ? options : null;
                    if (store == null || separator < 0)
                    {
                        throw new ArgumentException("Not a property of " + args[0] + " or an option: " + args[i]);
                    }

                    // Only the first '=' splits, so A=b=c sets A to "b=c"; a later argument for
                    // the same name overwrites an earlier one.
                    store.PropertyAsString[name] = args[i].Substring(separator + 1);
                }

                var optionsObject = new OptionsObject(optionsDefinition.GetProperty("category").GetString(),
                    optionsDefinition.GetProperty("name").GetString(), options);
                var context = new ExecuteContext(properties, optionsObject, log);
                // The type must derive from ExecuteProgramAction and have a public parameterless
                // constructor, or this throws and Run reports the failure.
                var action = (ExecuteProgramAction) Activator.CreateInstance(type);
                // One context serves both execution and validation, so both see the same
                // properties, options and log.
                action.Context = context;
                action.ValidateContext = context;
                action.Properties = properties;
                return action;
            }
        }

        /// <summary>
        /// Strings are stored as they are and booleans as "True" or "False". Numbers, null, arrays
        /// and objects keep their raw JSON text, so 5 becomes "5" and null becomes "null".
        /// </summary>
        private static PropertyStore Load(JsonElement definition)
        {
            var store = new PropertyStore();
            foreach (JsonProperty property in definition.EnumerateObject())
            {
                switch (property.Value.ValueKind)
                {
                    case JsonValueKind.String:
                        store.PropertyAsString[property.Name] = property.Value.GetString();
                        break;
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        store.PropertyAsString[property.Name] = property.Value.GetBoolean().ToString();
                        break;
                    default:
                        store.PropertyAsString[property.Name] = property.Value.GetRawText();
                        break;
                }
            }

            return store;
        }

        private static bool Execute(ExecuteProgramAction action, TextWriter log)
        {
            action.Validate();
            foreach (string error in action.ValidationErrors)
            {
                log.WriteLine("Validation error: " + error);
            }

            // Every validation error is logged before the run gives up, not just the first.
            if (action.ValidationErrors.Count > 0)
            {
                return false;
            }

            string path = action.GetExecutablePath();
            var commandLine = new CommandLineBuilder();
            if (!action.GetCommandLine(commandLine))
            {
                return false;
            }

            string startDir = action.GetStartDir();
            if (!action.BeforeExecute())
            {
                return false;
            }

            // Redirecting the output streams requires UseShellExecute to be false.
            var startInfo = new ProcessStartInfo(path, commandLine.ToString())
            {
                WorkingDirectory = startDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            // The action is handed one line at a time, from either stream.
            var gate = new object();
            using (var process = new Process { StartInfo = startInfo })
            {
                // Handlers are attached before Start and the Begin...ReadLine calls, so no line is
                // missed.
                process.OutputDataReceived += (sender, e) => HandOutput(action, gate, e.Data, OutputType.Stdout);
                process.ErrorDataReceived += (sender, e) => HandOutput(action, gate, e.Data, OutputType.Stderr);
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Without a timeout, WaitForExit also waits for both redirected streams to reach
                // their end, so all output has reached OnOutput before InterpretResult sees the
                // exit code.
                process.WaitForExit();
                return action.InterpretResult(process.ExitCode);
            }
        }

        private static void HandOutput(ExecuteProgramAction action, object gate, string line, OutputType type)
        {
            // A null line marks the end of that stream and is not passed on.
            if (line == null)
            {
                return;
            }

            // The two streams raise their events on separate threads; the lock keeps OnOutput from
            // running twice at once.
            lock (gate)
            {
                action.OnOutput(line, type);
            }
        }
    }
}
