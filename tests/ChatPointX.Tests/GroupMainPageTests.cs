/*
 * Runs the group workspace through the shared screen helpers against the in-process server,
 * checking rendered text together with server.State (Groups, Folders, Files, FileBytes).
 * OpenGeneral signs in as Olivia and opens General. UploadIntoShared and ActOnWelcome build on it,
 * while StartInShared resumes an account already signed in through the API. The forward tests
 * switch to a second signed-in account, in one case on a second server host, and then check where
 * copies landed. File tests seed temp files with random suffixes; the plan is raised only where a
 * paid feature is needed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ChatPointX.Droid.Services;
using ChatPointX.Helpers;
using ConsoleScreen;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The group workspace (GroupMainPage), opened from My groups after signing in: its folders and
    /// files, a sub-folder, an upload given with `file PATH`, a download.
    /// </summary>
    public class GroupMainPageTests : ScreenTest
    {
        /// <summary>Signs in as the owner and opens General from My groups.</summary>
        static string OpenGeneral()
        {
            // Olivia needs no 2FA step. Tab 2 is My groups, where tapping the row opens the
            // workspace.
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", "olivia");
            Type("[Password]", "owner-pass");
            Tap("button Sign in");
            Do("tab 2");
            Tap("| General |");
            return Do("wait 1");
        }

        /// <summary>Uploads the file as a document into General's Shared folder.</summary>
        static string UploadIntoShared(string path)
        {
            OpenGeneral();
            // The spaces around Shared make the tap hit the folder element rather than "[Current
            // folder: Shared]".
            Tap(" Shared ");
            Do("wait 1");
            // The file command has to come before Upload, so that the "Document" answer picks this
            // path.
            Do("file " + path);
            Tap("toolbar Upload");
            Do("answer Document");
            return Do("wait 2");
        }

        /// <summary>Starts the app on the account signed in last and opens General's Shared folder.</summary>
        static void StartInShared()
        {
            // No credentials are typed, so the app starts on the account saved by the last
            // sign-in.
            Start();
            Do("tab 2");
            Do("wait 1");
            Tap("| General |");
            Do("wait 1");
            Tap(" Shared ");
            Do("wait 1");
        }

        /// <summary>Forwards what is selected to Adam's signed-in account and receives it in his Admins group.</summary>
        static string ForwardToAdamAndReceiveInAdmins()
        {
            // Choosing Adam's account switches the app to it. The Receive here button then shows
            // in his Admins group while the forward is pending.
            Tap("| Forward to another signed-in account");
            Tap("Adam Admin");
            Do("wait 2");
            Do("tab 2");
            WaitFor("| Admins");
            Tap("| Admins");
            WaitFor("button Receive here");
            Tap("button Receive here");
            return Do("wait 3");
        }

        /// <summary>
        /// Returns the first matching line; First throws when none matches.
        /// </summary>
        static string Line(string screen, string text) => screen.Split('\n').First(l => l.Contains(text));

        /// <summary>Taps the thing (N.i.k) that shows the text, in the list row that holds rowText.</summary>
        static string TapInRow(string rowText, string text)
        {
            // Same row-part indexing as in DetailsTests: the 1-based index of the first part
            // containing text becomes N.k, and a miss gives N.0.
            var row = Number(rowText);
            var parts = Line(Screen.Current.Render(), rowText).Substring(row.Length + 1).Split(" | ");
            return Do($"tap {row}.{Array.FindIndex(parts, p => p.Contains(text)) + 1}");
        }

        [Fact]
        public void OpenAGroupListsItsFolders()
        {
            var screen = OpenGeneral();

            Assert.EndsWith("/GroupMainPage", PathOf(screen));
            Assert.Contains("title: General", screen);
            // The leading newline anchors element 10.1 at the start of a line, so it can't match
            // within a longer number.
            Assert.Matches(@"\n10\.1 Shared \|", screen);
        }

        [Fact]
        public void OpenAFolderShowItsFullPathAndGoUp()
        {
            OpenGeneral();
            var screen = Tap(" Shared ");
            Do("wait 1");
            screen = Screen.Current.Render();
            Assert.Contains("[Current folder: Shared]", screen);
            Assert.Contains("welcome.pdf", screen);

            // Tapping the current-folder entry switches it to the full path, group name first.
            screen = TapInRow("[Current folder: Shared]", "Current folder");
            Assert.Contains("[General/Shared]", screen);

            // ".." goes up a level, where Shared is listed again and its file is not.
            Tap(" .. ");
            screen = Do("wait 2");
            Assert.False(screen.Contains("welcome.pdf"), screen);
            Assert.Contains(" Shared ", screen);
        }

        [Fact]
        public void AConferencesGroupOpensItsOwnChatAndTheConferenceChat()
        {
            // Olivia's team joins conference 4001. Quick chat opens the team's own chat, and
            // Conference opens the conference's chat with its messages.
            server.State.Groups.Add(new ValnoDorServer.Group { Id = 4503, CompanyCode = "ACMEX", Name = "Rollout team", OwnerId = 101, MemberIds = { 101 }, ConferenceId = 4001 });
            OpenGeneral();
            Do("back");
            Tap("| Device Rollout |");
            Do("wait 1");

            var screen = Tap("button Quick chat now");
            Assert.Contains("title: Rollout team", screen);
            Do("back");
            Tap("button Conference");
            screen = Do("wait 1");

            Assert.Contains("title: Device Rollout", screen);
            Assert.Contains("Welcome to the rollout conference.", screen);
        }

        [Fact]
        public void SearchInThisGroupStartsFilteredToIt()
        {
            OpenGeneral();
            var screen = Tap("toolbar Search");

            Assert.EndsWith("/GroupMainPage/SearchTabbedPage/SearchDocumentPage", PathOf(screen));
            // Search opened from a group starts with that group already chosen as the filter.
            Assert.Contains("button General", screen);
        }

        [Fact]
        public void UploadAFileGivenOnTheScreen()
        {
            var path = Path.Combine(Path.GetTempPath(), "gm-upload-" + Guid.NewGuid().ToString("N")[..8] + ".txt");
            File.WriteAllText(path, "minutes of the meeting");
            var screen = UploadIntoShared(path);

            var name = Path.GetFileName(path);
            Assert.Contains(name, screen);
            Assert.DoesNotContain("Uploading", screen);
            var file = server.State.Files.Single(f => f.Name == name);
            // The stored bytes, read as UTF-8, must equal the text written to the temp file.
            Assert.Equal("minutes of the meeting", System.Text.Encoding.UTF8.GetString(server.State.FileBytes[file.Id]));
        }

        [Fact]
        public void CreateASubFolder()
        {
            OpenGeneral();
            Tap(" Shared ");
            Do("wait 1");

            Tap("toolbar New sub-folder");
            Type("[New sub-folder]", "Reports");
            var screen = Tap("button Create");
            Do("wait 1");

            Assert.Contains(" Reports ", Screen.Current.Render());
            var shared = server.State.Folders.Single(f => f.Name == "Shared");
            // The new folder must be a child of Shared on the server, not just shown on screen.
            Assert.Contains(server.State.Folders, f => f.Name == "Reports" && f.ParentId == shared.Id);
        }

        [Fact]
        public void DownloadAFile()
        {
            OpenGeneral();
            Tap(" Shared ");
            Do("wait 1");

            TapInRow("welcome.pdf", "button Download");
            Do("wait 2");

            var file = server.State.Files.Single(f => f.Name == "welcome.pdf");
            // DownloadService derives the local path from host, file id and name. The file
            // existing there proves the download finished.
            var local = new DownloadService().GetLocalFilePath(Settings.CompanyHost, file.Id, file.Name);
            Assert.True(File.Exists(local), local + "\n" + Screen.Current.Render());
        }

        /// <summary>Opens Shared and the action list of welcome.pdf, then taps the action.</summary>
        static string ActOnWelcome(string action)
        {
            // Opens the "…" action list of welcome.pdf in Shared and taps the row named by the
            // action.
            OpenGeneral();
            Tap(" Shared ");
            Do("wait 1");
            TapInRow("welcome.pdf", "button …");
            return Tap("| " + action);
        }

        [Fact]
        public void RenameAFile()
        {
            ActOnWelcome("Rename");
            // Only the base name is typed; "handbook" keeps the extension and becomes
            // handbook.pdf.
            Type("[Name]", "handbook");
            Tap("button Rename");
            var screen = Do("wait 1");

            Assert.Contains("handbook.pdf", screen);
            Assert.Contains(server.State.Files, f => f.Name == "handbook.pdf");
        }

        [Fact]
        public void RemoveAFileToTheRecycleBin()
        {
            ActOnWelcome("Remove");
            // Answer 1 picks the first option of the removal prompt. The file stays in state but
            // is flagged Removed.
            Do("answer 1");
            var screen = Do("wait 1");

            Assert.DoesNotContain("welcome.pdf", screen);
            Assert.True(server.State.Files.Single(f => f.Name == "welcome.pdf").Removed);
        }

        [Fact]
        public void AFilesNameAtopItsActionsOpensItsDetails()
        {
            ActOnWelcome("Related messages");
            Assert.EndsWith("/GroupMainPage/SearchMessageResultPage", PathOf(Do("wait 1")));
            Do("back");
            TapInRow("welcome.pdf", "button …");
            // The file's name shown above its actions opens FileDetailPage.
            Tap("welcome.pdf (tap)");

            Assert.EndsWith("/GroupMainPage/FileDetailPage", PathOf(Do("wait 1")));
        }

        [Fact]
        public void MoveAFileIntoASubFolder()
        {
            OpenGeneral();
            Tap(" Shared ");
            Do("wait 1");
            Tap("toolbar New sub-folder");
            Type("[New sub-folder]", "Reports");
            Tap("button Create");
            Do("wait 1");

            TapInRow("welcome.pdf", "button …");
            Tap("| Move");
            Tap(" Reports ");
            Do("wait 1");
            Tap("button Move here");
            var screen = Do("wait 1");

            var reports = server.State.Folders.Single(f => f.Name == "Reports");
            // Moving reassigns the file's FolderId to the new Reports folder.
            Assert.Equal(reports.Id, server.State.Files.Single(f => f.Name == "welcome.pdf").FolderId);
            Assert.Contains("welcome.pdf", screen);
        }

        /// <summary>Starts selection mode, marks the row that shows the text, and opens the actions.</summary>
        static string SelectAndAct(string rowText)
        {
            // Turns on selection mode, marks the row, and opens the actions for everything
            // selected so far.
            Tap("toolbar Select documents");
            Tap(rowText);
            return Tap("button Actions");
        }

        [Fact]
        public void CopyAFileToAnotherFolder()
        {
            OpenGeneral();
            Tap(" Shared ");
            Do("wait 1");
            SelectAndAct("welcome.pdf");
            Tap("| Copy");
            // ".." from Shared leads to the group's top folder. The copy lands there (folder 1001)
            // with the same bytes as file 3001.
            Tap(" .. ");
            Do("wait 1");
            Tap("button Copy here");
            var screen = Do("wait 1");

            Assert.Contains("welcome.pdf", screen);
            var copy = server.State.Files.Single(f => f.Name == "welcome.pdf" && f.FolderId == 1001);
            Assert.Equal(server.State.FileBytes[3001], server.State.FileBytes[copy.Id]);
        }

        [Fact]
        public async System.Threading.Tasks.Task PublicShareLinkOnAPaidPlan()
        {
            server.State.SetPlan("ACMEX", "P");
            ActOnWelcome("Public share link");
            // Turning on the switch makes the share external; Save stores it.
            Do($"toggle {Number("switch off")}");
            var screen = Tap("button Save");
            Do("wait 1");

            var share = server.State.Files.Single(f => f.Id == 3001).Share;
            Assert.True(share.External);
            // The public link is the company host followed by the share's tag; Copy link must put
            // exactly that on the clipboard.
            var link = Settings.CompanyHost + share.Tag;
            Assert.Contains(link, Screen.Current.Render());
            Tap("button Copy link");
            Assert.Equal(link, await Xamarin.Essentials.Clipboard.GetTextAsync());
            Tap("button Open link");
            Assert.DoesNotContain("Exception", Tap("button Share"));
        }

        [Fact]
        public void CopyAContactsFileToMyStorage()
        {
            OpenGeneral();
            Do("back");
            // Tab 3 lists contacts. A file in Dora's folder offers Copy to my storage, and the
            // copy lands in folder 5002 with Olivia (101) as uploader.
            Do("tab 3");
            Tap("| Dora Device");
            Tap(" Device list ");
            Do("wait 1");
            Tap("devices.xlsx");
            Tap("| Copy to my storage");
            Tap("button Copy here");
            var screen = Do("wait 1");

            Assert.Contains("devices.xlsx", screen);
            Assert.Contains(server.State.Files, f => f.Name == "devices.xlsx" && f.FolderId == 5002 && f.UploaderId == 101);
        }

        [Fact]
        public void ForwardAFileToAnotherGroup()
        {
            OpenGeneral();
            Tap(" Shared ");
            Do("wait 1");
            SelectAndAct("welcome.pdf");
            // Forward opens All groups to choose a target. In Admins a banner names the file until
            // Receive here.
            var screen = Tap("| Forward");
            Assert.EndsWith("/AllGroups", PathOf(screen));

            screen = Tap("| Admins");
            Assert.Contains("Forwarding: welcome.pdf", screen);
            Tap("button Receive here");
            screen = Do("wait 2");

            Assert.Contains("welcome.pdf", screen);
            Assert.Contains(server.State.Files, f => f.Name == "welcome.pdf" && f.FolderId == 1002);
        }

        [Fact]
        public async System.Threading.Tasks.Task ReceiveAFileForwardedFromAnotherSignedInAccount()
        {
            // Olivia signs in last, so StartInShared resumes as her while Adam's account stays
            // available to switch to.
            await SignInThroughApi("adam", "admin-pass");
            await SignInThroughApi("olivia", "owner-pass");
            StartInShared();
            SelectAndAct("welcome.pdf");
            var screen = ForwardToAdamAndReceiveInAdmins();

            Assert.Equal("adam", Settings.LoginName);
            Assert.Contains("welcome.pdf", screen);
            // After receiving, the app is on Adam's account and the copy is uploaded by him (102)
            // into Admins (1002).
            Assert.Contains(server.State.Files, f => f.Name == "welcome.pdf" && f.FolderId == 1002 && f.UploaderId == 102);
        }

        [Fact]
        public async System.Threading.Tasks.Task ReceiveAFileAndANoteFromAnAccountOnAnotherHost()
        {
            // Port 0 lets the system choose a free port for the second host. Adam signs in through
            // that host's directory, so his account lives there.
            await using var other = await ValnoDorServer.ServerHost.StartAsync("http://[::1]:0");
            Settings.DirectoryUrl = other.DirectoryUrl;
            await SignInThroughApi("adam", "admin-pass");
            // A sign-in to the company in use keeps its host; this one asks the directory.
            Settings.CompanyCode = "";
            Settings.DirectoryUrl = server.DirectoryUrl;
            await SignInThroughApi("olivia", "owner-pass");
            StartInShared();
            Tap("toolbar New note");
            Type("[New note]", "Minutes");
            Tap("button Create");
            Do("wait 1");
            // The note's content is set directly on the server, so the forward carries known text.
            server.State.Files.Single(f => f.Name == "Minutes").NoteContent = "<p>Decided: ship it.</p>";

            Tap("toolbar Select documents");
            Tap("welcome.pdf");
            SelectAndAct("Minutes");
            ForwardToAdamAndReceiveInAdmins();

            // Switching to Adam moves the app to the other host. Both the file bytes and the note
            // content must arrive there.
            Assert.Equal(other.BaseAddress, Settings.CompanyHost);
            var file = other.State.Files.Single(f => f.Name == "welcome.pdf" && f.FolderId == 1002);
            Assert.Equal(server.State.FileBytes[3001], other.State.FileBytes[file.Id]);
            Assert.Equal("<p>Decided: ship it.</p>", other.State.Files.Single(f => f.Name == "Minutes" && f.FolderId == 1002).NoteContent);
        }

        [Fact]
        public void TurnOnVersionControlForSelectedFiles()
        {
            server.State.SetPlan("ACMEX", "P");
            var path = Path.Combine(Path.GetTempPath(), "gm-budget-" + Guid.NewGuid().ToString("N")[..8] + ".xlsx");
            File.WriteAllText(path, "budget");
            UploadIntoShared(path);

            Tap("toolbar Select documents");
            Tap("welcome.pdf");
            // The first 10 characters of "gm-budget-xxxxxxxx.xlsx" are "gm-budget-", which is
            // enough to find the uploaded row.
            SelectAndAct(Path.GetFileName(path)[..10]);
            Tap("| Turn on version control");
            Do("wait 1");

            // Both selected files in Shared (folder 2001) must have version control turned on.
            Assert.All(server.State.Files.Where(f => f.FolderId == 2001), f => Assert.True(f.ArchOn, f.Name));
        }

        [Fact]
        public void FreePlanOffersNoShareLinkNorVersionControl()
        {
            OpenGeneral();
            Tap(" Shared ");
            Do("wait 1");
            var screen = TapInRow("welcome.pdf", "button …");

            // On the plan a test starts with, the action list offers Copy but neither share links
            // nor version control.
            Assert.Contains("| Copy", screen);
            Assert.DoesNotContain("Public share link", screen);
            Assert.DoesNotContain("version control", screen, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void AFileOverTheUploadLimitIsRefused()
        {
            var path = Path.Combine(Path.GetTempPath(), "gm-big-" + Guid.NewGuid().ToString("N")[..8] + ".bin");
            // 10 * 1048576 + 1 = 10485761 bytes, one byte over the limit. The check must refuse
            // the file before any upload.
            File.WriteAllBytes(path, new byte[10 * 1048576 + 1]);
            OpenGeneral();

            Do("file " + path);
            Tap("toolbar Upload");
            var screen = Do("answer Document");
            File.Delete(path);

            Assert.Contains("larger than the 10 MB upload limit", screen);
            Assert.DoesNotContain(server.State.Files, f => f.Name == Path.GetFileName(path));
        }

        [Fact]
        public void ACopyIntoItsOwnFolderGetsAFreeNameAndARenameOntoATakenNameIsRefused()
        {
            OpenGeneral();
            Tap(" Shared ");
            Do("wait 1");
            SelectAndAct("welcome.pdf");
            Tap("| Copy");
            Tap("button Copy here");
            var screen = Do("wait 1");
            // Copying into the same folder picks a free name by adding " (2)" before the
            // extension.
            Assert.Contains("welcome (2).pdf", screen);

            TapInRow("welcome (2).pdf", "button …");
            Tap("| Rename");
            Type("[Name]", "WELCOME");
            Tap("button Rename");
            screen = Do("wait 1");

            Assert.Contains("welcome (2).pdf", screen);
            // Renaming to "WELCOME" would give a name that differs from welcome.pdf only in case.
            // It is refused, and both names stay as they were.
            Assert.Equal(new[] { "welcome (2).pdf", "welcome.pdf" }, server.State.Files.Where(f => f.FolderId == 2001).Select(f => f.Name).OrderBy(n => n));
        }

        [Fact]
        public void AWrongConfirmTextDeletesNothing()
        {
            OpenGeneral();
            Tap("toolbar More");
            Do("answer Delete group");

            // A near miss such as "1001" or "01002" never shows the Delete button, so Cancel is
            // the only way out and the group survives.
            var screen = Type("entry []", "1001");
            Assert.DoesNotContain("button Delete", screen);
            screen = Type("entry []", "01002");
            Assert.DoesNotContain("button Delete", screen);
            Tap("button Cancel");

            Assert.Contains(server.State.Groups, g => g.Id == 1001);
            Assert.EndsWith("/GroupMainPage", PathOf(Screen.Current.Render()));
        }

        [Fact]
        public void DeleteAGroupAfterTheConfirmText()
        {
            OpenGeneral();
            Tap("toolbar More");
            var screen = Do("answer Delete group");
            // The prompt names the exact text to type; only that text brings up Delete.
            Assert.Contains("type 01001 below", screen);

            Type("entry []", "01001");
            screen = Tap("button Delete");
            Do("wait 1");
            screen = Screen.Current.Render();

            // After deletion the app returns to My groups, and group 1001 is gone from both the
            // server and the list.
            Assert.EndsWith("/MyGroups", PathOf(screen));
            Assert.DoesNotContain(server.State.Groups, g => g.Id == 1001);
            Assert.DoesNotContain("General", screen);
        }
    }
}
