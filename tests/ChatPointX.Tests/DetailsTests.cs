/*
 * Drives the app's screens through the ScreenTest helpers (Start, Type, Tap, Do, Number, PathOf)
 * against an in-process server whose State each test seeds and later inspects. A test signs in,
 * then opens a details page through My groups' info button or the group workspace's More menu. It
 * acts on rendered lines and asserts both the navigation path and what the server stored. The
 * local helpers turn screen text into tap targets, relying on element lines that begin with their
 * number and on row parts separated by " | ". The pickers are opened directly through Prism's
 * navigation service with a selector object, which the test reads after Apply or Cancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ConsoleScreen;
using Prism.Ioc;
using Prism.Navigation;
using ValnoDorServer;
using Xamarin.Forms;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The group and conference details (opened from My groups or the group workspace's menu), the
    /// user details, and the group/contact, user and domain pickers (opened as their callers open them).
    /// </summary>
    public class DetailsTests : ScreenTest
    {
        /// <summary>
        /// Fills the sign-in form for the ACMEX domain. Only the login "mia" is given the second
        /// step: a 2FA PIN, followed by a second tap on Sign in.
        /// </summary>
        static void SignIn(string login, string password)
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", login);
            Type("[Password]", password);
            Tap("button Sign in");
            if (login == "mia")
            {
                Type("[2FA PIN]", "123456");
                Tap("button Sign in");
            }
        }

        /// <summary>
        /// Returns the first rendered line containing the text. First throws when no line matches,
        /// so a missing element fails the test right here instead of yielding null.
        /// </summary>
        static string Line(string screen, string text) => screen.Split('\n').First(l => l.Contains(text));

        /// <summary>Taps the thing (N.i.k) that shows the text, in the list row that holds rowText.</summary>
        static string TapInRow(string rowText, string text)
        {
            // Number gives the row's element number. The line's remainder after "N." is split on "
            // | ", and the 1-based index of the first matching part becomes the target. For
            // example, "12. | Adam Admin | group_admin.png | cp_more_w.png" splits into "", "Adam
            // Admin", "group_admin.png" and "cp_more_w.png", which gives "tap 12.4". If no part
            // matches, FindIndex returns -1 and the target becomes "N.0".
            var row = Number(rowText);
            var parts = Line(Screen.Current.Render(), rowText).Substring(row.Length + 1).Split(" | ");
            return Do($"tap {row}.{Array.FindIndex(parts, p => p.Contains(text)) + 1}");
        }

        /// <summary>The info button of a group in My groups.</summary>
        static string OpenInfo(string group)
        {
            // Tab 2 is My groups. The waits between steps let each page render before its rows are
            // read.
            Do("tab 2");
            Do("wait 1");
            TapInRow($"| {group} |", "cp_info_w.png");
            return Do("wait 1");
        }

        /// <summary>A group in All groups, then its workspace's menu: Group information.</summary>
        static string OpenFromWorkspace(string group)
        {
            // Tab 1 is All groups. Tapping the group opens its workspace, and More raises an
            // action sheet that is answered with Group information.
            Do("tab 1");
            Do("wait 1");
            Tap($"| {group} |");
            Do("wait 1");
            Tap("toolbar More");
            Do("answer Group information");
            return Do("wait 1");
        }

        /// <summary>The number of the last element on screen whose line contains the text.</summary>
        static string Last(string text) =>
            Screen.Current.Render().Split('\n').Last(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\d+\. ") && l.Contains(text)).Split('.')[0];

        /// <summary>Types into the entry under the type-to-confirm message.</summary>
        static string Confirm(string text) => Do($"type {Last("entry []")} {text}");

        /// <summary>Taps the group header (N.hG) of a list that shows the text.</summary>
        static string TapInHeader(string header)
        {
            // Takes the text between the last " (" and the closing ")" of the "-- header" line as
            // the element number, so a line ending "(8.h1)" becomes "tap 8.h1". Using LastIndexOf
            // means parentheses earlier in the header text don't shift the result.
            var line = Line(Screen.Current.Render(), "-- " + header);
            return Do("tap " + line.Substring(line.LastIndexOf(" (") + 2).TrimEnd(')'));
        }

        /// <summary>
        /// Runs on the screen's thread through Screen.Current.Invoke. It resolves
        /// INavigationService from the Prism container and opens the page modally inside
        /// CustomNavigationPage, and the parameters hand the page the selector it fills.
        /// </summary>
        static string Open(string page, NavigationParameters parameters) =>
            Screen.Current.Invoke(() => ((Prism.Unity.PrismApplication)Application.Current).Container.Resolve<INavigationService>().NavigateAsync("CustomNavigationPage/" + page, parameters, useModalNavigation: true));

        /// <summary>
        /// Reads group 1001 from the server state on every access, so assertions see what the app's
        /// requests changed. Single throws if the group is absent.
        /// </summary>
        Group General => server.State.Groups.Single(g => g.Id == 1001);

        /// <summary>A conference that Olivia hosts, her company taking part through "Summit".</summary>
        Conference HostSummit()
        {
            // Adds conference 4501, hosted by user 101, and links the ACMEX group 4502 (members
            // 101 and 103) to it through ConferenceId. The page counts this group as its single
            // work domain.
            var conference = new Conference { Id = 4501, Name = "Summit", HostUserId = 101 };
            server.State.Conferences.Add(conference);
            server.State.Groups.Add(new Group { Id = 4502, CompanyCode = "ACMEX", Name = "Summit", OwnerId = 101, MemberIds = { 101, 103 }, ConferenceId = 4501 });
            return conference;
        }

        [Fact]
        public void RenameAndDescribeAGroup()
        {
            // Olivia owns General, so the details page opens with edit controls.
            SignIn("olivia", "owner-pass");
            var screen = OpenInfo("General");
            Assert.EndsWith("/GroupDetailPage", PathOf(screen));
            Assert.Contains("Company-wide news", screen);
            Assert.Contains("Members: 4/4", screen);

            // Rename commits the name on its own. The description first needs the Description
            // button to show the editor, and Save to send it, after which the editor is gone.
            Type("[Group name] General", "General news");
            Tap("button Rename");
            Tap("button Description");
            Type("editor [Description]", "News for all of us");
            screen = Tap("button Save");

            Assert.Equal("General news", General.Name);
            Assert.Equal("News for all of us", General.Description);
            Assert.DoesNotContain("editor [Description]", screen);

            // Going back and reopening under the new name checks that the page shows what the
            // server now holds, not stale page state.
            Do("back");
            screen = OpenInfo("General news");
            Assert.Contains("[Group name] General news", screen);
            Assert.Contains("News for all of us", screen);
        }

        [Fact]
        public void HidePastMessagesAndWhoMayWrite()
        {
            // The plan is raised first. Without a paid plan the write-policy picker is disabled,
            // as AGroupAdminManagesWhoMayWriteWaitsForAPlan shows.
            server.State.SetPlan("ACMEX", Common.PlanCode_Pro);
            SignIn("olivia", "owner-pass");
            OpenInfo("General");

            // The only switch that starts off here is the one for hiding past messages, as the
            // HidePastMessages assert below confirms.
            Do($"toggle {Number("switch off")}");
            // Option 1 of the picker is "Business owner and administrators"; the line check proves
            // the choice was applied.
            var screen = Do($"pick {Number("picker")} 1");
            Assert.Contains("Business owner and administrators", Line(screen, "picker"));
            Do("wait 1");

            Assert.True(server.State.SettingOf(1001).HidePastMessages);
            Assert.Equal(Common.GroupWritePolicyLevel_BusinessOwnerAndAdministrator, server.State.SettingOf(1001).WritePolicyLevel);
            // With that policy, member 103 can no longer write to General.
            Assert.False(server.State.MayWrite(General, 103));
        }

        [Fact]
        public void RemoveAMemberAndSetAnAdmin()
        {
            SignIn("olivia", "owner-pass");
            OpenInfo("General");

            // Part 3 of Mia's row is her membership toggle. Turning it off removes her, which is
            // why the count drops to 3/4.
            Do($"toggle {Number("| Mia Member |")}.3");
            var screen = TapInRow("| Adam Admin |", "cp_more_w.png");
            Assert.Contains("-- action sheet: Adam Admin", screen);
            screen = Do("answer Set as group administrator");
            Assert.Contains("group_admin.png", Line(screen, "Adam Admin"));
            Assert.Contains("Members: 3/4", screen);
            Do("back");

            Assert.Equal(new long[] { 101, 102, 104 }, General.MemberIds.OrderBy(x => x));
            Assert.Equal(new long[] { 102 }, server.State.SettingOf(1001).AdminIds);

            // Re-opened, the admin keeps the badge; an external member is offered no admin role; the next member change keeps the admin.
            screen = OpenInfo("General");
            Assert.Contains("group_admin.png", Line(screen, "Adam Admin"));
            Assert.DoesNotContain("cp_more_w.png", Line(screen, "Eric External"));
            // Toggling Mia back on re-adds her. The admin list must survive that member change
            // unchanged.
            Do($"toggle {Number("| Mia Member |")}.3");
            Do("back");
            Assert.Equal(new long[] { 101, 102, 103, 104 }, General.MemberIds.OrderBy(x => x));
            Assert.Equal(new long[] { 102 }, server.State.SettingOf(1001).AdminIds);
        }

        [Fact]
        public void SetRemoveAndViewTheGroupIcon()
        {
            // An 8-character slice of a new Guid keeps temp file names distinct between runs.
            var picture = Path.Combine(Path.GetTempPath(), "icon-" + Guid.NewGuid().ToString("N")[..8] + ".png");
            File.WriteAllBytes(picture, new byte[] { 137, 80, 78, 71, 1, 2, 3 });
            SignIn("olivia", "owner-pass");
            OpenInfo("General");

            // The file command must come before Upload, so that the picker opened by the "Photo"
            // answer returns this file.
            Do("file " + picture);
            Tap("button Upload");
            Do("answer Photo");
            var screen = Do("wait 2");
            Assert.NotEqual("", General.IconFilename);
            // The server keeps icon bytes under "group/1001/" plus the stored file name. The
            // rendered image URL and a direct HTTP GET must both return the same bytes that were
            // written.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 1, 2, 3 }, server.State.IconBytes[$"group/1001/{General.IconFilename}"]);
            Assert.Contains("/dpmobile/icon/group/101/", Line(screen, "2. image"));
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal(new byte[] { 137, 80, 78, 71, 1, 2, 3 }, http.GetByteArrayAsync($"{server.BaseAddress}/dpmobile/icon/group/101/{General.IconFilename}").Result);

            Tap("button View");
            screen = Tap("button Close");
            Tap("button Upload");
            // Answering Remove in the Upload sheet clears the stored icon name back to an empty
            // string.
            Do("answer Remove");
            Do("wait 1");
            Assert.Equal("", General.IconFilename);
        }

        [Fact]
        public void FilterMembersThenOpenOneAndTheOwner()
        {
            SignIn("olivia", "owner-pass");
            OpenInfo("General");

            Tap("toolbar Filter");
            Type("[Filter]", "mia");
            // "done" on the filter entry applies it, so rows that don't match "mia" disappear.
            var screen = Do($"done {Number("[Filter]")}");
            Assert.DoesNotContain("Adam Admin", screen);

            screen = Tap("| Mia Member |");
            Do("wait 1");
            screen = Screen.Current.Render();
            Assert.EndsWith("/GroupDetailPage/UserDetailPage", PathOf(screen));
            Assert.Contains("mia@acme.example", screen);
            // The user details page lists the groups shared with Mia, General among them.
            Assert.Contains("| General", screen);

            Do("back");
            screen = Tap("button Business owner");
            Do("wait 1");
            Assert.Contains("Olivia Owner", Screen.Current.Render());
            Do("back");
            // Documents leads from the details page into the group workspace.
            screen = Tap("button Documents");
            Assert.EndsWith("/GroupDetailPage/GroupMainPage", PathOf(screen));
        }

        [Fact]
        public void AMemberOnlyReads()
        {
            // Mia is a plain member. She opens the page from the workspace and must see only
            // counts, with no rename, upload, switch or picker.
            SignIn("mia", "member-pass");
            var screen = OpenFromWorkspace("General");
            Assert.EndsWith("/GroupDetailPage", PathOf(screen));
            Assert.Contains("Members: 4", screen);
            Assert.DoesNotContain("button Rename", screen);
            Assert.DoesNotContain("button Upload", screen);
            Assert.DoesNotContain("switch", screen);
            Assert.DoesNotContain("picker", screen);
        }

        [Fact]
        public void AGroupAdminManagesWhoMayWriteWaitsForAPlan()
        {
            // Making user 102 a group admin of 1001 lets Adam edit General without being its
            // owner.
            server.State.SettingOf(1001).AdminIds.Add(102);
            SignIn("adam", "admin-pass");
            var screen = OpenFromWorkspace("General");
            // The picker is shown but disabled for him on the current plan.
            Assert.Contains("(disabled)", Line(screen, "picker"));

            Type("[Group name] General", "Everyone");
            Tap("button Rename");
            Assert.Equal("Everyone", General.Name);
            // Renaming still works. No logged settings request may carry write_policy_level, so a
            // rename never resends a policy he cannot set.
            Assert.DoesNotContain(server.State.LoggedRequests("SetChatGroupSettingsJson"), r => r.Body.Contains("write_policy_level"));
        }

        [Fact]
        public void InviteADomainThenCancelTheInvitation()
        {
            HostSummit();
            SignIn("olivia", "owner-pass");
            var screen = OpenInfo("Summit");
            // A group tied to a conference opens ConferenceManagementPage instead of
            // GroupDetailPage.
            Assert.EndsWith("/ConferenceManagementPage", PathOf(screen));
            Assert.Contains("Work domains: 1", screen);
            Assert.Contains("Mia Member", screen);
            Tap("| Mia Member");
            Assert.Contains("mia@acme.example", Do("wait 1"));
            Do("back");
            // Tapping a domain's header opens that domain's group details, one level deeper.
            TapInHeader("Acme Trading");
            Assert.EndsWith("/ConferenceManagementPage/GroupDetailPage", PathOf(Do("wait 1")));
            Do("back");

            Tap("button Add work domain representatives");
            // Dora Device's row add icon invites her domain; after OK, the server records user 201
            // as invitee.
            screen = TapInRow("| Dora Device |", "cp_add_w.png");
            Assert.Contains("Do you want to invite this work domain", screen);
            Do("answer OK");
            screen = Do("wait 1");
            var invitation = server.State.ConferenceInvitations.Single(i => i.ConferenceId == 4501);
            Assert.Equal(201, invitation.InviteeId);
            Assert.Contains("Invitation sent", Line(screen, "-- Lockdown Devices"));

            // The header of a pending invitation offers its cancellation, and OK removes the
            // invitation from the server.
            TapInHeader("Lockdown Devices");
            Do("answer OK");
            Do("wait 1");
            Assert.DoesNotContain(server.State.ConferenceInvitations, i => i.ConferenceId == 4501);
        }

        [Fact]
        public void AFourthDomainIsRefused()
        {
            HostSummit();
            // ACMEX and LOCKDV take part and an invitation to user 401 is pending. The pending
            // invitation counts toward the limit of 3, so adding is refused.
            server.State.Groups.Add(new Group { Id = 4503, CompanyCode = "LOCKDV", Name = "Summit", OwnerId = 201, MemberIds = { 201 }, ConferenceId = 4501 });
            server.State.ConferenceInvitations.Add(new Invitation { Id = 4504, ConferenceId = 4501, InviterId = 101, InviteeId = 401, CreateDatetime = DateTime.UtcNow });
            SignIn("olivia", "owner-pass");
            var screen = OpenInfo("Summit");
            Assert.Contains("Work domains: 2", screen);
            Assert.Contains("-- Northwind Partners", screen);

            screen = Tap("button Add work domain representatives");
            Assert.Contains("-- alert: Info", screen);
            Assert.Contains("up to 3 work domains", screen);
            Do("answer OK");
            // After OK, no empty selection list is left open.
            Assert.DoesNotContain("list (0)", Screen.Current.Render());
        }

        [Fact]
        public void DismissADomainOnlyWithItsCode()
        {
            HostSummit();
            server.State.Groups.Add(new Group { Id = 4503, CompanyCode = "LOCKDV", Name = "Summit", OwnerId = 201, MemberIds = { 201 }, ConferenceId = 4501 });
            SignIn("olivia", "owner-pass");
            var screen = OpenInfo("Summit");

            // The dismiss dialog asks for the domain's code.
            screen = TapInHeader("Lockdown Devices");
            Assert.Contains("To confirm, type LOCKDV below.", screen);
            // The match is case-sensitive: "lockdv" shows no Dismiss button, and only "LOCKDV"
            // does.
            screen = Confirm("lockdv");
            Assert.DoesNotContain("button Dismiss", screen);
            Confirm("LOCKDV");
            Tap("button Dismiss");
            screen = Do("wait 1");

            // Dismissing only unlinks the group (ConferenceId back to 0); group 4503 itself stays.
            Assert.Equal(0, server.State.Groups.Single(g => g.Id == 4503).ConferenceId);
            Assert.Contains("Work domains: 1", screen);
            Assert.DoesNotContain("Lockdown Devices", screen);
        }

        [Fact]
        public void QuitAConferenceAsAParticipant()
        {
            // Olivia's team joins conference 4001 as a participant, so the page offers Quit but
            // not Disband.
            server.State.Groups.Add(new Group { Id = 4503, CompanyCode = "ACMEX", Name = "Rollout team", OwnerId = 101, MemberIds = { 101 }, ConferenceId = 4001 });
            SignIn("olivia", "owner-pass");
            var screen = OpenInfo("Device Rollout");
            Assert.Contains("-- Lockdown Devices Host", screen);
            Assert.DoesNotContain("button Disband", screen);

            Tap("button Quit conference");
            Confirm("ACMEX");
            // The confirm dialog's button has the same label as the page's button, so Last picks
            // the later one, which is the dialog's.
            Do("tap " + Last("button Quit conference"));
            Do("wait 1");

            Assert.Equal(0, server.State.Groups.Single(g => g.Id == 4503).ConferenceId);
            screen = Screen.Current.Render();
            // After quitting, the app returns to My groups. The conference is gone from the list,
            // while the group shows under its own name.
            Assert.EndsWith("/MyGroups", PathOf(screen));
            Assert.DoesNotContain("| Device Rollout |", screen);
            Assert.Contains("| Rollout team |", screen);
        }

        [Fact]
        public async System.Threading.Tasks.Task AnInvitationAcceptedByTheOtherCompanyShowsOnTheReopenedPage()
        {
            HostSummit();
            server.State.ConferenceInvitations.Add(new Invitation { Id = 4504, ConferenceId = 4501, InviterId = 101, InviteeId = 401, CreateDatetime = DateTime.UtcNow });
            SignIn("olivia", "owner-pass");
            Assert.Contains("Invitation sent", Line(OpenInfo("Summit"), "-- Northwind Partners"));
            Do("back");

            // Nina accepts through the server API while Olivia's page is closed. Reopening must
            // then show the new domain with its member count.
            await PostAs("nina", "north-pass", "NORTHW", "/wcf_filefolder/svc/post/AcceptConferenceInvitationJson", "{\"invitation_ids\":[4504]}");
            var screen = OpenInfo("Summit");
            Assert.Contains("Work domains: 2", screen);
            Assert.Contains("Members: 1", Line(screen, "-- Northwind Partners"));
        }

        [Fact]
        public void RenameDescribeIconThenDisbandAConference()
        {
            var conference = HostSummit();
            var picture = Path.Combine(Path.GetTempPath(), "conf-" + Guid.NewGuid().ToString("N")[..8] + ".png");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
            SignIn("olivia", "owner-pass");
            OpenInfo("Summit");

            Type("[Group name] Summit", "Summit 2027");
            Tap("button Rename");
            Tap("button Description");
            Type("editor [Description]", "Partners meet");
            Tap("button Save");
            Do("file " + picture);
            Tap("button Upload");
            // "Take photo" also takes the file given with the file command.
            Do("answer Take photo");
            Do("wait 2");
            Assert.Equal(("Summit 2027", "Partners meet"), (conference.Name, conference.Description));
            Assert.NotEqual("", conference.IconFilename);

            Tap("button Disband conference");
            Confirm("ACMEX");
            // Last is needed for the same reason as in the quit test.
            Do("tap " + Last("button Disband conference"));
            Do("wait 1");
            Assert.DoesNotContain(conference, server.State.Conferences);
            // Disbanding removes the conference and unlinks group 4502, which keeps existing.
            Assert.Equal(0, server.State.Groups.Single(g => g.Id == 4502).ConferenceId);
        }

        [Fact]
        public void UserDetailOpensASharedGroup()
        {
            SignIn("olivia", "owner-pass");
            OpenInfo("General");
            Tap("| Adam Admin |");
            var screen = Do("wait 1");
            Assert.Contains("adam@acme.example", screen);
            // User details list Adam's shared groups, Admins among them.
            Assert.Contains("| Admins", screen);

            Tap("| Admins");
            screen = Do("wait 1");
            Assert.EndsWith("/UserDetailPage/GroupDetailPage", PathOf(screen));
            // Element 3 of the opened group page shows Admins, and the page offers Documents.
            Assert.Contains("Admins", Line(screen, "3. "));
            Assert.Contains("button Documents", screen);
        }

        [Fact]
        public void PickGroupsAndContactsAsAFilter()
        {
            SignIn("olivia", "owner-pass");
            var filter = new GroupContactFilter();
            // The filter object is passed in and filled by the page; only Apply sets it confirmed.
            var screen = Open("GroupContactSelectionPage", new NavigationParameters { { "GroupContactFilter", filter } });
            Assert.True(screen.Contains("| General"), screen);
            Assert.Contains("| Admins", screen);

            Tap("| Admins");
            Tap("button My contacts");
            screen = Tap("| Dora Device");
            Tap("button Apply");

            Assert.True(filter.IsConfirmed);
            // The picked group and contact come back as 1002 and 5002, in that order.
            Assert.Equal(new long[] { 1002, 5002 }, filter.GroupIDs);
            Assert.DoesNotContain("GroupContactSelectionPage", PathOf(Screen.Current.Render()));
        }

        [Fact]
        public void PickAUserThenResetOrCancel()
        {
            SignIn("olivia", "owner-pass");
            var selector = new UserSelector();
            var screen = Open("UserSelectionPage", new NavigationParameters { { "UserSelector", selector } });
            Assert.Contains("Mia Member", screen);
            // The signed-in user herself is not offered.
            Assert.DoesNotContain("Olivia Owner", screen);

            Tap("| Adam Admin");
            Tap("| Mia Member");
            // Reset clears both picks, so only Mia, who is picked again, ends up in UserIDs as
            // 103.
            Tap("button Reset");
            Tap("| Mia Member");
            Tap("button Apply");
            Assert.Equal(new long[] { 103 }, selector.UserIDs);

            Open("UserSelectionPage", new NavigationParameters { { "UserSelector", selector } });
            Tap("button Cancel");
            // Reopened with the same selector, Cancel leaves IsConfirmed false.
            Assert.False(selector.IsConfirmed);
        }

        [Fact]
        public void PickADomainFromTheListHandedIn()
        {
            SignIn("olivia", "owner-pass");
            var selector = new DomainSelector();
            // Activator.CreateInstance with true also allows a non-public parameterless
            // constructor. The tuple then sets the three values the list displays.
            Selectable<Domain> Row(long id, string code, string name)
            {
                // The caller's domains come from the server's domain info; here only what the list shows.
                var domain = (Domain)Activator.CreateInstance(typeof(Domain), true);
                (domain.ID, domain.Code, domain.Name) = (id, code, name);
                return new Selectable<Domain>(domain);
            }
            var domains = new List<Selectable<Domain>> { Row(1, "ACMEX", "Acme Trading"), Row(4, "NORTHW", "Northwind Partners") };
            var screen = Open("DomainSelectionPage", new NavigationParameters { { "DomainSelector", selector }, { "DomainList", domains } });
            // Each domain row shows its code in brackets.
            Assert.Contains("[ACMEX]", screen);

            Tap("cp_filter_w.png");
            Type("[Filter]", "north");
            screen = Do($"done {Number("[Filter]")}");
            Assert.DoesNotContain("[ACMEX]", screen);
            Tap("[NORTHW]");
            Tap("button Apply");

            Assert.True(selector.IsConfirmed);
            // Only the filtered Northwind row was picked, so DomainIDs holds just its id 4.
            Assert.Equal(new long[] { 4 }, selector.DomainIDs);
        }
    }
}
