/*
 * UI tests of the groups and contacts tabs drive the app with text commands and read the rendered
 * screen as plain lines, then check both the screen text and the server's state after each action.
 * Each test signs in through SignIn and switches tab with one of the tab constants. It finds rows
 * and buttons by their text with Line, Press and TapInRow, which turn one line of the render into
 * the number a tap command takes. Allow changes a user's role flags on the server before sign-in,
 * so a test can decide which toolbar buttons should appear.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ChatPointX.Helpers;
using ConsoleScreen;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The tabs of groups and contacts (other groups, my groups, contacts), adding a contact and
    /// adding a group, from the program's start through the sign-in screen.
    /// </summary>
    public class GroupsContactsTests : ScreenTest
    {
        // The tabs of CustomTabbedPage; ExternalUserTabbedPage has no My groups.
        const string OtherGroups = "tab 1", MyGroups = "tab 2", Contacts = "tab 3";

        /// <summary>
        /// Signs in to the ACMEX domain and returns the screen shown after the last tap; when a pin
        /// is given, it is typed after the first Sign in and a second Sign in is tapped, so only
        /// the tests of the member login pass one.
        /// </summary>
        static string SignIn(string login, string password, string pin = null)
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", login);
            Type("[Password]", password);
            var screen = Tap("button Sign in");
            if (pin != null)
            {
                Type("[2FA PIN]", pin);
                screen = Tap("button Sign in");
            }
            return screen;
        }

        /// <summary>The screen's line that holds the text.</summary>
        static string Line(string screen, string text) => screen.Split('\n').First(l => l.Contains(text));

        /// <summary>Taps the button that shows just this text (not a tappable layout around it).</summary>
        static string Press(string text)
        {
            // A line matches only when it starts with "N. button " and ends with ". button " plus
            // the text, so in effect the whole label must equal the text: Press("Accept") does not
            // match a line "7. button Accept invitation".
            var line = Screen.Current.Render().Split('\n').FirstOrDefault(l => Regex.IsMatch(l, @"^\d+\. button ") && l.EndsWith(". button " + text));
            // On failure the message carries the whole render, which shows what was on screen in
            // place of the button.
            Assert.True(line != null, $"no button {text} on screen:\n{Screen.Current.Render()}");
            // The number to tap is everything before the first period, e.g. "12" from "12. button
            // Create".
            return Do("tap " + line.Substring(0, line.IndexOf('.')));
        }

        /// <summary>Taps the thing (N.i.k) that shows the text, in the list row that holds rowText.</summary>
        static string TapInRow(string rowText, string text)
        {
            // The rendered line starts with the row number; Substring skips it and the one
            // character after it, and the rest is split on " | " into the row's things in order.
            var row = Number(rowText);
            var parts = Line(Screen.Current.Render(), rowText).Substring(row.Length + 1).Split(" | ");
            // Things are numbered from 1, so the zero-based index is raised by one: a match in the
            // second part gives index 1 and the tap N.2. If no part holds the text, FindIndex
            // gives -1 and the tap becomes N.0.
            return Do($"tap {row}.{Array.FindIndex(parts, p => p.Contains(text)) + 1}");
        }

        /// <summary>
        /// Writes both role flags straight onto the server's user record; Single needs exactly one
        /// user with that login name and throws otherwise. Tests call it before SignIn so the flags
        /// are in place when the user signs in.
        /// </summary>
        static void Allow(ValnoDorServer.RunningServer server, string login, bool createGroup, bool inviteContact)
        {
            var user = server.State.Users.Single(u => u.LoginName == login);
            user.AllowCreateCpGroup = createGroup;
            user.AllowInviteCpContact = inviteContact;
        }

        [Fact]
        public void MyGroupsListsTheGroupsTheUserOwns()
        {
            SignIn("olivia", "owner-pass");
            var screen = Do(MyGroups);

            Assert.Contains("title: My groups", screen);
            // Line picks the General row, so the group's description must be rendered on the same
            // line as its name.
            Assert.Contains("Company-wide news", Line(screen, "| General |"));
            // Admins is listed under Other groups, as the next test shows, and not among the
            // groups the user owns.
            Assert.DoesNotContain("Admins", screen);
        }

        [Fact]
        public void MuteAndUnmuteAGroup()
        {
            SignIn("olivia", "owner-pass");
            Do(MyGroups);

            // Tapping the bell of the General row toggles it; the row is looked up again in the
            // fresh render, so the second tap looks for the icon's new name.
            var screen = TapInRow("| General |", "cp_notification_on_w.png");
            Assert.Contains("cp_notification_off_w.png", Line(screen, "| General |"));
            // The server must follow the screen: muting turns notifications off for that pair of
            // ids, and unmuting turns them back on.
            Assert.False(server.State.NotificationAllowed(101, 1001));

            screen = TapInRow("| General |", "cp_notification_off_w.png");
            Assert.Contains("cp_notification_on_w.png", Line(screen, "| General |"));
            Assert.True(server.State.NotificationAllowed(101, 1001));
        }

        [Fact]
        public void OtherGroupsAndAcceptAConferenceInvitation()
        {
            SignIn("olivia", "owner-pass");
            var screen = Do(OtherGroups);
            // Lines starting with "-- " are section headers; both the Invitations section and the
            // inviter's section get one.
            Assert.StartsWith("-- ", Line(screen, "Invitations"));
            Assert.StartsWith("-- ", Line(screen, "Adam Admin"));
            Assert.Contains("| Admins", screen);

            // Opening the invited conference shows its inviter and company before it is answered.
            screen = Tap("Device Rollout");
            Assert.Contains("Dora Device", screen);
            Assert.Contains("Lockdown Devices (Work domains: 1)", screen);
            screen = Press("Accept");

            // After Accept the Invitations section is gone, the invitation is removed on the
            // server, and a group tied to the conference is added, which My groups then shows with
            // the conference icon.
            Assert.DoesNotContain("Invitations", screen);
            Assert.DoesNotContain(server.State.ConferenceInvitations, i => i.InviteeId == 101);
            Assert.Contains(server.State.Groups, g => g.OwnerId == 101 && g.ConferenceId == 4001);
            Assert.Contains("cp_conference_g.png", Line(Do(MyGroups), "| Device Rollout |"));
        }

        [Fact]
        public void ConferenceInvitationClosedThenRejected()
        {
            SignIn("olivia", "owner-pass");
            Do(OtherGroups);
            Tap("Device Rollout");

            // X closes the invitation without answering, so it stays listed and can be opened
            // again for Reject.
            Assert.DoesNotContain("button Accept", Press("X"));

            Tap("Device Rollout");
            var screen = Press("Reject");
            // Reject removes the row from the screen but keeps the invitation on the server, with
            // Status "Rejected".
            Assert.DoesNotContain("Device Rollout", screen);
            Assert.Equal("Rejected", server.State.ConferenceInvitations.Single(i => i.Id == 6101).Status);
        }

        [Fact]
        public void ContactsAndAcceptAContactInvitation()
        {
            SignIn("olivia", "owner-pass");
            var screen = Do(Contacts);
            // Contacts are grouped under one header per company, written as "code - name".
            Assert.Contains("-- LOCKDV - Lockdown Devices", screen);
            Assert.Contains("| Dora Device |", screen);

            screen = Tap("Nina North");
            Assert.Contains("Northwind Partners", screen);
            // Accepting the contact invitation replaces the Invitations section with a section for
            // the inviter's company and adds the contact record on the server.
            screen = Press("Accept");

            Assert.DoesNotContain("-- Invitations", screen);
            Assert.Contains("-- NORTHW - Northwind Partners", screen);
            Assert.Contains(server.State.Contacts, c => c.OwnerId == 401 && c.ContactUserId == 101);
        }

        [Fact]
        public void AddAContactByChatPointIdThenDeleteTheInvitation()
        {
            SignIn("olivia", "owner-pass");
            Do(Contacts);

            var screen = Tap("toolbar Add contact");
            Assert.EndsWith("/AddContactPage", PathOf(screen));
            // A ChatPoint ID joins a domain and a login name with a colon; the domain is given in
            // lower case here and is still found, showing the person's name and company.
            Type("[Enter ChatPoint ID]", "acmex:adam");
            screen = Tap("button cp_search_w.png");
            Assert.Contains("Adam Admin", screen);
            Assert.Contains("Acme Trading", screen);
            screen = Press("Send invitation");

            // Once the invitation is sent, its button disappears and the server holds the
            // invitation with Status "Sent".
            Assert.DoesNotContain("button Send invitation", screen);
            Assert.Contains(server.State.ContactInvitations, i => i.InviterId == 101 && i.InviteeId == 102 && i.Status == "Sent");

            // Back on Contacts, the pending invitation is a row ending in the company and
            // "Invitation sent"; tapping it asks for confirmation, and OK deletes the invitation
            // from both the list and the server.
            screen = Do("back");
            Assert.EndsWith("Acme Trading - Invitation sent", Line(screen, "| Adam Admin |"));
            Tap("Adam Admin");
            screen = Do("answer OK");
            Assert.DoesNotContain("Adam Admin", screen);
            Assert.DoesNotContain(server.State.ContactInvitations, i => i.InviterId == 101);
        }

        [Fact]
        public void ScannedChatPointIdIsLookedUp()
        {
            SignIn("olivia", "owner-pass");
            Do(Contacts);
            Tap("toolbar Add contact");

            // The scan command comes before Scan QR code is pressed, so the scanned text is ready
            // when the button reads it; the result fills the ID field and is looked up as if
            // typed.
            Do("scan ACMEX:mia");
            var screen = Press("Scan QR code");

            Assert.Contains("[Enter ChatPoint ID] ACMEX:mia", screen);
            Assert.Contains("Mia Member", screen);
            Assert.Contains("button Send invitation", screen);
        }

        [Fact]
        public void AcceptAnInvitationReceivedFromAddContact()
        {
            SignIn("olivia", "owner-pass");
            Do(Contacts);
            Tap("toolbar Add contact");

            // Looking up someone who has already invited the user offers Accept invitation in
            // place of Send invitation.
            Type("[Enter ChatPoint ID]", "NORTHW:nina");
            Tap("button cp_search_w.png");
            var screen = Press("Accept invitation");

            Assert.Contains(server.State.Contacts, c => c.OwnerId == 401 && c.ContactUserId == 101);
            Assert.DoesNotContain("button Accept invitation", screen);
            // Back on Contacts, the new contact's company section is shown.
            Assert.Contains("-- NORTHW - Northwind Partners", Do("back"));
        }

        [Fact]
        public void CreateAGroupAndSeeItListed()
        {
            SignIn("mia", "member-pass", "123456");
            Do(MyGroups);

            var screen = Tap("toolbar Add group");
            Assert.EndsWith("/AddChatGroupPage", PathOf(screen));
            Type("[Enter your group name]", "Launch plan");
            // Create returns to My groups; a group made without the conference option has
            // ConferenceId 0 and no conference icon.
            screen = Press("Create");

            Assert.EndsWith("/MyGroups", PathOf(screen));
            Assert.DoesNotContain("cp_conference_g.png", Line(screen, "| Launch plan |"));
            Assert.Contains(server.State.Groups, g => g.Name == "Launch plan" && g.OwnerId == 103 && g.ConferenceId == 0);
        }

        [Fact]
        public void CreateAConference()
        {
            SignIn("mia", "member-pass", "123456");
            Do(MyGroups);
            Tap("toolbar Add group");
            Type("[Enter your group name]", "Partner summit");

            // Number finds the checkbox that is off; toggling it makes the new group a conference,
            // which gets a non-zero ConferenceId and the conference icon.
            Do($"toggle {Number("checkbox off")}");
            var screen = Press("Create");

            Assert.Contains("cp_conference_g.png", Line(screen, "| Partner summit |"));
            Assert.Contains(server.State.Groups, g => g.Name == "Partner summit" && g.ConferenceId != 0);
        }

        // ---- the rules ----

        [Fact]
        public void RoleFlagsHideAddGroupAndAddContact()
        {
            // With both flags off, neither Add button appears on any tab, but Contacts still
            // offers Search.
            Allow(server, "mia", createGroup: false, inviteContact: false);
            SignIn("mia", "member-pass", "123456");

            Assert.DoesNotContain("toolbar Add group", Do(OtherGroups));
            Assert.DoesNotContain("toolbar Add group", Do(MyGroups));
            var screen = Do(Contacts);
            Assert.DoesNotContain("toolbar Add contact", screen);
            Assert.Contains("toolbar Search", screen);
        }

        [Fact]
        public void RoleFlagsShowAddGroupAndAddContact()
        {
            Allow(server, "mia", createGroup: true, inviteContact: true);
            SignIn("mia", "member-pass", "123456");

            Assert.Contains("toolbar Add group", Do(OtherGroups));
            Assert.Contains("toolbar Add group", Do(MyGroups));
            Assert.Contains("toolbar Add contact", Do(Contacts));
        }

        [Fact]
        public void ExternalUserMayNotAddAGroupEvenWithTheFlag()
        {
            // The external user lands on ExternalUserTabbedPage, and although Settings shows the
            // create-group flag on, Other groups (tab 1 on this page too) shows no Add group.
            Allow(server, "eric", createGroup: true, inviteContact: false);
            var screen = SignIn("eric", "external-pass");

            Assert.EndsWith("/ExternalUserTabbedPage/RecentMessages", PathOf(screen));
            Assert.True(Settings.IsExternal && Settings.AllowCreateCpGroup);
            screen = Do(OtherGroups);
            Assert.Contains("| General |", screen);
            Assert.DoesNotContain("toolbar Add group", screen);
        }

        [Fact]
        public void EmptyOrUnknownChatPointIdIsInvalid()
        {
            Allow(server, "mia", createGroup: true, inviteContact: true);
            SignIn("mia", "member-pass", "123456");
            Do(Contacts);
            Tap("toolbar Add contact");

            // A search with the field still empty is already rejected.
            Assert.Contains("Invalid ChatPoint ID.", Tap("button cp_search_w.png"));

            Type("[Enter ChatPoint ID]", "ACMEX:nobody");
            var screen = Tap("button cp_search_w.png");
            Assert.Contains("Invalid ChatPoint ID.", screen);
            Assert.DoesNotContain("button Send invitation", screen);

            // One's own ID is found, but cannot be invited; nor can a contact already made.
            Type("[Enter ChatPoint ID]", "ACMEX:mia");
            // Being found is not enough to be invited: one's own ID and an existing contact both
            // show the person but no Send invitation button.
            screen = Tap("button cp_search_w.png");
            Assert.DoesNotContain("Invalid ChatPoint ID.", screen);
            Assert.Contains("Mia Member", screen);
            Assert.DoesNotContain("button Send invitation", screen);

            Type("[Enter ChatPoint ID]", "ACMEX:eric");
            screen = Tap("button cp_search_w.png");
            Assert.Contains("Eric External", screen);
            Assert.Contains("already in your contact list", screen);
            Assert.DoesNotContain("button Send invitation", screen);
        }
    }
}
