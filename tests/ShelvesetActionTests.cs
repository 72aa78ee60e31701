/*
 * Checks the tf arguments for shelving, unshelving and deleting a shelveset, where an owner is
 * joined to the name with a semicolon.
 */
using System.IO;
using Xunit;

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    public class ShelvesetActionTests : ActionTestBase
    {
        [Fact]
        public void ShelveMovesPathNames()
        {
            Run("CheckOutAction", "Pathnames=a.txt\nb.txt");

            Assert.True(Run("ShelveAction", "shelvesetname=Work", "move=True", "Comment=wip", "usePathNames=True", "Pathnames=a.txt\nb.txt"));

            Assert.Equal(new[] { "shelve", "/move", "/comment:wip", "Work", "a.txt", "b.txt", "/noprompt" }, LastArguments());
            // After /move, the pending file in the state folder must be gone.
            Assert.False(File.Exists(Path.Combine(StateDir, "pending")));
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void UnshelveAnothersShelveset()
        {
            Assert.True(Run("UnshelveAction", "shelvesetname=Work", "useOwner=True", "Owner=ann"));

            // useOwner with Owner ann gives Work;ann, and unshelve adds /recursive although no
            // recursion was asked for.
            Assert.Equal(new[] { "unshelve", "Work;ann", "/recursive", "/noprompt" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void DeleteShelveSet()
        {
            Assert.True(Run("DeleteShelveSetAction", "shelvesetname=Work", "useOwner=True", "Owner=ann"));

            // Deleting is shelve /delete, with no /noprompt.
            Assert.Equal(new[] { "shelve", "/delete", "Work;ann" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }
    }
}
