/*
 * Checks the tf arguments, their order and the log for each action that works on files or path
 * names. The stub tf keeps pending changes in the state folder, so check-in tests first run
 * CheckOutAction. Without that, tf reports no pending changes. Later tests cover check-in notes
 * sent through a temporary file, and a workspace folder that Get creates and removes again when tf
 * fails.
 */
using System;
using System.IO;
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
            // The logged command line quotes every path, even a.txt, while tf receives each one
            // whole and without quotes.
            Assert.Contains("Command line: checkout /lock:checkout \"a.txt\" \"src/b c.txt\"", Output);
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void AddPathNames()
        {
            Assert.True(Run("AddAction", "Pathnames=a.txt\nb.txt", "NoIgnore=True", "recursePathNames=True"));

            // Add keeps its capital A, and its switches follow the path names.
            Assert.Equal(new[] { "Add", "a.txt", "b.txt", "/lock:none", "/noprompt", "/noignore", "/recursive" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void CheckInPathNames()
        {
            // The check-out leaves pending changes, so the check-in below makes changeset 1.
            Run("CheckOutAction", "Pathnames=a.txt\nb.txt");

            Assert.True(Run("CheckInAction", "Comment=fix \"it\"", "usePathNames=True", "Pathnames=a.txt\nb.txt",
                "Override=True", "OverrideReason=urgent", "Bypass=True"));

            // The comment's own quotes reach tf unchanged inside a single /comment: argument.
            Assert.Equal(new[] { "checkin", "/comment:fix \"it\"", "/noprompt", "/override:urgent", "a.txt", "b.txt", "/bypass" }, LastArguments());
            Assert.Contains("Changeset #1 checked in.", Output);
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void DeletePathNames()
        {
            Assert.True(Run("DeleteAction", "Pathnames=a.txt\nb.txt", "LockCheckIn=True"));

            Assert.Equal(new[] { "delete", "/lock:checkin", "a.txt", "b.txt" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void GetPathNamesIntoTheWorkspaceFolder()
        {
            // The folder name holds a space. tf must start in that folder, and versionLatest adds
            // no /version argument.
            string workspace = Directory.CreateDirectory(Path.Combine(StateDir, "work space")).FullName;

            Assert.True(Run("GetAction", "usePathNames=True", "Pathnames=a.txt\nb.txt", "versionLatest=True", "All=True",
                "Overwrite=True", "useCustomWorkspacePath=True", "customWorkspacePath=" + workspace));

            Assert.Equal(workspace, Calls[0][0]);
            Assert.Equal(new[] { "get", "a.txt", "b.txt", "/all", "/overwrite", "/noprompt" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void LockPathNames()
        {
            Assert.True(Run("LockAction", "Pathnames=a.txt\nb.txt", "LockCheckOut=True", "recursePathNames=True"));

            Assert.Equal(new[] { "lock", "a.txt", "b.txt", "/lock:checkout", "/noprompt", "/recursive" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void RenameFile()
        {
            Assert.True(Run("RenameAction", "fromPath=old.txt", "toPath=new name.txt"));

            Assert.Equal(new[] { "rename", "/lock:none", "old.txt", "new name.txt" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void ResolvePathNames()
        {
            Assert.True(Run("ResolveAction", "Pathnames=a.txt\nb.txt", "Mode=KeepYours"));

            Assert.Equal(new[] { "resolve", "a.txt", "b.txt", "/noprompt", "/auto:KeepYours" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void UndeletePathNames()
        {
            Assert.True(Run("UndeleteAction", "Pathnames=a.txt\nb.txt", "recursePathNames=True", "useNewName=True", "newname=new name"));

            // useNewName with newname gives one /newname:new name argument, placed before
            // /recursive.
            Assert.Equal(new[] { "undelete", "/noget", "/lock:none", "/newname:new name", "/recursive", "a.txt", "b.txt" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Fact]
        public void UndoChangesOfPathNames()
        {
            Assert.True(Run("UndoChangesAction", "usePathNames=True", "Pathnames=a.txt\nb.txt", "recursePathNames=True"));

            Assert.Equal(new[] { "undo", "/recursive", "a.txt", "b.txt", "/noprompt" }, LastArguments());
            Assert.Contains("Success: Done.", Output);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CheckInWithNoPendingChangesFailsOnlyWhenAsked(bool failIfNoFilesToCheckIn)
        {
            // bool.ToString gives True or False for the property. No check-out runs first, so tf
            // reports no pending changes. The action still calls tf, and it succeeds unless
            // failIfNoFilesToCheckIn is True.
            Assert.Equal(!failIfNoFilesToCheckIn, Run("CheckInAction", "failIfNoFilesToCheckIn=" + failIfNoFilesToCheckIn));

            Assert.Equal("checkin", LastArguments()[0]);
            Assert.Contains("There are no pending changes.", Output);
        }

        [Fact]
        public void CheckInNotesReachTfThroughATemporaryFile()
        {
            Run("CheckOutAction", "Pathnames=a.txt");

            Assert.True(Run("CheckInAction", "Notes=Code Reviewer=\"ann\"\r\nSecurity Reviewer=bob\r\nand \"carl\""));

            // Substring(8) drops the "/notes:@" prefix. The file must be gone once the action
            // returns.
            string notesFile = Array.Find(LastArguments(), argument => argument.StartsWith("/notes:@")).Substring(8);
            Assert.False(File.Exists(notesFile));
            // Quotes become apostrophes, and each note ends with a semicolon followed by CR LF. A
            // line without '=' joins the note before it with Environment.NewLine. The text is read
            // from notes-1, the copy the stub tf saved.
            Assert.Equal("Code Reviewer='ann';\r\nSecurity Reviewer=bob" + Environment.NewLine + "and 'carl';",
                File.ReadAllText(Path.Combine(StateDir, "notes-1")));
        }

        [Fact]
        public void CheckInNoteWithoutAFieldNameFailsBeforeTf()
        {
            // The first line has no '=' and no note before it to join, so the action must fail,
            // naming that line, before starting tf.
            Assert.False(Run("CheckInAction", "Notes=reviewed\r\nCode Reviewer=ann"));

            Assert.Contains("Checkin Note is not in format FieldName=FieldValue : \"reviewed\"", Output);
            Assert.Empty(Calls);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GetCreatesAMissingWorkspaceFolderAndRemovesItWhenTfFails(bool tfFails)
        {
            string workspace = Path.Combine(StateDir, "new workspace");

            // /bin/false exits with a non-zero status, so this row needs a system that has it.
            Assert.Equal(!tfFails, Run("GetAction", "useCustomWorkspacePath=True", "customWorkspacePath=" + workspace,
                "ExecutablePath=" + (tfFails ? "/bin/false" : Tf)));

            // On failure the created folder must be removed and no get call recorded; ?[0] turns
            // the missing call into null. On success, get must run inside the new folder.
            Assert.Equal(!tfFails, Directory.Exists(workspace));
            Assert.Equal(tfFails ? null : workspace, Array.Find(Calls, call => call[1] == "get")?[0]);
        }
    }
}
