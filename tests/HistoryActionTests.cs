using Xunit;

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    public class HistoryActionTests : ActionTestBase
    {
        [Fact]
        public void LatestVersionSavesTheNewestChangeset()
        {
            for (int i = 0; i < 2; i++)
            {
                Assert.True(Run("CheckOutAction", "Pathnames=a.txt"));
                Assert.True(Run("CheckInAction", "Comment=change " + i));
            }

            Assert.True(Run("LatestVersionAction", "SaveToVariable=LATEST"));

            Assert.Equal(new[] { "history", "*", "/recursive", "/noprompt" }, LastArguments());
            Assert.Contains("Variable LATEST = 2", Output);
        }
    }
}
