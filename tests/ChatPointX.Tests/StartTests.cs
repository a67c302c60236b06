/*
 * Provides the base for screen tests and the tests of what the app shows at launch. ScreenTest
 * launches the app the way Android does, by creating MainActivity through Instrumentation. It then
 * drives the app with text commands on Screen.Current such as type, tap, answer, wait, link and
 * notify, finding elements by the number printed at the start of each rendered line.
 * InitializeAsync resets the server, the settings, the cache, the connectivity flag and state that
 * lives as long as the process, so each test sees a first launch. StartTests covers the first page
 * for each saved state and the login-page flows: sign-in, its errors, the second factor, password
 * recovery and reset, public registration, account switching, device authorization, the upgrade
 * notice, app links and tapped notifications.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using ChatPointX.Droid;
using ChatPointX.Helpers;
using ChatPointX.Services;
using ConsoleScreen;
using MonkeyCache.SQLite;
using Plugin.Connectivity;
using Plugin.PushNotification;
using Plugin.Settings;
using ValnoDorServer;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The program as the example starts it (MainActivity on the Android stand-in), driven through
    /// the console screen, against a fresh server stand-in with empty settings and cache.
    /// </summary>
    public abstract class ScreenTest : IAsyncLifetime
    {
        /// <summary>
        /// Each test gets its own server, started in InitializeAsync and disposed in DisposeAsync.
        /// </summary>
        protected RunningServer server;

        public async Task InitializeAsync()
        {
            // The previous test's app is closed first, so none of its timers or calls outlive it.
            Screen.Current?.Close();
            server = await ServerHost.StartAsync("http://[::1]:0");
            CrossSettings.Current.Clear();
            Barrel.Current.EmptyAll();
            CrossConnectivity.Current.IsConnected = true;
            // Set after Clear, which would otherwise remove it.
            Settings.DirectoryUrl = server.DirectoryUrl;
            // A new process each time: the app attaches its notification handler once per process, and
            // the send queue, the chat's drafts and the files being forwarded live as long as the process.
            Common.IsOpenPushNotificationEventHandlerInit = false;
            // Sets the private static singleton field to null, so the next use builds a fresh
            // queue.
            typeof(ChatPointX.Services.MessageQueueService).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Common.ChatRoom_Uploading_Groups.Clear();
            Common.ChatRoom_Outgoing_Messages.Clear();
            Common.ForwardMessageList.Clear();
            // Setting the private event field to null drops every handler a previous test's app
            // attached to notification taps.
            typeof(CrossPushNotification).GetField("OnNotificationOpened", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(CrossPushNotification.Current, null);
        }

        public async Task DisposeAsync() => await server.DisposeAsync();

        /// <summary>What Android does to open the app; returns the first screen.</summary>
        protected static string Start()
        {
            // A null bundle means a fresh launch with no saved instance state; the first render is
            // what that launch shows.
            new Instrumentation().CallActivityOnCreate(new MainActivity(), null);
            return Screen.Current.Render();
        }

        protected static string Do(string command) => Screen.Current.Do(command);

        /// <summary>The number of the first element on screen whose line contains the text.</summary>
        protected static string Number(string text)
        {
            // The pattern accepts lines that begin with a plain or dotted number, an optional
            // trailing dot and then a space. It matches "12. [Domain]" and "5.2 office-cat.jpg"
            // but not unnumbered text lines.
            var line = Screen.Current.Render().Split('\n').FirstOrDefault(l => Regex.IsMatch(l, @"^\d+(\.\d+)*\.? ") && l.Contains(text));
            // Fails with the whole screen in the message, so a missing element shows what was
            // there instead.
            Assert.True(line != null, $"no \"{text}\" on screen:\n{Screen.Current.Render()}");
            // The number is the text before the first space without a trailing dot: "12." becomes
            // "12", and "5.2" stays as it is.
            return line.Substring(0, line.IndexOf(' ')).TrimEnd('.');
        }

        /// <summary>
        /// Types into the first numbered element whose line holds the field's label and returns the
        /// screen after typing.
        /// </summary>
        protected static string Type(string field, string text) => Do($"type {Number(field)} {text}");

        protected static string Tap(string text) => Do($"tap {Number(text)}");

        /// <summary>What the screen shows once the text is on it, or after ten seconds (loads that outlast the settle time).</summary>
        protected static string WaitFor(string text)
        {
            // At most 20 waits of half a second, ten seconds in all; the loop stops as soon as the
            // text appears.
            for (int i = 0; i < 20 && !Screen.Current.Render().Contains(text); i++)
                Do("wait 0.5");
            return Screen.Current.Render();
        }

        /// <summary>The navigation path, the first line of what the screen shows (after any notes).</summary>
        protected static string PathOf(string screen) => screen.Split('\n').First(l => l.StartsWith("/"));

        protected static async Task SignInThroughApi(string login, string password, string code = "ACMEX") =>
            await new ValnoDorAPIService().LoginValnoDor(login, password, code);

        /// <summary>What another account's phone does: signs in (from its own device) and makes one call.</summary>
        protected async Task PostAs(string login, string password, string code, string call, string body)
        {
            // A separate client with its own device id, "<login>-phone", so the other account's
            // session belongs to another device than the app's.
            using var http = new System.Net.Http.HttpClient { BaseAddress = new Uri(server.BaseAddress) };
            var answer = await http.PostAsync("/wcf_v2/svc/post/ValidLoginJson", new System.Net.Http.StringContent(
                $"{{\"login_name\":\"{login}\",\"password\":\"{password}\",\"company_code\":\"{code}\",\"requestinfo\":{{\"deviceid\":\"{login}-phone\"}}}}"));
            // The token is read from Result.login_info.session_token of the sign-in answer.
            var token = System.Text.Json.JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement.GetProperty("Result").GetProperty("login_info").GetProperty("session_token").GetString();
            // The token goes in the user_key header, which the second post then carries; that
            // post's answer is not checked.
            http.DefaultRequestHeaders.Add("user_key", token);
            await http.PostAsync(call, new System.Net.Http.StringContent(body));
        }
    }

    public class StartTests : ScreenTest
    {
        [Fact]
        public void NothingSavedStartsOnTheLoginPage()
        {
            Assert.StartsWith("/LoginPage", PathOf(Start()));
        }

        [Fact]
        public async Task SavedAccountsStartOnTheAccountDirectory()
        {
            // Signing in through the API saves the account entry; blanking the token afterwards
            // leaves that account without an active session.
            await SignInThroughApi("olivia", "owner-pass");
            Settings.Token = "";

            var screen = Start();

            Assert.StartsWith("/CustomNavigationPage/AccountDirectoryPage", PathOf(screen));
            Assert.Contains("Acme Trading", screen);
        }

        [Fact]
        public void SignInSavesTheTokenAndTheAccount()
        {
            Start();
            // The company code is typed in lower case, and the account is still saved under
            // "ACMEX|olivia".
            Type("[Domain]", "acmex");
            Type("[Login name]", "olivia");
            Type("[Password]", "owner-pass");
            Tap("button Sign in");

            Assert.NotEqual("", Settings.Token);
            Assert.True(Settings.IsOwner);
            Assert.Equal(Settings.Token, (string)Settings.AccountDirectory["ACMEX|olivia"]["Token"]);
        }

        [Fact]
        public void WrongPasswordShowsTheError()
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", "olivia");
            Type("[Password]", "nope");
            var screen = Tap("button Sign in");

            // A refused sign-in shows an error alert and leaves the token empty; answering OK
            // returns to the login page.
            Assert.Contains("-- alert: Error", screen);
            Assert.Contains("Login failed", screen);
            Assert.Equal("", Settings.Token);
            Assert.StartsWith("/LoginPage", PathOf(Do("answer OK")));
        }

        [Fact]
        public void SecondFactorIsAskedThenGiven()
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", "mia");
            Type("[Password]", "member-pass");
            // This account has a second factor, so the first tap only reveals the PIN field and
            // saves no token.
            var screen = Tap("button Sign in");
            Assert.Contains("[2FA PIN]", screen);
            Assert.Equal("", Settings.Token);

            Type("[2FA PIN]", "123456");
            Tap("button Sign in");

            Assert.Equal("mia", Settings.LoginName);
            Assert.NotEqual("", Settings.Token);
        }

        [Fact]
        public void PasswordRecoveryMailsAResetLink()
        {
            Start();
            // The recovery page opens from the login page's link.
            var screen = Tap("Forgot password?");
            Assert.Contains("/PasswordRecoveryPage", PathOf(screen));
            Type("[Login name]", "adam");
            Type("[Domain]", "acmex");
            Type("[Email address]", "adam@acme.example");
            screen = Tap("button Recover");

            Assert.Contains("We have sent you an email", screen);
            // Exactly one mail is sent, to the address typed, and its body starts with the app's
            // reset link for the company.
            var mail = Assert.Single(server.State.Mails);
            Assert.Equal("adam@acme.example", mail.To);
            Assert.StartsWith("https://app.messenger.example/ext/password-reset/ACMEX?", mail.Body);
        }

        [Fact]
        public async Task PasswordResetFromTheMailedLink()
        {
            Start();
            Tap("Forgot password?");
            Type("[Login name]", "adam");
            Type("[Domain]", "ACMEX");
            Type("[Email address]", "adam@acme.example");
            Tap("button Recover");

            // The link command opens the mailed body as an app link, the way tapping it on the
            // phone would.
            var screen = Do("link " + server.State.Mails.Single().Body);
            Assert.EndsWith("/CustomNavigationPage/PasswordResetPage", PathOf(screen));
            Type("[New password]", "brand-new-pass");
            Type("[Retype new password]", "brand-new-pass");
            Tap("button OK");

            Assert.Equal("brand-new-pass", server.State.Users.Single(u => u.LoginName == "adam").Password);
            // The answer's spaces are removed before looking for "true", so the valid flag matches
            // whatever the spacing of the JSON.
            Assert.Contains("true", (await new ValnoDorAPIService().LoginValnoDor("adam", "brand-new-pass", "ACMEX")).Replace(" ", ""));
        }

        [Fact]
        public void PublicRegistrationFromALinkThenSignIn()
        {
            Start();
            // Action, company code and key are the path's three segments after the host.
            var screen = Do("link https://join.messenger.example/pub-user-reg/ACMEX/acme-join");
            Assert.EndsWith("/CustomNavigationPage/PublicUserRegistrationPage", PathOf(screen));
            Assert.Contains("Acme Trading", screen);
            Type("[User name]", "Paula Partner");
            Type("[Email address]", "paula@partner.example");
            screen = Tap("button Register");
            Assert.Contains("[Passcode]", screen);

            // The mail sent during registration holds the passcode as its whole body.
            Type("[Passcode]", server.State.Mails.Single().Body);
            screen = Tap("button OK");
            Assert.Contains("Registration complete", screen);
            Tap("button Quick chat now");

            // The registered account signs in with its email as login name and as an external
            // user.
            Assert.Equal("paula@partner.example", Settings.LoginName);
            Assert.True(Settings.IsExternal);
            Assert.NotEqual("", Settings.Token);
        }

        [Fact]
        public async Task SwitchingToAnotherSavedAccount()
        {
            // Signing in as the owner again after the admin makes the owner the current account,
            // while the admin's token stays saved in the directory.
            await SignInThroughApi("olivia", "owner-pass");
            await SignInThroughApi("adam", "admin-pass");
            var adamToken = Settings.Token;
            await SignInThroughApi("olivia", "owner-pass");
            Settings.Token = "";
            Start();

            // Tapping the admin's row in the account directory switches to that account with its
            // stored token, without a password.
            Do($"tap {Number("Adam Admin")}");

            Assert.Equal("adam", Settings.LoginName);
            Assert.Equal(adamToken, Settings.Token);
            Assert.True(Settings.IsAdmin);
        }

        [Fact]
        public void UnauthorizedDeviceRequestsAuthorization()
        {
            Start();
            Type("[Domain]", "LOCKDV");
            Type("[Login name]", "dora");
            Type("[Password]", "device-pass");
            // For this company's user the server refuses this device, so the app opens the request
            // page instead of the tabs.
            var screen = Tap("button Sign in");
            Assert.StartsWith("/CustomNavigationPage/RequestDeviceAuthorizationPage", PathOf(screen));

            Type("editor", "Dora's new phone");
            Assert.Contains("-- alert: Info", Tap("button Send request"));
            Assert.StartsWith("/LoginPage", PathOf(Do("answer OK")));

            var request = Assert.Single(server.State.DeviceRequests);
            Assert.Equal(201, request.UserId);
            Assert.Equal("Dora's new phone", request.Description);
            // The request carries the app's own device id, so it is this phone that the request
            // asks to authorize.
            Assert.Equal(Common.GetDeviceId(), request.DeviceId);
        }

        [Fact]
        public void UpgradeNoticeWhenTheServerAsksForIt()
        {
            Start();
            Type("[Domain]", "NEWAPP");
            Type("[Login name]", "ulla");
            Type("[Password]", "update-pass");
            var screen = Tap("button Sign in");

            // The server's sign-in answer asks for a newer app, so the notice replaces the tabs.
            Assert.StartsWith("/CustomNavigationPage/UpgradeNotificationPage", PathOf(screen));
            Assert.Contains("A new version of the app is available", screen);
        }

        [Fact]
        public void AppLinksOpenOnlyWellFormedActionsOfTheAppsHost()
        {
            Start();
            // Three segments carry no key; another host is not the app's.
            Assert.StartsWith("/LoginPage", PathOf(Do("link https://app.messenger.example/pub-user-reg/ACMEX")));
            Assert.StartsWith("/LoginPage", PathOf(Do("link https://other.example/pub-user-reg/ACMEX/acme-join")));
            Assert.StartsWith("/LoginPage", PathOf(Do("link https://app.messenger.example/ext/password-reset/ACMEX")));
            // With the ext prefix the key is the fifth segment.
            Assert.EndsWith("/PublicUserRegistrationPage", PathOf(Do("link https://app.messenger.example/EXT/pub-user-reg/ACMEX/acme-join")));
        }

        [Fact]
        public async Task TappedNotificationRoutesBySignInState()
        {
            // A saved account with no active session makes Start open the account directory, from
            // which the login page is reached.
            await SignInThroughApi("olivia", "owner-pass");
            Settings.Token = "";
            Start();
            Tap("Sign in with another account");

            // A notification without data leaves the screen as it is.
            Assert.EndsWith("/LoginPage", PathOf(Do("notify")));
            // With a kind in the data and no session, the app routes to the account directory of
            // saved accounts.
            Assert.Equal("/CustomNavigationPage/AccountDirectoryPage", PathOf(Do("notify kind=message")));
        }
    }
}
