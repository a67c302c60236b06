/*
 * Drives the app's group file pages through the text screen against an in-memory server, checking
 * both what each page renders and the server state it changes. Small helpers chain into each
 * other: SignIn sets the company's plan and logs the owner in, OpenGeneral and OpenRecycleBin
 * navigate on from there, and Part and TapInRow turn a row's visible text into the row.part number
 * the screen's tap, type and pick commands expect. Each test first seeds server state, such as
 * removed flags, versions, search values or a generated photo, then navigates, then asserts on
 * both the screen text and the server lists.
 */
using System;
using System.Linq;
using ConsoleScreen;
using SkiaSharp;
using ValnoDorServer;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The group workspace's file pages: the recycle bin, a document's details, its versions, its
    /// search keys and a photo's analysis, each opened the way the app opens it after signing in.
    /// </summary>
    public class FilesTests : ScreenTest
    {
        /// <summary>Olivia signs in, the company's plan set first.</summary>
        string SignIn(string plan = "F")
        {
            // The plan is set before Start so the app reads it when it signs in; pages such as
            // photo analysis and version control depend on it.
            server.State.SetPlan("ACMEX", plan);
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", "olivia");
            Type("[Password]", "owner-pass");
            return Tap("button Sign in");
        }

        /// <summary>Olivia opens General from My groups.</summary>
        string OpenGeneral(string plan = "F")
        {
            SignIn(plan);
            // Tab 2 is the groups list; the wait lets the group's file list load before the caller
            // reads it.
            Do("tab 2");
            Tap("| General |");
            return Do("wait 1");
        }

        /// <summary>The number (N.i.k) of the part of the list row holding rowText that shows text (that is text, if one is).</summary>
        static string Part(string rowText, string text)
        {
            // Example: for the rendered line "3 foo | button (button) | bar", Part(…, "button
            // (button)") takes the parts foo, button (button) and bar, finds an exact match at
            // index 1 and returns "3.2". Without an exact match it uses the first part that
            // contains the text.
            var row = Number(rowText);
            var line = Screen.Current.Render().Split('\n').First(l => l.StartsWith(row + " "));
            var parts = line.Substring(row.Length + 1).Split(" | ");
            var i = Array.IndexOf(parts, text);
            return $"{row}.{(i >= 0 ? i : Array.FindIndex(parts, p => p.Contains(text))) + 1}";
        }

        static string TapInRow(string rowText, string text) => Do("tap " + Part(rowText, text));

        string OpenRecycleBin()
        {
            OpenGeneral();
            // The recycle bin is reached through the More toolbar menu, whose choice is answered
            // by its label.
            Tap("toolbar More");
            Do("answer Recycle bin");
            return Do("wait 1");
        }

        /// <summary>
        /// Both properties look up the seeded item on each read, so tests that set Removed change
        /// the server's own object.
        /// </summary>
        FileItem Welcome => server.State.Files.Single(f => f.Name == "welcome.pdf");
        Folder Shared => server.State.Folders.Single(f => f.Name == "Shared");

        [Fact]
        public void RecycleBinListsRecoversAndDeletesForGood()
        {
            // A removed note in group folder 1001 sits in the bin beside the removed PDF, so the
            // bin must list both a file and a note.
            var note = new FileItem { Id = 3901, FolderId = 1001, Name = "old minutes", IsNote = true, NoteContent = "<p>Minutes</p>", UploaderId = 101, Removed = true };
            server.State.Files.Add(note);
            Welcome.Removed = true;
            var screen = OpenRecycleBin();
            Assert.EndsWith("/GroupMainPage/GroupRecycleBinPage", PathOf(screen));
            Assert.Contains("welcome.pdf", screen);
            Assert.Contains("old minutes", screen);

            // Tapping the row button on a file downloads it, which the server records as a
            // download of that file.
            TapInRow("welcome.pdf", "button (button)");
            Do("wait 2");
            Assert.Single(server.State.Downloads, d => d.FileId == Welcome.Id);
            // The same row button on a note opens it in the note editor instead; its content
            // "<p>Minutes</p>" is 3 + 7 + 4 = 14 characters, hence "web html 14 chars".
            screen = TapInRow("old minutes", "button (button)");
            Assert.EndsWith("/NotePage", PathOf(Do("wait 1")));
            Assert.Contains("title: old minutes", Screen.Current.Render());
            Assert.Contains("web html 14 chars", Screen.Current.Render());
            Do("back");

            // Tapping the row itself opens its action menu; "answer 1" confirms the dialog that
            // follows.
            Tap("welcome.pdf");
            Tap("| Recover");
            screen = Do("answer 1");
            Do("wait 1");
            Assert.False(Welcome.Removed);
            Assert.DoesNotContain("welcome.pdf", Screen.Current.Render());

            Tap("old minutes");
            Tap("| Delete permanently");
            Do("answer 1");
            screen = Do("wait 1");
            // Permanent delete removes the note from the server's file list, not just its Removed
            // flag, and the now empty bin shows its placeholder.
            Assert.DoesNotContain(server.State.Files, f => f.Id == note.Id);
            Assert.Contains("No files found.", screen);
        }

        [Fact]
        public void SeveralSelectedItemsAreRecoveredTogether()
        {
            var folder = new Folder { Id = 2901, GroupId = 1001, Name = "Old", Removed = true };
            server.State.Folders.Add(folder);
            Welcome.Removed = true;
            OpenRecycleBin();
            // A long press on a row starts selection mode with it (the phone's gesture; the screen has none).
            var vm = (ChatPointX.ViewModels.GroupRecycleBinPageViewModel)((Xamarin.Forms.NavigationPage)((Xamarin.Forms.FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail).CurrentPage.BindingContext;
            Screen.Current.Invoke(() => vm.ActivateSelectionModeCommand.Execute(vm.Items.First(i => i.Data.Name == "Old")));
            // With selection mode on, a tap adds the file to the selection instead of opening its
            // menu.
            Tap("welcome.pdf");
            Tap("button Actions");
            Tap("| Recover");
            Do("answer 1");
            var screen = Do("wait 1");

            // One Recover on the Actions menu restores both the folder and the file.
            Assert.False(folder.Removed);
            Assert.False(Welcome.Removed);
            Assert.Contains("No files found.", screen);
        }

        [Fact]
        public void RecoverIntoARemovedFolderRecoversTheFolderToo()
        {
            // The file lives in Shared, so recovering it alone would leave it inside a removed
            // folder.
            Shared.Removed = true;
            Welcome.Removed = true;
            var screen = OpenRecycleBin();
            Assert.Contains("Shared", screen);

            Tap("welcome.pdf");
            Tap("| Recover");
            Do("answer 1");
            screen = Do("wait 1");

            Assert.False(Welcome.Removed);
            Assert.False(Shared.Removed);
            // Only the text after the list header is searched, so "Shared" showing elsewhere on
            // the page does not count.
            Assert.DoesNotContain("Shared", screen.Substring(screen.IndexOf("list (")));
        }

        [Fact]
        public void EmptyTheBinDeletesWhatIsInItOnly()
        {
            var folder = new Folder { Id = 2901, GroupId = 1001, Name = "Old", Removed = true };
            server.State.Folders.Add(folder);
            Welcome.Removed = true;
            OpenRecycleBin();

            // Emptying deletes the removed items for good, while Shared, which is not removed, and
            // roadmap.xlsx are kept.
            Tap("toolbar Empty recycle bin");
            Do("answer 1");
            var screen = Do("wait 1");

            Assert.Contains("No files found.", screen);
            Assert.DoesNotContain(server.State.Files, f => f.Name == "welcome.pdf");
            Assert.DoesNotContain(server.State.Folders, f => f.Id == folder.Id);
            Assert.False(Shared.Removed);
            Assert.Contains(server.State.Files, f => f.Name == "roadmap.xlsx");
        }

        /// <summary>The details of welcome.pdf, opened from its row on Recent.</summary>
        string OpenWelcomeDetails()
        {
            SignIn();
            // The row pattern includes the bars so it matches the file's list row and not other
            // text naming the file.
            TapInRow("| welcome.pdf |", "button (button)");
            return Do("wait 1");
        }

        [Fact]
        public void FileDetailsShowWhereWhoAndTheReadersDownloads()
        {
            // User 102 already has one download, so the readers table shows a count and a date for
            // that user only.
            server.State.Downloads.Add(new DownloadRecord(Welcome.Id, 102, DateTime.UtcNow));
            var screen = OpenWelcomeDetails();
            Assert.EndsWith("/FileDetailPage", PathOf(screen));
            Assert.Contains("📁  /General/Shared", screen);
            Assert.Contains("👤  Olivia Owner", screen);
            // The owner's line is the first part of its row, with 0 downloads and "-" for no date.
            Assert.Matches(@"\d+\.1 .*Olivia Owner \| 0 \| -", screen);
            Assert.Matches(@"Adam Admin \| 1 \| \d{4}-", screen);
            Assert.Contains("Eric External | 0 | -", screen);
            Assert.DoesNotContain("button Photo analysis", screen);

            Tap("button Download");
            Do("wait 2");
            // Downloading from the details page records a download for user 101, the signed-in
            // owner. Reopening the page then shows the owner's count as 1 with a date.
            Assert.Single(server.State.Downloads, d => d.FileId == Welcome.Id && d.UserId == 101);
            Do("back");
            TapInRow("| welcome.pdf |", "button (button)");
            Assert.Matches(@"\d+\.1 .*Olivia Owner \| 1 \| \d{4}-", Do("wait 1"));
        }

        /// <summary>Opens the key group Budget once the keys have loaded (the app keeps groups open
        /// per account, so it may be open already).</summary>
        static void ExpandBudget()
        {
            var screen = Do("wait 1");
            // A collapsed header reads "+ Budget" and ends in its tap number in brackets. The
            // group is tapped only when that header is found, since tapping an open group would
            // close it.
            var header = System.Text.RegularExpressions.Regex.Match(screen, @"-- tap: button \+ Budget .*\((\S+)\)");
            if (header.Success) Do("tap " + header.Groups[1].Value);
        }

        [Fact]
        public void SearchKeysAreEditedAndSavedAndAWrongTypeIsRefused()
        {
            OpenWelcomeDetails();
            var screen = Tap("button Search key");
            Assert.EndsWith("/FileDetailPage/FileKeyPage", PathOf(screen));
            ExpandBudget();

            // Part finds the entry or picker on the row of each key; 8101 is Amount and 8103
            // Status, as the server reads show.
            Do($"type {Part("Amount", "entry")} 1500");
            Do($"pick {Part("Status", "picker")} 2");
            Tap("button Save");
            Do("wait 1");
            Assert.Equal("1500", server.State.SearchValue(Welcome.Id, 8101));
            Assert.Equal("Approved", server.State.SearchValue(Welcome.Id, 8103));

            // A non-number in Tax makes the whole save fail: the server shows an error, Tax stays
            // empty and Amount keeps 1500, not the 900 typed in the same save.
            Do($"type {Part("Tax", "entry")} lots");
            Do($"type {Part("Amount", "entry")} 900");
            Tap("button Save");
            Assert.Contains("-- alert: Error", Do("wait 1"));
            Assert.Equal("", server.State.SearchValue(Welcome.Id, 8102));
            Assert.Equal("1500", server.State.SearchValue(Welcome.Id, 8101));
        }

        [Fact]
        public void ARelatedDocumentIsLinkedThroughTheSelector()
        {
            OpenWelcomeDetails();
            var screen = Tap("button Search key");
            ExpandBudget();
            // The Contract key's "…" button opens a document selector, browsed here into Shared
            // and applied with the chosen file.
            TapInRow("Contract", "button …");
            Tap(" Shared");
            Do("wait 1");
            Tap("welcome.pdf");
            Tap("button Apply");
            screen = Tap("button Save");
            Do("wait 1");

            Assert.Contains("🔗  welcome.pdf", screen);
            // The key stores the linked file's id as text, and the link survives leaving and
            // reopening the key page.
            Assert.Equal(Welcome.Id.ToString(), server.State.SearchValue(Welcome.Id, 8104));
            Do("back");
            screen = Tap("button Search key");
            ExpandBudget();
            Assert.Contains("🔗  welcome.pdf", Do("wait 1"));
        }

        [Fact]
        public void ARestoredVersionBecomesCurrentAndOneIsRemoved()
        {
            var file = Welcome;
            // Archiving is turned on and the current content is set to three bytes, so the two
            // older versions of one and two bytes can be told apart by size.
            file.ArchOn = true;
            server.State.FileBytes[file.Id] = new byte[] { 3, 3, 3 };
            file.Size = 3;
            server.State.FileVersions.Add(new FileVersion { Id = 9501, FileId = file.Id, Name = file.Name, Size = 1, UploaderId = 102, UploadDatetime = new DateTime(2026, 2, 1, 9, 0, 0, DateTimeKind.Utc), Bytes = new byte[] { 1 } });
            server.State.FileVersions.Add(new FileVersion { Id = 9502, FileId = file.Id, Name = file.Name, Size = 2, UploaderId = 103, UploadDatetime = new DateTime(2026, 2, 2, 9, 0, 0, DateTimeKind.Utc), Bytes = new byte[] { 2, 2 } });
            // Version control is offered on plan "P", the plan the test sets.
            OpenGeneral("P");
            Tap(" Shared ");
            Do("wait 1");
            TapInRow("welcome.pdf", "button …");
            Tap("| Version control");
            var screen = Do("wait 1");
            Assert.EndsWith("/GroupMainPage/FileVersionPage", PathOf(screen));
            // The version uploaded later (9502, user 103) is listed above the earlier one (9501,
            // user 102).
            Assert.True(screen.IndexOf("Mia Member") < screen.IndexOf("Adam Admin"), screen);

            Tap("Adam Admin");
            Tap("| Recover");
            Do("answer 1");
            screen = Do("wait 1");
            // Recovering 9501 makes its one byte and uploader 102 current. The three-byte content
            // becomes a version, so the sizes left are 3 and 2, and its uploader, the owner, now
            // shows in the list.
            Assert.Equal(new byte[] { 1 }, server.State.FileBytes[file.Id]);
            Assert.Equal(102, file.UploaderId);
            Assert.Equal(new[] { 3L, 2L }, server.State.FileVersions.Where(v => v.FileId == file.Id).Select(v => v.Size).OrderByDescending(s => s));
            Assert.Contains("Olivia Owner", screen);

            Tap("Mia Member");
            Tap("| Remove");
            Do("answer 1");
            screen = Do("wait 1");
            // Removing a version deletes it from the server list and from the page.
            Assert.DoesNotContain(server.State.FileVersions, v => v.Id == 9502);
            Assert.DoesNotContain("Mia Member", screen);
        }

        /// <summary>A photo in Shared: its left three quarters red, the rest blue.</summary>
        FileItem AddPhoto()
        {
            // The 40×20 bitmap gets a red rectangle 30 pixels wide, so 30/40 = 75 % of its pixels
            // are red and 25 % blue, the split the analysis chart must report.
            using var bitmap = new SKBitmap(40, 20);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(new SKColor(0, 60, 230));
                canvas.DrawRect(0, 0, 30, 20, new SKPaint { Color = new SKColor(230, 20, 20) });
            }
            var photo = new FileItem { Id = 3902, FolderId = Shared.Id, Name = "stand.png", UploaderId = 101 };
            // The PNG bytes are stored under the photo's id, and Size is set from their length so
            // the file row matches its content.
            server.State.FileBytes[photo.Id] = bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            photo.Size = server.State.FileBytes[photo.Id].Length;
            server.State.Files.Add(photo);
            return photo;
        }

        [Fact]
        public void PhotoAnalysisShowsClassesColoursAndKeepsTheText()
        {
            var photo = AddPhoto();
            // The analysis is opened with plan "E" set, the plan on which its menu item is
            // present.
            OpenGeneral("E");
            Tap(" Shared ");
            Do("wait 1");
            TapInRow("stand.png", "button …");
            Tap("| Photo analysis");
            var screen = Do("wait 1");

            Assert.EndsWith("/GroupMainPage/PhotoAnalysisPage", PathOf(screen));
            Assert.Contains("DonutChart: red 75, blue 25", screen);
            Assert.Contains("colourful  100 %", screen);
            Type("editor [Text]", "Stand at the fair");
            Tap("button Save");
            Do("wait 1");
            // The text typed on the analysis page is saved per photo id on the server.
            Assert.Equal("Stand at the fair", server.State.PhotoTexts[photo.Id]);
        }

        [Fact]
        public async System.Threading.Tasks.Task PhotoAnalysisIsOfferedOnTheEnterprisePlanOnly()
        {
            var photo = AddPhoto();
            OpenGeneral("P");
            Tap(" Shared ");
            Do("wait 1");
            var screen = TapInRow("stand.png", "button …");
            // On plan "P" the menu lists Version control but not Photo analysis.
            Assert.DoesNotContain("Photo analysis", screen);
            Assert.Contains("Version control", screen);
            // The analysis is also asked for straight through the API service, so the server's own
            // plan check is tested apart from the menu: it answers "Upgrade Required".
            var answer = (string)await new ChatPointX.Services.ValnoDorAPIService(false).AnalyzePhoto(new System.Collections.Generic.List<long> { photo.Id });
            Assert.Contains("Upgrade Required", answer);
        }
    }
}
