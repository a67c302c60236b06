/*
 * Calls the app's API service directly, without any screen, against a server started on a free
 * IPv6 loopback port for each test. InitializeAsync closes any app a screen test left running,
 * clears the settings and the response cache, marks the device online and points the directory URL
 * at the new server, so each test starts signed out. The assembly attribute runs tests one at a
 * time, since all of them share static settings, the cache and the screen. Tests read the app's
 * Settings, the cached answers and the server's request log to check sign-in, the second factor,
 * cache mode, calls without a token, session renewal and offline answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using ChatPointX.Services;
using MonkeyCache.SQLite;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Settings;
using ValnoDorServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChatPointX.Tests
{
    /// <summary>
    /// ValnoDorAPIService as the app calls it, against the server stand-in on a free loopback port.
    /// Each test has a fresh server and empty settings and cache.
    /// </summary>
    public class ServiceTests : IAsyncLifetime
    {
        static ServiceTests()
        {
            // Runs once before any test of this class; the folder name includes the process id, so
            // two test processes get separate folders.
            Environment.SetEnvironmentVariable("CHATPOINTX_DATA", Path.Combine(Path.GetTempPath(), "chatpointx-tests-" + Environment.ProcessId));
        }

        private RunningServer server;

        public async Task InitializeAsync()
        {
            // An app a screen test left running is closed, so none of its timers or calls reach this server.
            ConsoleScreen.Screen.Current?.Close();
            // Port 0 lets the operating system choose a free port, so each test's server gets its
            // own address.
            server = await ServerHost.StartAsync("http://[::1]:0");
            CrossSettings.Current.Clear();
            Barrel.Current.EmptyAll();
            CrossConnectivity.Current.IsConnected = true;
            // The directory URL is set after the settings are cleared; in the other order, Clear
            // would wipe it.
            Settings.DirectoryUrl = server.DirectoryUrl;
        }

        public async Task DisposeAsync() => await server.DisposeAsync();

        /// <summary>
        /// Counts the server's logged requests to one endpoint, which shows whether a call reached
        /// the server at all.
        /// </summary>
        private int Requests(string endpoint) => server.State.LoggedRequests(endpoint).Count();

        private static async Task<JObject> SignIn(string login, string password, string code = "ACMEX") =>
            JObject.Parse(await new ValnoDorAPIService().LoginValnoDor(login, password, code));

        [Fact]
        public async Task SignInFillsSettingsAndTheAccountDirectory()
        {
            // The login name is padded and mixed case and the company code is lower case. The
            // settings below show both stored trimmed and in canonical case: "olivia" and "ACMEX".
            var reply = await SignIn(" Olivia ", "owner-pass", "acmex");

            Assert.True((bool)reply["Result"]["valid"]);
            Assert.Equal((string)reply["Result"]["login_info"]["session_token"], Settings.Token);
            Assert.Equal(server.BaseAddress, Settings.CompanyHost);
            Assert.Equal("ACMEX", Settings.CompanyCode);
            Assert.Equal("olivia", Settings.LoginName);
            Assert.Equal("101", Settings.UserID);
            Assert.True(Settings.IsOwner);
            Assert.True(Settings.AllowAdminCpUser);
            Assert.Equal(Common.PlanCode_Free, Settings.PlanCode);
            // Accounts are keyed as "CODE|login", and the entry holds the same token as the
            // current session.
            var entry = Settings.AccountDirectory["ACMEX|olivia"];
            Assert.Equal(Settings.Token, (string)entry["Token"]);
            Assert.Equal("ACMEX|olivia", Common.GetAccountKey());
        }

        [Fact]
        public async Task WrongPasswordAndBadCompanyCodesAreRefused()
        {
            var reply = await SignIn("olivia", "wrong");
            Assert.False((bool)reply["Result"]["valid"]);
            Assert.Equal("Invalid Login", (string)reply["Result"]["error"]);
            // A refused sign-in leaves the token empty and adds no account entry.
            Assert.Equal(string.Empty, Settings.Token);
            Assert.Empty(Settings.AccountDirectory);

            Assert.Equal("Invalid Company Code", await new ValnoDorAPIService().LoginValnoDor("olivia", "owner-pass", "NOPEX"));
            // The destination look-up count is taken after the unknown code, so the next call can
            // be shown to add none.
            var lookups = Requests("GetServiceDestinationJson");
            // A code shorter than five letters is refused before any look-up.
            Assert.Equal("Invalid Company Code", await new ValnoDorAPIService().LoginValnoDor("olivia", "owner-pass", "ACM"));
            Assert.Equal(lookups, Requests("GetServiceDestinationJson"));
        }

        [Fact]
        public async Task SecondFactorIsAskedForThenAccepted()
        {
            // Without the PIN, a correct password is refused with the second-factor error.
            Assert.Equal("2FA Failed", (string)(await SignIn("mia", "member-pass"))["Result"]["error"]);
            // The fourth argument carries the PIN, and with it the same password is accepted.
            var reply = JObject.Parse(await new ValnoDorAPIService().LoginValnoDor("mia", "member-pass", "ACMEX", "123456"));
            Assert.True((bool)reply["Result"]["valid"]);
            Assert.Equal("mia", Settings.LoginName);
        }

        [Fact]
        public async Task RequestsCarryTheSessionAndCacheModeAnswersFromTheBarrel()
        {
            await SignIn("olivia", "owner-pass");
            string live = await new ValnoDorAPIService().GetCompanyUser(102);
            Assert.Equal("adam", (string)JObject.Parse(live)["Result"]["Table"][0]["login_name"]);

            // Expiring every session means a live call could not succeed, so a correct answer can
            // only come from the cache.
            server.State.ExpireAllSessions();
            var before = server.State.RequestLog.Count;
            // Cache mode returns the exact string stored by the earlier live call for the same
            // user.
            Assert.Equal(live, (string)await new ValnoDorAPIService(apply_cache_mode: true).GetCompanyUser(102));
            // A miss in cache mode answers null and never reaches the server.
            Assert.Null((string)await new ValnoDorAPIService(apply_cache_mode: true).GetCompanyUser(103));
            Assert.Equal(before, server.State.RequestLog.Count);
        }

        [Fact]
        public async Task RequestWithoutATokenIsNotSent()
        {
            Settings.CompanyHost = server.BaseAddress;
            // A host is set but no token, so the call returns null and the user endpoint's log
            // stays empty.
            Assert.Null((string)await new ValnoDorAPIService().GetCompanyUser(101));
            Assert.Equal(0, Requests("GetUserJson"));
        }

        [Fact]
        public async Task ExpiredSessionSignsInAgainOnceAndRetries()
        {
            await SignIn("olivia", "owner-pass");
            var old_token = Settings.Token;
            server.State.ExpireAllSessions();

            // The cache is disabled, so the call must reach the server and meet the expired
            // session.
            string users = await new ValnoDorAPIService().GetCompanyUserList(cache_enabled: false);

            Assert.Equal(4, ((JArray)JObject.Parse(users)["Result"]["Table"]).Count);
            Assert.NotEqual(old_token, Settings.Token);
            // The counts are exact: one sign-in from the test plus one renewal, and one refused
            // user-list call plus one retry after renewing.
            Assert.Equal(2, Requests("ValidLoginJson"));
            Assert.Equal(2, Requests("GetUserListJson"));
        }

        [Fact]
        public async Task OfflineRequestsAreAnsweredOnlyFromTheCache()
        {
            await SignIn("olivia", "owner-pass");
            string live = await new ValnoDorAPIService().GetCompanyUser(102);
            // Marking the device offline only affects the service; the server keeps running.
            CrossConnectivity.Current.IsConnected = false;

            // The user fetched while online is answered from the cache.
            Assert.Equal(live, (string)await new ValnoDorAPIService().GetCompanyUser(102));
            // The list call has its cache disabled, so offline it has no answer and throws with
            // the service's marker message.
            var error = await Assert.ThrowsAsync<Exception>(async () => await new ValnoDorAPIService().GetCompanyUserList(cache_enabled: false));
            Assert.Equal("#ChatPointX_Exception#No_Internet_Connection#", error.Message);
        }
    }
}
