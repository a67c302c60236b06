/*
 * Checks the note editor and the document picker for a signed-in member account, including what
 * they save or return. Pages are reached either by tapping through the group screens or by a modal
 * push through the app's Prism navigation service on the screen's thread. The helpers find
 * elements by the numbers the console screen prints at the start of each line. The picker hands
 * its choice back through the DocumentSelector passed in its parameters, which the test keeps and
 * reads after Apply.
 */
using System.Linq;
using ChatPointX.Models;
using ConsoleScreen;
using Prism.Ioc;
using Prism.Navigation;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// NotePage and DocumentSelectionPage, opened after signing in the way their callers open them
    /// (modal, in a CustomNavigationPage, with the callers' parameters).
    /// </summary>
    public class NoteAndDocumentTests : ScreenTest
    {
        /// <summary>Mia (a member of Project X, id 1003) signs in with her second factor.</summary>
        static void SignIn(string login, string password)
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", login);
            Type("[Password]", password);
            // The first tap only reveals the PIN field for this account; the second tap sends the
            // password again with the PIN.
            Tap("button Sign in");
            Type("[2FA PIN]", "123456");
            Tap("button Sign in");
        }

        /// <summary>
        /// The navigation service comes from the running app's container and the call runs on the
        /// screen's thread. This way the page and its view model are built the same way a caller in
        /// the app would build them.
        /// </summary>
        static string Open(string page, NavigationParameters parameters) =>
            Screen.Current.Invoke(() => ((Prism.Unity.PrismApplication)Application.Current).Container.Resolve<INavigationService>().NavigateAsync("CustomNavigationPage/" + page, parameters, useModalNavigation: true));

        /// <summary>
        /// The topmost modal is taken to be a NavigationPage, so its CurrentPage is the page in
        /// view. The cast throws if the top modal is any other page type.
        /// </summary>
        static Page Top() => ((NavigationPage)Application.Current.MainPage.Navigation.ModalStack.Last()).CurrentPage;

        /// <summary>Taps the part of the list row holding rowText that shows text.</summary>
        static string TapInRow(string rowText, string text)
        {
            var row = Number(rowText);
            // Finds the rendered line that begins with the row number followed by a space, so a
            // row "4" is not confused with element lines such as "4.1".
            var line = Screen.Current.Render().Split('\n').First(l => l.StartsWith(row + " "));
            // A row renders as "N part | part | ...". Stripping "N " and splitting on " | " lists
            // its parts in order.
            var parts = line.Substring(row.Length + 1).Split(" | ");
            // The part's one-based position becomes the element address; for example, a row "4
            // Kick-off notes | button Note" yields "tap 4.2".
            return Do($"tap {row}.{System.Array.FindIndex(parts, p => p == text) + 1}");
        }

        [Fact]
        public void NoteOpensFromTheGroupEditsSavesAndReopens()
        {
            SignIn("mia", "member-pass");
            Do("tab 2");
            Tap("Project X");
            var screen = TapInRow("Kick-off notes", "button Note");
            Assert.EndsWith("/NotePage", PathOf(screen));
            Assert.Contains("title: Kick-off notes", screen);
            Assert.Contains("editor [] <p>Agenda: spec review, sketch sign-off.</p>", screen);

            Type("editor []", "<p>Agenda: sign-off only.</p>");
            // The console has no drawing command, so one stroke of two points is set on the
            // signature view directly, on the screen's thread. After reopening, it shows as "1
            // strokes".
            Screen.Current.Invoke(() => Top().FindByName<SignaturePadView>("signatureView").Strokes =
                new[] { new[] { new Point(10, 10), new Point(100, 50) } });
            screen = Tap("toolbar Save");

            Assert.EndsWith("/GroupMainPage", PathOf(screen));
            // Saving writes the edited HTML to the server's file record, not only to the page; the
            // note is then reopened to show it is read back.
            Assert.Equal("<p>Agenda: sign-off only.</p>", server.State.Files.Single(f => f.Id == 3005).NoteContent);
            screen = TapInRow("Kick-off notes", "button Note");
            Assert.Contains("editor [] <p>Agenda: sign-off only.</p>", screen);
            Assert.Contains("✍ 1 strokes", screen);
        }

        [Fact]
        public void PickADocumentFromASubFolder()
        {
            SignIn("mia", "member-pass");
            var selector = new DocumentSelector();
            var screen = Open("DocumentSelectionPage", new NavigationParameters { { "GroupID", 1003L }, { "GroupName", "Project X" }, { "DocumentSelector", selector } });
            Assert.Contains("roadmap.xlsx", screen);

            Tap("Specs");
            screen = Tap("spec-v1.docx");
            // The picked file is shown while the folder label still names the subfolder, so the
            // choice is made inside Specs, not at the top.
            Assert.Contains("[Current folder: Specs]", screen);
            screen = Tap("button Apply");

            Assert.DoesNotContain("DocumentSelectionPage", PathOf(screen));
            // Apply closes the picker and marks the selector confirmed; the single chosen document
            // is the one tapped in the subfolder.
            Assert.True(selector.IsConfirmed);
            Assert.Equal(3002, selector.Documents.Single().ID);
        }

        [Fact]
        public void SortThenDownloadAFileFromThePicker()
        {
            SignIn("mia", "member-pass");
            Open("DocumentSelectionPage", new NavigationParameters { { "GroupID", 1003L }, { "GroupName", "Project X" }, { "DocumentSelector", new DocumentSelector() } });
            // The sort icon opens a list of choices, and "answer 4" picks the fourth. After that
            // sort, the spreadsheet row sits above the note row.
            Tap("cp_sort_w.png");
            var screen = Do("answer 4");
            Assert.True(screen.IndexOf("roadmap.xlsx") < screen.IndexOf("Kick-off notes"), screen);

            // The row's second element starts the download, and the wait lets the file be written
            // before the path is checked.
            Do("tap " + Number("roadmap.xlsx") + ".2");
            Do("wait 3");
            // The path is built by the same download service the app uses, from the company host,
            // the file id and the file name, so it matches where the app saved the file.
            var path = new ChatPointX.Droid.Services.DownloadService().GetLocalFilePath(ChatPointX.Helpers.Settings.CompanyHost, 3004, "roadmap.xlsx");
            Assert.True(System.IO.File.Exists(path), path);
        }
    }
}
