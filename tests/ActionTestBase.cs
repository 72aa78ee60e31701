// Runs actions as the host does, through the example's ActionRunner, with the tf stand-in in stubs/tf.
using System;
using System.IO;
using System.Linq;
using RentaRel.TeamFoundation.SourceControl.Example;
using Xunit;

// The tf stand-in keeps its state in the folder named by the environment variable TF_STUB_DIR.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    /// <summary>
    /// Each test gets its own state folder for tf, which is deleted in Dispose. TF_STUB_DIR is
    /// process-wide, so this only holds while tests run one at a time.
    /// </summary>
    public abstract class ActionTestBase : IDisposable
    {
        /// <summary>
        /// Looked up once for the whole run and shared by every test.
        /// </summary>
        protected static readonly string Tf = FindTf();

        protected ActionTestBase()
        {
            // The folder is created and TF_STUB_DIR set before any Run, so every call tf records
            // lands in this test's folder.
            StateDir = Directory.CreateTempSubdirectory("tf-stub-").FullName;
            Environment.SetEnvironmentVariable("TF_STUB_DIR", StateDir);
        }

        protected string StateDir { get; private set; }

        protected string Output { get; private set; }

        /// <summary>What tf received: one call a row, the folder it ran in first, then its arguments.</summary>
        protected string[][] Calls
        {
            get
            {
                string calls = Path.Combine(StateDir, "calls");
                // With no calls file, tf was never started; the empty array lets tests assert
                // that.
                return File.Exists(calls) ? File.ReadAllLines(calls).Select(line => line.Split('\t')).ToArray() : new string[0][];
            }
        }

        /// <summary>Runs the action with tf as its executable; true when it succeeded.</summary>
        protected bool Run(string action, params string[] properties)
        {
            var log = new StringWriter();
            // ExecutablePath comes before the test's properties, so a later ExecutablePath wins;
            // ValidationStopsARunWithoutTf relies on that order.
            var args = new[] { action, "ExecutablePath=" + Tf }.Concat(properties).ToArray();
            int status = ActionRunner.Run(args, log);
            Output = log.ToString();
            return status == 0;
        }

        /// <summary>The arguments of tf's last call.</summary>
        protected string[] LastArguments()
        {
            // Skip(1) drops the working folder, leaving only the arguments. Last() throws when tf
            // was never called.
            return Calls.Last().Skip(1).ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(StateDir, true);
        }

        private static string FindTf()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries to the first folder that holds stubs/tf.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "tf")))
            {
                dir = dir.Parent;
            }

            return Path.Combine(dir.FullName, "stubs", "tf");
        }
    }
}
