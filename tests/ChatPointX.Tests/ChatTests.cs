/*
 * Tests that drive the chat app through a text-screen harness: every test signs in and opens the
 * seeded General room via OpenGeneral, then acts with Type, Tap and Do and checks both the screen
 * text those calls return and the fake server's State. Some tests change server state first, such
 * as the plan, seeded messages or group membership, so the app sees it at sign-in. The helpers
 * build on each other: Send waits for the outgoing queue, ActOn opens the action menu on one
 * message, RoomTexts reads a room's texts back in Id order, and Printed captures what the app
 * writes to the console.
 */
using System.Linq;
using ChatPointX.Helpers;
using ChatPointX.Services;
using ConsoleScreen;
using Plugin.Connectivity;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The chat (ChatRoomPro), opened from the recent list after Olivia signs in, and the pages it
    /// opens: drafts, text templates, message details.
    /// </summary>
    public class ChatTests : ScreenTest
    {
        /// <summary>
        /// Starts the app, signs in to the domain with the owner's credentials and taps the General
        /// entry on the recent list; the returned chat screen is what later asserts inspect.
        /// </summary>
        static string OpenGeneral()
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", "olivia");
            Type("[Password]", "owner-pass");
            Tap("button Sign in");
            return Tap("General");
        }

        /// <summary>
        /// The two-second wait after tapping Send lets the outgoing queue reach the server before
        /// callers read server.State, so checks right after Send see the new message.
        /// </summary>
        static string Send(string text)
        {
            Type("editor [Type a message]", text);
            Tap("button Send");
            return Do("wait 2");
        }

        /// <summary>
        /// Ordering by Id makes Last and TakeLast follow sending order; room defaults to 1001, the
        /// room OpenGeneral opens.
        /// </summary>
        static string[] RoomTexts(ValnoDorServer.RunningServer server, long room = 1001) =>
            server.State.Messages.Where(m => m.RoomId == room).OrderBy(m => m.Id).Select(m => m.Text).ToArray();

        [Fact]
        public void ASeededChatOpensWithItsMessagesByDayAndIsMarkedRead()
        {
            var screen = OpenGeneral();
            // The screen path ends with the chat page, so sign-in went through the recent list
            // into the room.
            Assert.EndsWith("/ChatRoomPro", PathOf(screen));
            Assert.Contains("title: General", screen);
            Assert.Contains("-- 2026-03-02", screen);
            Assert.Contains("Adam Admin | Thanks Olivia, the admin console is set up.", screen);
            Assert.Contains("Eric External | Looking forward to it.", screen);
            // Opening the room must move the user's read pointer (user 101) to the newest message
            // Id in room 1001, not just to a message on screen.
            Assert.Equal(server.State.Messages.Where(m => m.RoomId == 1001).Max(m => m.Id),
                server.State.ReadPointers.Single(p => p.UserId == 101 && p.RoomId == 1001).MessageId);
        }

        [Fact]
        public void ATextIsSentThroughTheQueueAndListed()
        {
            OpenGeneral();
            var screen = Send("Hello from the chat");
            Assert.Equal("Hello from the chat", RoomTexts(server).Last());
            // Splitting on the "-- " day headers and taking the last part checks that the text
            // appears under the newest day, not just anywhere.
            Assert.Contains("Hello from the chat", screen.Split("-- ").Last());
            // The editor label followed straight by a newline means the composer was cleared after
            // sending.
            Assert.Contains("editor [Type a message]\n", screen);
        }

        [Fact]
        public void OfflineAMessageWaitsInTheQueueAndGoesWhenBack()
        {
            OpenGeneral();
            // Going offline before sending keeps the message in the local queue; the "-- Sending"
            // section marks it as not yet delivered.
            CrossConnectivity.Current.IsConnected = false;
            var screen = Send("Sent later");
            Assert.DoesNotContain("Sent later", RoomTexts(server));
            Assert.Contains("-- Sending", screen);

            CrossConnectivity.Current.IsConnected = true;
            Send("Sent now");
            // Once the connection is back, sending again flushes the queue, and TakeLast(2) shows
            // the older queued message reached the server before the new one.
            Assert.Equal(new[] { "Sent later", "Sent now" }, RoomTexts(server).TakeLast(2));
        }

        [Fact]
        public void AFilePickedForTheMessageIsUploadedFirstThenSentWithIt()
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "chat-report.txt");
            System.IO.File.WriteAllText(path, "quarterly figures");
            OpenGeneral();
            // The file command sets the file the next picker returns; Upload then asks for a kind,
            // answered with Document.
            Do("file " + path);
            Tap("button Upload");
            var screen = Do("answer Document");
            Assert.Contains("📎 chat-report.txt", screen);

            screen = Send("See the report");
            // The newest server message must carry CommentFileId, and the file it points to must
            // sit in folder 1001, the room's id.
            var sent = server.State.Messages.Last();
            var file = server.State.Files.Single(f => f.Id == sent.CommentFileId);
            Assert.Equal(("See the report", "chat-report.txt", 1001L), (sent.Text, file.Name, file.FolderId));
            Assert.Contains("chat-report.txt", screen.Split("-- ").Last());
        }

        /// <summary>Holds (long-presses) the message that shows text, then opens the actions on it.</summary>
        static string ActOn(string text)
        {
            // Number looks up the on-screen element showing the text; holding it selects the
            // message so the Actions button acts on it.
            Do("hold " + Number(text));
            return Tap("button Actions");
        }

        [Fact]
        public void AReplyIsSentWithTheMessageItAnswers()
        {
            OpenGeneral();
            var screen = ActOn("Looking forward to it.");
            screen = Tap("Reply");
            // Reply puts a quote line naming the original sender above the composer, so the next
            // Send links to it.
            Assert.Contains("↩ Eric External:", screen);
            Send("Me too");
            var reply = server.State.Messages.Last();
            // ReplyToId must equal the Id of the answered message, looked up by its text.
            Assert.Equal(("Me too", server.State.Messages.Single(m => m.Text == "Looking forward to it.").Id), (reply.Text, reply.ReplyToId));
        }

        [Fact]
        public void RemovedMessagesShowAsRemovedAndComeBackOrGoForGood()
        {
            OpenGeneral();
            ActOn("Looking forward to it.");
            // Remove only marks the message (MarkDeleted) and shows a placeholder row, so it can
            // still be recovered.
            var screen = Tap("Remove");
            Assert.DoesNotContain("Looking forward to it.", screen);
            var message = server.State.Messages.Single(m => m.Text == "Looking forward to it.");
            Assert.True(message.MarkDeleted);

            // The removed message is now found by its placeholder text, not its original text.
            ActOn("Eric External | (Remove)");
            screen = Tap("Recover");
            Assert.Contains("Eric External | Looking forward to it.", screen);
            Assert.False(message.MarkDeleted);

            ActOn("Looking forward to it.");
            Tap("Remove");
            ActOn("Eric External | (Remove)");
            // Delete permanently needs the confirmation answered OK; afterwards the message object
            // is gone from the server list, not just marked.
            Tap("Delete permanently");
            screen = Do("answer OK");
            Assert.DoesNotContain("Eric External", screen);
            Assert.DoesNotContain(message, server.State.Messages);
        }

        [Fact]
        public void ARemovedLastMessageShowsAsRemovedInRecent()
        {
            OpenGeneral();
            ActOn("Looking forward to it.");
            Tap("Remove");
            Do("back");
            // WaitFor polls until the recent list refreshes and shows the placeholder as the
            // room's last message.
            var screen = WaitFor("(Remove)");
            Assert.Contains("| General | ", screen);
            Assert.Contains("Eric External: (Remove)", screen);
            Assert.DoesNotContain("Looking forward to it.", screen);
        }

        [Fact]
        public void ATextTemplateIsPickedAfterTheKeyAndSent()
        {
            OpenGeneral();
            // The $ button loads the user's text templates as key | value rows; the wait lets them
            // arrive from the server.
            Tap("button $");
            var screen = Do("wait 2");
            Assert.Contains("hi | Hello, how can I help?", screen);
            Assert.Contains("addr | Acme Ltd, 1 Main Street", screen);
            // Tapping a template row puts its value, not its key, into the composer.
            screen = Tap("addr | Acme Ltd");
            Assert.Contains("editor [Type a message] Acme Ltd, 1 Main Street", screen);
            Tap("button Send");
            Do("wait 2");
            Assert.Equal("Acme Ltd, 1 Main Street", RoomTexts(server).Last());
        }

        [Fact]
        public void ATemplateAddedInTheListIsSavedAndListed()
        {
            OpenGeneral();
            Tap("toolbar Chat templates");
            Tap("image cp_add_w.png");
            Type("entry []", "bye");
            Type("editor []", "See you soon");
            Tap("button Save");
            var screen = Do("wait 1");
            var template = server.State.ChatTextTemplates.Single(t => t.TextKey == "bye");
            // A template added from the list is saved as Private for user 101, the signed-in user
            // whose read pointer the first test checks.
            Assert.Equal(("See you soon", "Private", 101L), (template.TextValue, template.Type, template.UserId));
            Assert.Contains("bye Private See you soon", screen);
        }

        /// <summary>What the app prints (what the phone would open, say or hold) while the command runs.</summary>
        static string Printed(System.Func<string> command)
        {
            // Swaps Console.Out for a StringWriter while the command runs; the finally restores
            // the old writer even when the command throws, so later output still reaches the
            // console.
            var printed = new System.IO.StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(printed);
            // The wait runs inside the capture so output written by asynchronous work after the
            // tap is caught too.
            try { command(); Do("wait 2"); }
            finally { System.Console.SetOut(console); }
            return printed.ToString();
        }

        [Fact]
        public void AVideoCallOfTheProPlanOpensTheGroupsMeetingWithItsToken()
        {
            // The plan is set before sign-in so the app sees it when the room opens; without it
            // the room shows no Video button, as the next test checks.
            server.State.SetPlan("ACMEX", "P");
            OpenGeneral();
            var printed = Printed(() => Tap("button Video"));
            // Captures the meeting path and the jwt query value from the browser line, with the
            // room title given as the subject.
            var meeting = System.Text.RegularExpressions.Regex.Match(printed, @"\[browser\] https://meet\.conference-server\.example/(\S+)\?jwt=(\S+)#config\.subject=""General""");
            Assert.True(meeting.Success, printed);
            Assert.Equal("CollaborationA[::1]B1001CACMEX", meeting.Groups[1].Value);
            // A JSON Web Token has three dot-separated parts, so three pieces show a well-formed
            // token without decoding it.
            Assert.Equal(3, meeting.Groups[2].Value.Split('.').Length);
        }

        [Fact]
        public void OnTheFreePlanNoVideoCallIsOffered()
        {
            Assert.DoesNotContain("button Video", OpenGeneral());
        }

        [Fact]
        public async System.Threading.Tasks.Task MessageDetailsShowWhoHasReadIt()
        {
            OpenGeneral();
            ActOn("Looking forward to it.");
            var screen = Tap("cp_info_w.png | Info");
            Assert.EndsWith("/ChatRoomProMessageDetailPage", PathOf(screen));
            Assert.Contains("Eric External | Looking forward to it.", screen);
            // The details list every room member with Read or Unread, taken from each member's
            // read pointer against this message.
            Assert.Contains("Adam Admin | Read", screen);
            Assert.Contains("Mia Member | Unread", screen);

            // Adam reads a message sent after the chat opened.
            Do("back");
            Send("Agenda is out");
            // Posting the read-status call as another member for file_id 1001 moves that member's
            // read pointer past the message sent just before.
            await PostAs("adam", "admin-pass", "ACMEX", "/wcf_filefolder/svc/post/UpdateDocumentCommentReadStatusJson", "{\"file_id\":1001}");
            ActOn("Agenda is out");
            Assert.Contains("Adam Admin | Read", Tap("cp_info_w.png | Info"));
        }

        [Fact]
        public void ForwardedMessagesBecomeDraftsOfTheChatPickedAndAreSent()
        {
            OpenGeneral();
            // Holding one message and tapping a second selects both, so Forward carries two
            // messages.
            Do("hold " + Number("Looking forward to it."));
            Tap("Project X kick-off is on Monday.");
            Tap("button Actions");
            var screen = Tap("cp_forward_w.png | Forward");
            Assert.EndsWith("/CustomTabbedPage/AllGroups", PathOf(screen));
            Do("tab 0");
            screen = Tap("Admins");
            // 1/2 shows the first of two drafts is in the composer; > moves to the next one.
            Assert.Contains("1/2", screen);
            Assert.Contains("editor [Type a message] Project X kick-off is on Monday.", screen);
            screen = Tap("button >");
            Assert.Contains("editor [Type a message] Looking forward to it.", screen);
            screen = Tap("button Send all");
            Do("wait 3");
            // Send all delivers the drafts in order to room 1002, the room picked in the group
            // list.
            Assert.Equal(new[] { "Project X kick-off is on Monday.", "Looking forward to it." }, RoomTexts(server, 1002).TakeLast(2));
        }

        [Fact]
        public void TheDraftListPicksOneAndDeletesOne()
        {
            OpenGeneral();
            Do("hold " + Number("Looking forward to it."));
            Tap("Project X kick-off is on Monday.");
            Tap("button Actions");
            Tap("cp_forward_w.png | Forward");
            Do("tab 0");
            Tap("Admins");
            // More opens the draft list; each draft is a row with an X button.
            var screen = Tap("button More");
            Assert.EndsWith("/ChatRoomProOutgoingMessageList", PathOf(screen));
            Assert.Contains("2.2 Messages 2 | button X | tap: Looking forward to it.", screen);

            // Tapping that element path removes one draft, leaving a list of one.
            screen = Do("tap 2.1.2");
            Assert.Contains("list (1)", screen);
            screen = Tap("Looking forward to it.");
            Assert.EndsWith("/ChatRoomPro", PathOf(screen));
            Assert.Contains("editor [Type a message] Looking forward to it.", screen);
            // Picking a draft from the list fills the composer without the draft counter.
            Assert.DoesNotContain("1/2", screen);
        }

        [Fact]
        public void AnEmptyMessageIsNotSentAndAFileOverTheLimitIsRefused()
        {
            OpenGeneral();
            var count = server.State.Messages.Count;
            Tap("button Send");
            Do("wait 1");
            // Tapping Send with empty text and no file makes no AddDocumentCommentsJson request at
            // all.
            Assert.Empty(server.State.LoggedRequests("AddDocumentCommentsJson"));

            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "chat-big.bin");
            // 11 × 1,048,576 bytes is 11 MiB, above the 10 MB limit in the refusal message.
            System.IO.File.WriteAllBytes(path, new byte[11 * 1048576]);
            Do("file " + path);
            Tap("button Upload");
            Do("answer Document");
            var screen = Send("Too big");
            Assert.Contains("chat-big.bin: the file is larger than the 10 MB upload limit.", screen);
            // The refused file stops the whole send: no message is added and no file is stored.
            Assert.Equal(count, server.State.Messages.Count);
            Assert.DoesNotContain(server.State.Files, f => f.Name == "chat-big.bin");
        }

        [Fact]
        public void AMessageTheServerRefusesIsTriedThreeTimesMoreThenDropped()
        {
            OpenGeneral();
            // Taking user 101 out of group 1001 makes the server refuse the sends.
            server.State.Groups.Single(g => g.Id == 1001).MemberIds.Remove(101);
            Send("Nobody hears this");
            Do("wait 4");
            // Four logged requests are the first try plus three retries; after that the message is
            // dropped from the queue.
            Assert.Equal(4, server.State.LoggedRequests("AddDocumentCommentsJson").Count);
            Assert.DoesNotContain("Nobody hears this", RoomTexts(server));
        }

        [Fact]
        public void AMemberMentionedAndAnEmojiAreSentWithTheText()
        {
            OpenGeneral();
            Type("editor [Type a message]", "Please check");
            // The @ button lists room members; picking one puts its tag at the start of the text
            // and sets MentionUserId, here 103.
            Tap("button @");
            Tap("@Mia Member");
            Tap("button ☺");
            // The suffix .1 picks a child of the element Number finds, the emoji itself.
            Do("tap " + Number("button 👍") + ".1");
            var screen = Tap("button Send");
            Do("wait 2");
            var sent = server.State.Messages.Last();
            Assert.Equal(("@Mia Member Please check👍", 103L, "@Mia Member"), (sent.Text, sent.MentionUserId, sent.MentionUserTag));
        }

        [Fact]
        public void APhotoFromTheCameraIsCroppedRenamedAndSent()
        {
            var photo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "chat-photo.png");
            System.IO.File.WriteAllBytes(photo, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            OpenGeneral();
            Do("file " + photo);
            Tap("button Take photo");
            Do("answer Photo");
            Tap("button Crop");
            Tap("button Rename");
            Type("entry [Name]", "harbour");
            var screen = Tap("button OK");
            // Renaming keeps the original extension, so the name typed without one becomes
            // harbour.png.
            Assert.Contains("📎 harbour.png", screen);
            // Sending empty text still sends the attachment, unlike the bare Send tap with nothing
            // attached.
            Send("");
            var file = server.State.Files.Single(f => f.Id == server.State.Messages.Last().CommentFileId);
            Assert.Equal("harbour.png", file.Name);
        }

        [Fact]
        public void AMessageIsCopiedSpokenAndShared()
        {
            OpenGeneral();
            ActOn("Looking forward to it.");
            Assert.Contains("[clipboard] Looking forward to it.", Printed(() => Tap("cp_copy_w.png | Copy")));
            ActOn("Looking forward to it.");
            Assert.Contains("[speech en-US] Looking forward to it.", Printed(() => Tap("cp_speaker_w.png | Speak")));
            ActOn("Looking forward to it.");
            // Sharing prints the message text through the share sheet; only its presence in the
            // output is checked.
            Assert.Contains("Looking forward to it.", Printed(() => Tap("cp_share_w.png | Share message")));
        }

        [Fact]
        public void AMessagesFileIsDownloadedSharedAndHasItsOwnChat()
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "chat-report.txt");
            System.IO.File.WriteAllText(path, "quarterly figures");
            OpenGeneral();
            Do("file " + path);
            Tap("button Upload");
            Do("answer Document");
            Send("See the report");

            ActOn("See the report");
            var printed = Printed(() => Tap("cp_download_w.png | Download"));
            // The captured path is where the download was saved, read back to check its content.
            var opened = System.Text.RegularExpressions.Regex.Match(printed, @"\[open\] (\S+chat-report\.txt)");
            Assert.True(opened.Success, printed);
            Assert.Equal("quarterly figures", System.IO.File.ReadAllText(opened.Groups[1].Value));
            ActOn("See the report");
            // Share file shares the local path the download wrote, not a server link.
            Assert.Contains("[share] Share from ChatPoint: " + opened.Groups[1].Value, Printed(() => Tap("cp_share_w.png | Share file")));

            ActOn("See the report");
            var screen = Tap("cp_recent_w.png | Document chat");
            // The document chat opens on top of the current room, so the page path holds the chat
            // page twice.
            Assert.EndsWith("/ChatRoomPro/ChatRoomPro", PathOf(screen));
            Assert.Contains("title: chat-report.txt", screen);
            Send("Figures checked");
            // A document's chat uses the file's Id as its room id, so the new message is that
            // room's only one.
            Assert.Equal("Figures checked", RoomTexts(server, server.State.Files.Single(f => f.Name == "chat-report.txt").Id).Single());
        }

        [Fact]
        public void AVoiceMessageIsRecordedPlayedAndSent()
        {
            var sound = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "chat-voice.wav");
            System.IO.File.WriteAllBytes(sound, new byte[64]);
            OpenGeneral();
            Do("file " + sound);
            var screen = Tap("button 🎤");
            Assert.Matches(@"📎 Voice_\d{8}_\d{6}\.wav", screen);
            // Playing prints the recording's local file name, which differs from the Voice_ name
            // the message uses.
            Assert.Contains("[speaker] playing ARS_recording_", Printed(() => Tap("button ▶")));
            Send("");
            Assert.Matches(@"^Voice_\d{8}_\d{6}\.wav$", server.State.Files.Single(f => f.Id == server.State.Messages.Last().CommentFileId).Name);
        }

        [Fact]
        public void AJumpToADateShowsItsMessagesUntilBackToTheLatest()
        {
            // Forty newer messages (Ids 20000–20039, one a minute on a later day) push the seeded
            // welcome message out of the first loaded page.
            for (var i = 0; i < 40; i++) server.State.Messages.Add(new ValnoDorServer.ChatMessage { Id = 20000 + i, RoomId = 1001, UserId = 102, Text = "Note " + i, Time = new System.DateTime(2026, 4, 1, 9, i, 0, System.DateTimeKind.Utc) });
            var screen = OpenGeneral();
            Assert.DoesNotContain("Welcome to the Acme chat!", screen);
            // Typing a date into the date field jumps the list to that day's messages.
            screen = Do("type " + Number("date ") + " 2026-03-02");
            Assert.Contains("Welcome to the Acme chat!", screen);
            // ⇩ jumps back to the latest messages, so the older day drops out again.
            screen = Tap("button ⇩");
            Assert.DoesNotContain("Welcome to the Acme chat!", screen);
            Assert.Contains("Note 39", screen);
        }

        [Fact]
        public void TextAndFilesSharedIntoTheAppFillTheNextChatsComposer()
        {
            OpenGeneral();
            Do("back");
            // Text shared into the app waits until a chat is opened, then fills that chat's
            // composer.
            Do("share Shared from the browser");
            Assert.Contains("editor [Type a message] Shared from the browser", Tap("General"));

            // The first 8 of the Guid's 32 hex digits make the file name unique per run.
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shared-" + System.Guid.NewGuid().ToString("N")[..8] + ".txt");
            System.IO.File.WriteAllText(file, "minutes");
            Do("back");
            Do("share-file " + file);
            Assert.Contains("📎 " + System.IO.Path.GetFileName(file), Tap("Admins"));
        }

        [Fact]
        public void ATemplateIsEditedInTheList()
        {
            OpenGeneral();
            Tap("toolbar Chat templates");
            var screen = Tap("hi Private");
            Assert.Contains("editor [] Hello, how can I help?", screen);
            Type("editor [] Hello", "Hello, what can I do for you?");
            Tap("button Save");
            // Id 9001 is the seeded template, so editing updates it instead of adding a new one.
            Assert.Equal("Hello, what can I do for you?", server.State.ChatTextTemplates.Single(t => t.Id == 9001).TextValue);
        }

        [Fact]
        public void ALinkInTheTextIsPreviewedAndSentWithItsPreview()
        {
            // Binding a listener to port 0 lets the system pick a free port; it is stopped at once
            // so HttpListener can take that port.
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            var address = $"http://127.0.0.1:{((System.Net.IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using var web = new System.Net.HttpListener();
            web.Prefixes.Add(address);
            web.Start();
            // Answers a single request with a page carrying Open Graph title and description tags,
            // which the preview reads.
            web.BeginGetContext(result =>
            {
                var context = web.EndGetContext(result);
                var page = System.Text.Encoding.UTF8.GetBytes("<html><head><title>Plan</title><meta property=\"og:title\" content=\"Harbour plan\"><meta property=\"og:description\" content=\"The new quay\"></head></html>");
                context.Response.OutputStream.Write(page);
                context.Response.Close();
            }, null);

            OpenGeneral();
            Type("editor [Type a message]", "See " + address + "plan");
            // The wait gives the app time to fetch the linked page and show the preview.
            var screen = Do("wait 3");
            Assert.Contains("🔗 Harbour plan", screen);
            Tap("button Send");
            screen = Do("wait 2");
            var sent = server.State.Messages.Last();
            // The sent message keeps the link and its previewed title and description as separate
            // fields.
            Assert.Equal((address + "plan", "Harbour plan", "The new quay"), (sent.Link, sent.LinkTitle, sent.LinkDesc));
            Assert.Contains("Harbour plan | The new quay | See " + address + "plan", screen);
        }

        [Fact]
        public void AContactsChatAndADocumentsChatOpenFromTheRecentList()
        {
            OpenGeneral();
            Do("back");
            var screen = Tap("Dora Device");
            Assert.Contains("title: Dora Device", screen);
            Assert.Contains("Hi Olivia, do you have the new device list?", screen);
            Send("Yes, sending it today");
            // Room 5002 is the direct chat with that contact; the reply lands there.
            Assert.Equal("Yes, sending it today", RoomTexts(server, 5002).Last());

            Do("back");
            screen = Tap("welcome.pdf");
            Assert.Contains("title: welcome.pdf", screen);
            // A document's chat shows a Download toolbar item besides the messages.
            Assert.Contains("toolbar Download", screen);
            Assert.Contains("Page 2 has an old phone number.", screen);
        }

        [Fact]
        public async System.Threading.Tasks.Task AMessageFromAnotherMemberIsPushedAndShownAsANotification()
        {
            OpenGeneral();
            Do("back");
            // Posting a message as another member while the user is on the recent list makes the
            // server queue a push.
            await PostAs("adam", "admin-pass", "ACMEX", "/wcf_filefolder/svc/post/AddDocumentCommentsJson", "{\"file_id\":1001,\"comments\":\"Hi all\"}");

            // Exactly one push, addressed to user 101, the signed-in user.
            var push = server.State.Pushes.Single();
            Assert.Equal(101, push.UserId);
            // Replays the push data as key=value pairs through the push command, as if the device
            // had received it.
            var printed = Printed(() => Do("push " + string.Join(" ", push.Data.Select(kv => kv.Key + "=" + kv.Value))));
            Assert.Contains("[notification] General: Adam Admin: Hi all", printed);
            // The badge shows 1 for the one unread message.
            Assert.Contains("[badge] 1", printed);
        }
    }
}
