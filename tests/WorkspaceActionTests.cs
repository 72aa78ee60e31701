/*
 * Runs each workspace and work-folder action by name with key=value parameters, then checks the
 * command lines it issued (in order, through Calls), the printed Output and the returned success
 * flag. Each Calls entry starts with a working directory followed by the arguments, so most
 * assertions compare only the slice from index 1. A "workspaces" file in StateDir lists the
 * workspaces that count as existing; tests seed it before a run or read it back afterwards.
 */
using System.IO;
using Xunit;

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    public class WorkspaceActionTests : ActionTestBase
    {
        [Fact]
        public void CreateWorkspaceThenUnmapsTheDefaultFolder()
        {
            Assert.True(Run("CreateWorkspaceAction", "workspace=Build Box", "workspaceowner=ann", "serverName=http://tfs:8080/tfs"));

            // Creation comes first, with the owner appended after ";" and the server passed as
            // /s:.
            Assert.Equal(new[] { "workspace", "/new", "/noprompt", "/s:http://tfs:8080/tfs", "Build Box;ann" }, Calls[0][1..]);
            // The unmap of "$/" then targets the same workspace but passes the server as /server:
            // instead.
            Assert.Equal(new[] { "workfold", "/unmap", "/workspace:Build Box;ann", "/noprompt", "/server:http://tfs:8080/tfs", "$/" }, Calls[1][1..]);
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void CreateWorkspaceWithoutAServerUnmapsWithoutOne()
        {
            Assert.True(Run("CreateWorkspaceAction", "workspace=Build"));

            // With no serverName and no owner, the unmap omits /server: and names the workspace
            // without a ";owner" suffix.
            Assert.Equal(new[] { "workfold", "/unmap", "/workspace:Build", "/noprompt", "$/" }, Calls[1][1..]);
        }

        [Fact]
        public void DeleteWorkspace()
        {
            File.WriteAllText(Path.Combine(StateDir, "workspaces"), "Build\n");

            Assert.True(Run("DeleteWorkspaceAction", "workspace=Build", "workspaceowner=ann", "serverName=http://tfs:8080/tfs"));

            Assert.Equal(new[] { "workspace", "/delete", "/noprompt", "/s:http://tfs:8080/tfs", "Build;ann" }, LastArguments());
            // Deleting removes the "Build" line, so the state file is left empty.
            Assert.Equal("", File.ReadAllText(Path.Combine(StateDir, "workspaces")));
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void MapWorkFolderRunsInTheLocalFolder()
        {
            string local = Directory.CreateDirectory(Path.Combine(StateDir, "local dir")).FullName;

            Assert.True(Run("MapWorkFolderAction", "localPath=" + local, "remotePath=$/Proj/Main Line", "verifyBeforeMap=True",
                "serverName=http://tfs:8080/tfs", "useWorkspace=True", "workspace=Build"));

            // The first element of a call is its working directory, so the map runs inside the
            // local folder. The folder name contains a space, so the whole path must arrive as one
            // argument.
            Assert.Equal(local, Calls[0][0]);
            Assert.Equal(new[] { "workfold", "/map", "/s:http://tfs:8080/tfs", "/workspace:Build", "$/Proj/Main Line", local }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void UnmapWorkFolder()
        {
            string local = Directory.CreateDirectory(Path.Combine(StateDir, "local dir")).FullName;

            Assert.True(Run("UnmapWorkFolderAction", "localPath=" + local, "useWorkspace=True", "workspace=Build"));

            Assert.Equal(local, Calls[0][0]);
            // No serverName was given, so no /s: argument appears.
            Assert.Equal(new[] { "workfold", "/unmap", "/workspace:Build", local }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void CloakWorkFolder()
        {
            Assert.True(Run("CloakWorkFolderAction", "remotePath=$/Proj/Big Folder", "serverName=http://tfs:8080/tfs",
                "useWorkspace=True", "workspace=Build"));

            // Cloak puts the remote path before /s: and /workspace:, whereas map puts it after
            // them.
            Assert.Equal(new[] { "workfold", "/cloak", "$/Proj/Big Folder", "/s:http://tfs:8080/tfs", "/workspace:Build" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void DecloakWorkFolder()
        {
            Assert.True(Run("DecloakWorkFolderAction", "remotePath=$/Proj/Big Folder", "useWorkspace=True", "workspace=Build Box"));

            Assert.Equal(new[] { "workfold", "/decloak", "$/Proj/Big Folder", "/workspace:Build Box" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CreateAnExistingWorkspaceSucceedsOnlyWhenIgnored(bool ignore)
        {
            File.WriteAllText(Path.Combine(StateDir, "workspaces"), "Build\n");

            Assert.Equal(ignore, Run("CreateWorkspaceAction", "workspace=Build", "IgnoreWorkspaceAlreadyExists=" + ignore));

            // Only one command runs when the workspace already exists, so no unmap follows in
            // either case, and the message is printed whether or not it is ignored.
            Assert.Single(Calls);
            Assert.Contains("The workspace Build already exists", Output);
        }

        [Fact]
        public void CreateWorkspaceFromATemplateKeepsItsMappings()
        {
            Assert.True(Run("CreateWorkspaceAction", "workspace=Build", "WorkspaceTemplate=Main", "TemplateOwner=ann"));

            // With a template, the single call shows that no unmap of "$/" follows, so the
            // template's mappings stay in place.
            Assert.Equal(new[] { "workspace", "/new", "/noprompt", "/template:Main;ann", "Build" }, Assert.Single(Calls)[1..]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteAMissingWorkspaceSucceedsOnlyWhenIgnored(bool ignore)
        {
            // No workspaces file is seeded here, so "Build" is missing and the result equals the
            // ignore flag.
            Assert.Equal(ignore, Run("DeleteWorkspaceAction", "workspace=Build", "IgnoreWorkspaceNotFound=" + ignore));

            Assert.Contains("TF14061: The workspace Build does not exist.", Output);
        }
    }
}
