/*
 * Checks the exact arguments and order that tf receives for branch, merge, label and unlabel, and
 * that each run logs success.
 */
using Xunit;

namespace RentaRel.TeamFoundation.SourceControl.Tests
{
    public class BranchAndLabelActionTests : ActionTestBase
    {
        [Fact]
        public void BranchFromALabel()
        {
            Assert.True(Run("BranchAction", "fromPath=$/Proj/Main", "toPath=$/Proj/Release 1", "versionLabel=True", "Label=v1"));

            // A path with a space reaches tf as one argument, and versionLabel with Label v1
            // becomes /version:Lv1.
            Assert.Equal(new[] { "branch", "$/Proj/Main", "$/Proj/Release 1", "/version:Lv1", "/noget", "/lock:none", "/noprompt" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void MergeBaseless()
        {
            Assert.True(Run("MergeAction", "fromPath=$/Proj/Main", "toPath=$/Proj/Release 1", "recursePathNames=True", "baseless=True", "preview=True"));

            // No version property is passed, yet /version:T is expected. /recursive, /preview and
            // /baseless come before the two paths, which go last.
            Assert.Equal(new[] { "merge", "/recursive", "/version:T", "/preview", "/baseless", "/noprompt", "$/Proj/Main", "$/Proj/Release 1" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void LabelPathNames()
        {
            Assert.True(Run("LabelAction", "labelname=Release 1", "labelscope=$/Proj", "labelowner=ann", "Pathnames=a.txt\nb.txt",
                "Comment=built", "childReplace=True"));

            // The label name and scope are joined with @ into one argument, and childReplace
            // becomes /child:replace.
            Assert.Equal(new[] { "label", "Release 1@$/Proj", "/owner:ann", "a.txt", "b.txt", "/version:T", "/comment:built", "/child:replace" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void UnlabelPathNames()
        {
            Assert.True(Run("UnlabelAction", "labelname=v1", "Pathnames=a.txt\nb.txt", "recursePathNames=True"));

            // Here /recursive comes before both the label name and the path names.
            Assert.Equal(new[] { "unlabel", "/recursive", "v1", "a.txt", "b.txt" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }
    }
}
