/*
 * Drives the signed-in shell through the console screen. Each test launches the app with the base
 * class's Start and signs in on the login page, or signs in through the API beforehand. It then
 * reads the rendered text for the navigation path, the list rows, the tab labels and the side
 * menu. Between steps the server's state is changed directly, under its lock where the app's
 * polling may read it. This shows how the app reacts to a new message or to a raised minimum app
 * version.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using ValnoDorServer;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The app's shell after sign-in: the side menu, the tab pages and the recent conversations,
    /// from the program's start through the sign-in screen.
    /// </summary>
    public class MainTabsShellTests : ScreenTest
    {
        /// <summary>
        /// Fills the three login fields in order and taps Sign in. The returned text is the screen
        /// as it stands after the tap, so callers can assert on it without rendering again. An
        /// account with a second factor stops at the PIN field here instead of reaching the tabs.
        /// </summary>
        static string SignIn(string login, string password)
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", login);
            Type("[Password]", password);
            return Tap("button Sign in");
        }

        /// <summary>The screen's line that holds the text.</summary>
        static string Line(string screen, string text) => screen.Split('\n').First(l => l.Contains(text));

        [Fact]
        public void SignInShowsTheRecentConversationsWithUnreadCounts()
        {
            var screen = SignIn("olivia", "owner-pass");

            // The path names every page from the root down, so it proves both the shell pages and
            // the recent-messages tab that opens first.
            Assert.Equal("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage/RecentMessages", PathOf(screen));
            // A recent row ends with the last message's sender and text, then the unread count
            // after the final bar; matching on "| name |" picks the row by its title rather than
            // by a message that might also mention the name.
            Assert.EndsWith("Eric External: Looking forward to it. | 2", Line(screen, "| General |"));
            Assert.EndsWith("Adam Admin: Rolled out to all phones. | 1", Line(screen, "| Admins |"));
            Assert.EndsWith("Dora Device: Hi Olivia, do you have the new device list? | 1", Line(screen, "| Dora Device |"));
            Assert.EndsWith("Adam Admin: Page 2 has an old phone number. | 1", Line(screen, "| welcome.pdf |"));
        }

        [Fact]
        public void TheTitleBarShowsTheCompany()
        {
            // The company's display name is fetched at sign-in, since only the company code was
            // typed.
            Assert.Contains("Acme Trading", SignIn("olivia", "owner-pass"));
        }

        [Fact]
        public void ExternalUserGetsTheTabsWithoutMyGroupsAndAddGroup()
        {
            var screen = SignIn("eric", "external-pass");

            // An external account gets a different tabbed page type, which is why its path differs
            // from the owner's in the middle segment.
            Assert.Equal("/CustomMasterDetailPage/CustomNavigationPage/ExternalUserTabbedPage/RecentMessages", PathOf(screen));
            // Only the tab-label line is checked here, so the words appearing elsewhere on screen
            // would not break this check.
            Assert.DoesNotContain("My groups", Line(screen, "tabs:"));
            Assert.DoesNotContain("toolbar Add group", screen);
            Assert.Contains("| Project X |", screen);
        }

        [Fact]
        public async Task SavedTokenStartsOnTheTabs()
        {
            await SignInThroughApi("olivia", "owner-pass");

            // With a valid token already saved by the API sign-in, Start skips the login page and
            // goes straight to the tabs.
            var screen = Start();

            Assert.Equal("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage/RecentMessages", PathOf(screen));
            Assert.Contains("| General |", screen);
        }

        [Fact]
        public void TheFilterFiltersTheTabInView()
        {
            SignIn("olivia", "owner-pass");
            // Tab indices count from zero, so this selects the third tab page, where the filter
            // field applies.
            Do("tab 2");

            Type("[Filter]", "xyz");
            // Typing alone is not what filters; the "done" command on the filter's own element
            // number commits the text. "xyz" then hides the General row and "gen" matches it
            // again.
            Assert.DoesNotContain("General", Do($"done {Number("[Filter]")}"));
            Type("[Filter]", "gen");
            Assert.Contains("General", Do($"done {Number("[Filter]")}"));
        }

        [Fact]
        public void RecentListIsPolledForNewMessages()
        {
            SignIn("olivia", "owner-pass");
            // The lock keeps the app's polling from reading the message list while it is changed.
            // The new message goes to the Admins room from another user, so that room's unread
            // count should rise from 1 to 2.
            lock (server.State.Lock)
                server.State.Messages.Add(new ChatMessage { Id = 7100, RoomId = 1002, UserId = 102, Text = "One more thing.", Time = DateTime.UtcNow });

            // Twenty seconds gives the recent list's polling time to run at least once before the
            // screen is read.
            var screen = Do("wait 20");

            Assert.EndsWith("Adam Admin: One more thing. | 2", Line(screen, "| Admins |"));
        }

        [Fact]
        public void SideMenuShowsTheUnreadMessagesOfEachAccount()
        {
            SignIn("olivia", "owner-pass");

            // The account's total in the side menu is the sum of the recent rows' unread counts
            // from the first test: 2 + 1 + 1 + 1 = 5.
            Assert.EndsWith("Acme Trading | Olivia Owner (olivia@ACMEX) | 5", Line(Do("menu"), "Olivia Owner"));
        }

        [Fact]
        public void AddGroupOpensTheNewGroupPage()
        {
            SignIn("olivia", "owner-pass");

            Assert.EndsWith("/AddChatGroupPage", PathOf(Tap("toolbar Add group")));
        }

        [Fact]
        public void ForcedUpgradeOpensTheUpgradeNotice()
        {
            SignIn("olivia", "owner-pass");
            // Raising the company's minimum version alone changes nothing on screen; expiring the
            // token forces the app to sign in again on its next call, and that sign-in answer is
            // where the new minimum is seen.
            server.State.FindCompany("ACMEX").MinAppVersion = "99.0";
            server.State.ExpireSession(Settings.Token);

            // Leaving tab 0 and coming back makes the recent list load again, which is the call
            // that meets the expired session.
            Do("tab 1");
            var screen = Do("tab 0");

            Assert.Equal("/CustomNavigationPage/UpgradeNotificationPage", PathOf(screen));
        }
    }
}
