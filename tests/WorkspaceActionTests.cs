using Xunit;

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    public class WorkspaceActionTests : ActionTestBase
    {
        [Fact]
        public void CreateWorkspaceThenUnmapsTheDefaultFolder()
        {
            Assert.True(Run("CreateWorkspaceAction", "workspace=Build Box", "workspaceowner=ann", "serverName=http://tfs:8080/tfs"));

            Assert.Equal(new[] { "workspace", "/new", "/noprompt", "/s:http://tfs:8080/tfs", "Build Box;ann" }, Calls[0][1..]);
            Assert.Equal(new[] { "workfold", "/unmap", "/workspace:Build Box;ann", "/noprompt", "/server:http://tfs:8080/tfs", "$/" }, Calls[1][1..]);
            Assert.Contains("Success: Done.", Output);
        }
    }
}
