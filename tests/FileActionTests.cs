using Xunit;

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    public class FileActionTests : ActionTestBase
    {
        [Fact]
        public void CheckOutLocksEachPathName()
        {
            Assert.True(Run("CheckOutAction", "Pathnames=a.txt\nsrc/b c.txt", "LockCheckOut=True", "recursePathNames=False"));

            Assert.Equal(new[] { "checkout", "/lock:checkout", "a.txt", "src/b c.txt" }, LastArguments());
            Assert.Contains("Command line: checkout /lock:checkout \"a.txt\" \"src/b c.txt\"", Output);
            Assert.Contains("Success: Done.", Output);
        }
    }
}
