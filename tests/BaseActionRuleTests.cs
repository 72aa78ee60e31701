/*
 * Checks rules the actions share: executable validation, credentials, server naming, version
 * selectors, path-name splitting, required fields and the working folder. Each test runs one
 * action and reads the calls the stub tf recorded, so an empty Calls means tf never started.
 */
using System;
using System.IO;
using Xunit;

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    public class BaseActionRuleTests : ActionTestBase
    {
        [Fact]
        public void ValidationStopsARunWithoutTf()
        {
            // Run already passes tf as ExecutablePath. The test expects this later value, a file
            // that is never created, to win and stop the run.
            Assert.False(Run("CheckOutAction", "Pathnames=a.txt", "ExecutablePath=" + Path.Combine(StateDir, "no-tf")));

            Assert.Contains("Validation error: Executable Path: The executable path could not be found.", Output);
            Assert.Empty(Calls);
        }

        /// <summary>
        /// Row one expects Username and Token to beat the defaults. Row three, a token without a
        /// user name, expects no /login, so Array.Find gives null.
        /// </summary>
        [Theory]
        [InlineData("UseCredentials=True|Username=ann|Token=s3cret|DefUsername=bob|DefToken=t0k", "/login:ann,s3cret")]
        [InlineData("DefUsername=bob|DefToken=s3cret", "/login:bob,s3cret")]
        [InlineData("DefToken=s3cret", null)]
        public void CredentialsReachTfButNotTheLog(string properties, string login)
        {
            Assert.True(Run("DeleteAction", ("Pathnames=a.txt|" + properties).Split('|')));

            Assert.Equal(login, Array.Find(LastArguments(), argument => argument.StartsWith("/login:")));
            Assert.DoesNotContain("s3cret", Output);
            // Wherever a login is passed, the log must show the token masked as *PASSWORD*.
            Assert.Equal(login != null, Output.Contains("\",*PASSWORD* /lock:none"));
        }

        [Theory]
        [InlineData("False", new[] { "workspace", "/new", "/noprompt", "/s:http://tfs:8080/tfs", "Build" })]
        [InlineData("True", new[] { "workspace", "/new", "/noprompt", "/collection:http://tfs:8080/tfs", "Build", "/location:server" })]
        public void ServerIsACollectionFromTfs2012(string tfs2012AndUp, string[] arguments)
        {
            Assert.True(Run("CreateWorkspaceAction", "workspace=Build", "serverName=http://tfs:8080/tfs", "Location=server",
                "TFS2012AndUp=" + tfs2012AndUp));

            // TFS2012AndUp swaps /s: for /collection: and adds /location:server; [1..] drops the
            // working folder from the first call.
            Assert.Equal(arguments, Calls[0][1..]);
        }

        /// <summary>
        /// As an OLE Automation date, 45000 is the day the test builds with new DateTime, shown in
        /// the current culture's short form. The .75 is dropped when only the date is wanted, and
        /// Time 0.00347... is 5/1440 of a day, so 00:05:00.
        /// </summary>
        [Theory]
        [InlineData("versionDate=True|Date=45000.75", "D{0}")]
        [InlineData("versionDateTime=True|Date=45000|Time=0.003472222222222222", "D2023-03-15T00:05:00")]
        [InlineData("versionChangeset=True|ChangeSet=%TF_TEST_CHANGESET%", "C42")]
        [InlineData("versionWorkspace=True|WorkspaceName=Build;ann", "WBuild;ann")]
        public void VersionSelector(string properties, string version)
        {
            Environment.SetEnvironmentVariable("TF_TEST_CHANGESET", "42");

            Assert.True(Run("BranchAction", ("fromPath=$/Proj/Main|toPath=$/Proj/Dev|" + properties).Split('|')));

            Assert.Equal("/version:" + string.Format(version, new DateTime(2023, 3, 15).ToShortDateString()), LastArguments()[3]);
        }

        [Fact]
        public void PathNamesAreSplitOnLinesAndTabs()
        {
            // CR, LF and tab all split names. Empty entries vanish and outer spaces are trimmed,
            // but the space inside a name stays.
            Assert.True(Run("LockAction", "Pathnames=a.txt\r\n\r\n b.txt\tc d.txt\n\t\n"));

            Assert.Equal(new[] { "lock", "a.txt", "b.txt", "c d.txt", "/lock:none", "/noprompt" }, LastArguments());
        }

        [Fact]
        public void NoPathNamesFailsBeforeTf()
        {
            Assert.False(Run("LockAction", "Pathnames=\n\t\n"));

            Assert.Contains("No pathnames were found.", Output);
            Assert.Empty(Calls);
        }

        [Fact]
        public void EmptyRequiredFieldFailsBeforeTf()
        {
            Assert.False(Run("MapWorkFolderAction", "remotePath=$/Proj"));

            Assert.Contains("Local folder to map", Output);
            Assert.Empty(Calls);
        }

        [Fact]
        public void TfRunsInTheDefaultWorkspacePath()
        {
            Environment.SetEnvironmentVariable("TF_TEST_ROOT", StateDir);
            string workspace = Directory.CreateDirectory(Path.Combine(StateDir, "ws")).FullName;

            // %TF_TEST_ROOT% expands from the environment, and tf must start in the created
            // folder.
            Assert.True(Run("LockAction", "Pathnames=a.txt", "defaultWorkspacePath=%TF_TEST_ROOT%/ws"));

            Assert.Equal(workspace, Calls[0][0]);
        }
    }
}
