/*
 * Checks the actions that read tf history: the newest changeset number saved to a variable, the
 * formatted history saved as text, and failure when there is no changeset.
 */
using System.IO;
using Xunit;

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    public class HistoryActionTests : ActionTestBase
    {
        [Fact]
        public void LatestVersionSavesTheNewestChangeset()
        {
            // Two check-out and check-in rounds leave changesets 1 and 2.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(Run("CheckOutAction", "Pathnames=a.txt"));
                Assert.True(Run("CheckInAction", "Comment=change " + i));
            }

            Assert.True(Run("LatestVersionAction", "SaveToVariable=LATEST"));

            Assert.Equal(new[] { "history", "*", "/recursive", "/noprompt" }, LastArguments());
            Assert.Contains("Variable LATEST = 2", Output);
        }

        [Fact]
        public void HistorySavesTfsOutput()
        {
            // Each tab-separated line is one changeset for the stub tf: number, user, date and
            // comment.
            File.WriteAllText(Path.Combine(StateDir, "changesets"), "1\tann\t2026-12-01\tfirst\n2\tbob\t2026-12-02\tsecond\n");

            Assert.True(Run("HistoryAction", "ItemSpec=$/Proj/Main Line", "HistoryLimit=5", "Recursive=True", "User=bob",
                "BriefFormat=True", "SaveToVariable=HISTORY"));

            Assert.Equal(new[] { "history", "/stopafter:5", "/recursive", "/user:bob", "/noprompt", "$/Proj/Main Line" }, LastArguments());
            // Expects a header, a dashed line, then rows newest first with padded columns. The
            // item spec, space and all, goes last.
            Assert.Matches(@"Variable HISTORY = Changeset .*\n-+.*\n2 +bob +2026-12-02 second\n1 +ann", Output);
        }

        [Fact]
        public void LatestVersionWithoutChangesetsFails()
        {
            Assert.False(Run("LatestVersionAction", "SaveToVariable=LATEST"));

            // Each line of tf's output is logged as its own Fail message, and no variable is set.
            Assert.Contains("Fail: No version number was found in the following output from TF.exe:\nFail: Changeset", Output);
            Assert.DoesNotContain("Variable LATEST", Output);
        }
    }
}
