using System.IO;
using Xunit;

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    public class BaseActionRuleTests : ActionTestBase
    {
        [Fact]
        public void ValidationStopsARunWithoutTf()
        {
            Assert.False(Run("CheckOutAction", "Pathnames=a.txt", "ExecutablePath=" + Path.Combine(StateDir, "no-tf")));

            Assert.Contains("Validation error: Executable Path: The executable path could not be found.", Output);
            Assert.Empty(Calls);
        }
    }
}
