/*
 * Exercises the four search tabs: documents, messages, links and photos. Each test signs in as the
 * owner on the login page, opens Search from the recent list, then types, taps and waits in the
 * console screen. Results are checked in three places: the rendered text, the requests the server
 * logged (whose JSON bodies carry the criteria the app built) and the phone's preferences that
 * hold saved searches. The plan code set on the server decides whether links and photos offer a
 * search or only the upgrade pitch. One test calls the API service directly to check sorting and
 * paging on the server without any page.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Droid.Services;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using ConsoleScreen;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// Search, opened with the Search toolbar item of Recent: documents (with saved searches),
    /// messages, links and photos, and their result pages.
    /// </summary>
    public class SearchTests : ScreenTest
    {
        /// <summary>Signs in as the owner and opens the search tab of the given index.</summary>
        static string OpenSearch(int tab)
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", "olivia");
            Type("[Password]", "owner-pass");
            Tap("button Sign in");
            Tap("toolbar Search");
            // Tab indices count from zero: 0 is documents, 1 is messages, 2 is links and 3 is
            // photos, as the tests below use them.
            return Do($"tab {tab}");
        }

        /// <summary>
        /// First throws when no line holds the text, so a missing row fails the test at this call.
        /// </summary>
        static string Line(string screen, string text) => screen.Split('\n').First(l => l.Contains(text));

        /// <summary>Taps the thing (N.i.k) that shows the text, in the list row that holds rowText.</summary>
        static string TapInRow(string rowText, string text)
        {
            var row = Number(rowText);
            // The row is the first rendered line containing rowText; removing the row number and
            // the space after it leaves the " | "-separated parts.
            var parts = Line(Screen.Current.Render(), rowText).Substring(row.Length + 1).Split(" | ");
            // Parts are matched with Contains, unlike an exact match, so a part carrying extra
            // text after the label is still found; its one-based position gives the N.i address.
            return Do($"tap {row}.{Array.FindIndex(parts, p => p.Contains(text)) + 1}");
        }

        /// <summary>Types a search text and the date range, then runs the search.</summary>
        static string SearchMessages(string text, string from = "2026-01-01", string to = "2099-12-31", string search = "toolbar Search")
        {
            Type("[Enter search text]", text);
            // The first element whose line holds "date " is the start date of the range.
            Do($"type {Number("date ")} {from}");
            // Date elements render as "N. date ...", so this collects every date line in screen
            // order; the second is the end date.
            var dates = Screen.Current.Render().Split('\n').Where(l => l.Contains(". date ")).ToList();
            // The element number is the text before the first dot; for example, "12. date
            // 2026-01-01" gives "12".
            Do($"type {dates[1].Substring(0, dates[1].IndexOf('.'))} {to}");
            Tap(search);
            // The search runs asynchronously, so one second of waiting lets the results page load
            // before the screen is returned.
            return Do("wait 1");
        }

        /// <summary>What the app writes to the console (the browser, the launcher) while it runs the command.</summary>
        static string Printed(string command)
        {
            var printed = new StringWriter();
            var console = Console.Out;
            // Console.Out is swapped only for the length of one command, so only what that command
            // prints is captured.
            Console.SetOut(printed);
            try { Do(command); }
            finally { Console.SetOut(console); }
            return printed.ToString();
        }

        [Fact]
        public void SearchMessagesThenDownloadAFoundFile()
        {
            OpenSearch(1);

            var screen = SearchMessages("phone");

            Assert.Contains("title: Search results", screen);
            // A message row shows its room's name and, after a bar, the message text.
            Assert.Contains("| Rolled out to all phones.", Line(screen, "Admins"));
            // A message with an attachment shows the file name, a Download button and the sender
            // on the same row.
            Assert.Contains("welcome.pdf (tap) | button Download | 👤 Adam Admin", screen);
            TapInRow("Page 2 has an old phone number.", "button Download");
            Do("wait 2");
            var file = server.State.Files.Single(f => f.Name == "welcome.pdf");
            // The render is passed as the failure message, so a missing file shows what the screen
            // held.
            Assert.True(File.Exists(new DownloadService().GetLocalFilePath(Settings.CompanyHost, file.Id, file.Name)), Screen.Current.Render());
        }

        [Fact]
        public void MessageSearchRules()
        {
            OpenSearch(1);

            // Nothing matches the text; then a date range before every message.
            Assert.Contains("No messages found", SearchMessages("no-such-words"));
            Do("back");
            // An empty search text with a range that ends before the first message still returns
            // nothing.
            var screen = SearchMessages("", "2025-01-01", "2025-12-31");
            Assert.Contains("No messages found", screen);
            Assert.Contains("list (1)", screen);
            Do("back");

            // Only the messages of the files' chats, only my own.
            Do($"toggle {int.Parse(Number("Messages with files")) + 1}");
            screen = SearchMessages("");
            // With the files-only switch on, both messages attached to the PDF are found and the
            // General room's plain messages are not.
            Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("welcome.pdf (tap)")));
            Assert.DoesNotContain("General", screen);
            Do("back");
            Do($"toggle {int.Parse(Number("My messages")) + 1}");
            screen = SearchMessages("");
            // With "My messages" on, only the owner's own message about page 2 remains, not the
            // other user's.
            Assert.Contains("The phone number on page 2 needs an update.", screen);
            Assert.DoesNotContain("Page 2 has an old phone number.", screen);
            // The last logged request's criteria show the filter really went to the server:
            // sender_ids starts with the signed-in user's id, the same 101 the sign-in stores as
            // UserID.
            var criteria = JObject.Parse(server.State.LoggedRequests("SearchDocumentCommentsJson").Last().Body)["search_criteria"];
            Assert.Equal(101, (long)criteria["sender_ids"][0]);
        }

        [Fact]
        public void SearchDocumentsByTypeThenSaveRenameReuseAndDeleteTheSearch()
        {
            // Saved searches are kept in a preference keyed by company code and user id; blanking
            // it first makes the first saved search take the default name "Search 1".
            Xamarin.Essentials.Preferences.Set("SearchDocumentHistory_ACMEX_101", "");
            OpenSearch(0);
            // Tapping a type chip adds that type to the criteria; the logged request body proves
            // the PDF type reached the server.
            Tap("| PDF");
            Tap("toolbar Search");
            var screen = Do("wait 1");
            Assert.Contains("title: Search results", screen);
            Assert.Contains("list (2)", screen);
            Assert.Contains("welcome.pdf", screen);
            Assert.Contains("\"FileType_PDF\"", server.State.LoggedRequests("SearchFilesJson").Last().Body);
            Do("back");

            // Saved: renamed, kept on the phone, run again from the list, deleted.
            screen = Tap("toolbar Save");
            Assert.Contains("Search 1", screen);
            TapInRow("Search 1", "button Rename");
            // The rename field is the second element of the saved row, and "done" on it commits
            // the new name.
            var entry = $"{Number("Search 1")}.2";
            Do($"type {entry} Manuals");
            Do($"done {entry}");
            // The saved list is stored as JSON in the preference, so the new name appears there as
            // a Name property.
            Assert.Contains("\"Name\":\"Manuals\"", Xamarin.Essentials.Preferences.Get("SearchDocumentHistory_ACMEX_101", ""));
            // A saved row shows "tap: " before its name; tapping the name runs that search again.
            screen = TapInRow("tap: Manuals", "Manuals");
            Assert.Contains("title: Search results", Do("wait 1"));
            Do("back");
            Tap("toolbar Saved and recent searches");
            TapInRow("tap: Manuals", "button Delete");
            Assert.DoesNotContain("Manuals", Xamarin.Essentials.Preferences.Get("SearchDocumentHistory_ACMEX_101", ""));
        }

        [Fact]
        public void DocumentResultsSortShareAndViewInFolder()
        {
            OpenSearch(0);
            Tap("| PDF");
            Tap("| Image");
            Tap("toolbar Search");
            Do("wait 1");

            Tap("toolbar Sort");
            var screen = Do("answer Name (Z-A)");
            // Result rows are numbered "5.k" under list element 5. Checking the third character
            // for a digit skips other lines that only start with "5." and still keeps "5.10" and
            // above.
            var rows = screen.Split('\n').Where(l => l.StartsWith("5.") && char.IsDigit(l[2])).ToList();
            // PDF plus Image finds four files, and Name (Z-A) orders them descending by name.
            Assert.Equal(4, rows.Count);
            Assert.Contains("welcome.pdf", rows[0]);
            Assert.Contains("team-offsite.jpg", rows[1]);
            Assert.Contains("supplier-contract.pdf", rows[2]);
            Assert.Contains("office-cat.jpg", rows[3]);

            Do($"tap {Number("welcome.pdf")}.3");   // the row's "more" button
            // Share prints its line to the console, possibly after the tap returns. Output from
            // the tap and from the following wait is joined, so either one may hold the line.
            Assert.Contains("[share] Share from ChatPoint:", Printed($"tap {Number("| Share")}") + Printed("wait 2"));
            Do($"tap {Number("welcome.pdf")}.3");   // the row's "more" button
            Tap("| View in folder");
            screen = Do("wait 1");
            // View in folder pushes the group page on top of the results, which stay below it in
            // the stack.
            Assert.EndsWith("/SearchDocumentResultPage/GroupMainPage", PathOf(screen));
            Assert.Contains("[Current folder: Shared]", screen);
        }

        [Fact]
        public async Task DocumentSearchSortsAndPagesOnTheServer()
        {
            // Signs in through the API only; no screen is started, so the service calls below go
            // straight to the server.
            await SignInThroughApi("olivia", "owner-pass");
            var api = new ValnoDorAPIService();
            var criteria = new SearchCriteria();
            criteria.file_types.AddRange(new[] { "FileType_PDF", "FileType_Image" });

            // Name descending, two a page: the second page holds the rest; TotRec counts all.
            var page1 = JObject.Parse((string)await api.SearchFiles(criteria, SortTerm.FILE_NAME, false, 1, 2))["Result"];
            var page2 = JObject.Parse((string)await api.SearchFiles(criteria, SortTerm.FILE_NAME, false, 2, 2))["Result"];
            Assert.Equal(new[] { "welcome.pdf", "team-offsite.jpg" }, page1["Table"].Select(r => (string)r["filename"]));
            Assert.Equal(new[] { "supplier-contract.pdf", "office-cat.jpg" }, page2["Table"].Select(r => (string)r["filename"]));
            // TotRec counts every match across pages, not only the two rows on this page.
            Assert.Equal(4, (int)page1["TotRec"]);

            // Oldest first by upload time; my files only.
            var byTime = JObject.Parse((string)await api.SearchFiles(criteria, SortTerm.UPLOAD_TIME, true, 1, 10, true))["Result"]["Table"];
            Assert.Equal(new[] { "team-offsite.jpg", "office-cat.jpg", "welcome.pdf", "supplier-contract.pdf" }, byTime.Select(r => (string)r["filename"]));
            // Setting the uploader id narrows the same criteria to the owner's uploads, which
            // removes one of the four files.
            criteria.uploadby_id = 101;
            var mine = JObject.Parse((string)await api.SearchFiles(criteria, SortTerm.FILE_NAME, true, 1, 10, true))["Result"]["Table"];
            Assert.Equal(new[] { "office-cat.jpg", "supplier-contract.pdf", "welcome.pdf" }, mine.Select(r => (string)r["filename"]));
        }

        [Fact]
        public void LinksOnTheFreePlanShowTheRecentOnesAndTheUpgrade()
        {
            var screen = OpenSearch(2);

            // On the free plan the links tab shows the recent links and the upgrade pitch, with no
            // search field or search action.
            Assert.Contains("Upgrade to the Pro plan", screen);
            Assert.DoesNotContain("[Enter search text]", screen);
            Assert.DoesNotContain("button Search", screen);
            Assert.DoesNotContain("toolbar Search", screen);
            Assert.Contains("calendar.acme.example", screen);
            // Opening a link prints a browser line to the console instead of starting a browser,
            // so Printed captures it.
            Assert.Contains("[browser] https://intranet.acme.example/home", Printed($"tap {Number("intranet.acme.example")}"));
            Assert.Contains("[browser] https://www.chatpointx.example/product", Printed($"tap {Number("button Upgrade")}"));
        }

        [Fact]
        public void SearchLinksOnTheProPlanThenOpenOne()
        {
            // The plan is changed on the server before signing in, so the app reads the Pro plan
            // from the start.
            server.State.SetPlan("ACMEX", "P");
            OpenSearch(2);

            // The links form has the same text and date fields as the message form, so the same
            // helper fills it. Only its run action is a button instead of a toolbar item.
            var screen = SearchMessages("calendar", search: "button Search");

            Assert.Contains("title: Search results", screen);
            Assert.Contains("list (1)", screen);
            Assert.Contains("Holiday calendar: https://calendar.acme.example/2026", screen);
            Assert.Contains("[browser] https://calendar.acme.example/2026", Printed($"tap {Number("Holiday calendar")}"));
        }

        [Fact]
        public void PhotoSearchIsForTheProPlan()
        {
            // The screen is captured before the wait, and the check that no alert appears covers
            // the moment the tab opens.
            var screen = OpenSearch(3);
            Do("wait 1");

            Assert.Contains("Upgrade to the Pro plan", screen);
            Assert.DoesNotContain("[Enter search text]", screen);
            Assert.DoesNotContain("-- alert", screen);
        }

        [Fact]
        public void SearchPhotosByClassThenOpenOneAndSearchByAFace()
        {
            server.State.SetPlan("ACMEX", "P");
            OpenSearch(3);
            var screen = Do("wait 1");
            Assert.Contains("person", screen);

            // By text, from a hint.
            screen = Type("[", "ca");
            Assert.Contains("9.1 cat", screen);
            Do("tap 9.1");
            Tap("toolbar Search");
            screen = Do("wait 1");
            // The results title carries the searched class in brackets.
            Assert.Contains("title: Search results(cat)", screen);
            Assert.Contains("office-cat.jpg", screen);
            Assert.DoesNotContain("team-offsite.jpg", screen);
            Do("back");

            // A class found with low odds: the photo is held back until asked for.
            Tap("| cup");
            screen = Do("wait 1");
            Assert.DoesNotContain("team-offsite.jpg", screen);
            // The Hidden button reveals results held back for low odds, so the photo appears only
            // after it is tapped.
            screen = Tap("button Hidden");
            Assert.Contains("team-offsite.jpg", screen);
            Do("back");

            screen = Tap("| person");
            Do("wait 1");
            screen = Screen.Current.Render();
            Assert.Contains("title: Search results(person)", screen);
            Assert.Contains("team-offsite.jpg", screen);
            // The first element of a result row opens the photo, whose detail lists the classes
            // found in it as buttons.
            Do($"tap {Number("team-offsite.jpg")}.1");
            screen = Do("wait 1");
            Assert.Contains("button person", screen);
            Assert.Contains("button cup", screen);
            screen = Tap("button Faces");
            Assert.Contains("| Female | RadarChart: Age Teenager, Beauty", screen);
            Tap("| Female");
            screen = Do("wait 1");
            // Tapping a face runs a face search that pushes a second results page on top of the
            // first.
            Assert.EndsWith("/SearchPhotoResultPage/SearchPhotoResultPage", PathOf(screen));
            Assert.Contains("team-offsite.jpg", screen);
            // The last photo search request carries the tapped face's id, which proves the search
            // was by face rather than by class.
            Assert.Contains("\"face_id\":8102", server.State.LoggedRequests("SearchPhotoJson").Last().Body);

            // The carousel of the found photos, from an opened one.
            Do($"tap {Number("team-offsite.jpg")}.1");
            Do("wait 1");
            // View opens the carousel of the found photos, where each photo is an image element
            // and the Faces action is not offered.
            screen = Tap("button View");
            Assert.Contains("6.1 image http", screen);
            Assert.DoesNotContain("button Faces", screen);
        }
    }
}
