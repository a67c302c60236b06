/*
 * Drives the settings pages of the app through the text screen against the in-memory server:
 * language and theme, log-out, version, cache clearing, the signed-in user's account with password
 * change and ID code, and the company's domain, licence and statistics pages. SignIn logs in and
 * opens Settings from the toolbar, and TapRow then picks a settings row by its full text;
 * OpenAccount chains the two. Tests check both the rendered screen and the stored state: Settings
 * values, the local cache, files on disk and the server's users and domain profiles.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ChatPointX.Helpers;
using ConsoleScreen;
using MonkeyCache.SQLite;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// Settings (opened from the toolbar of Recent), my account, the version, the company's profile
    /// and licence, and statistics.
    /// </summary>
    public class SettingsTests : ScreenTest
    {
        /// <summary>
        /// The login and password are parameters so tests can sign in as the admin, whose rights
        /// differ from the owner's.
        /// </summary>
        static string SignIn(string login = "olivia", string password = "owner-pass")
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", login);
            Type("[Password]", password);
            Tap("button Sign in");
            return Tap("toolbar Settings");
        }

        /// <summary>Taps the list row whose whole text is the text.</summary>
        static string TapRow(string text)
        {
            // Matches a line that is only a row number such as "4.1", a space and the text, then
            // taps that number. Rows whose text only contains the text do not match.
            var line = Screen.Current.Render().Split('\n').First(l => Regex.IsMatch(l, @"^\d+\.\d+ " + Regex.Escape(text) + "$"));
            return Do("tap " + line.Substring(0, line.IndexOf(' ')));
        }

        static string OpenAccount(string login = "olivia", string password = "owner-pass")
        {
            SignIn(login, password);
            return TapRow("Account");
        }

        [Fact]
        public void LanguageSwitchTranslatesTheAppAndIsReadBackOnStart()
        {
            SignIn();
            // Picker entry 3 stores language "3" and switches the app to Japanese at once, page
            // title and rows included.
            var screen = Do($"pick {Number("picker [] English")} 3");

            Assert.Equal("3", Settings.Language);
            Assert.Contains("title: 設定", screen);
            Assert.Contains("\n1. 言語\n", screen);
            screen = TapRow("アカウント");
            Assert.Contains("button パスワードを変更", screen);
            // Two backs leave Account and Settings and land on the Recent tab, already translated.
            Assert.Contains("tabs: 0 最近*", Do("back") + Do("back"));

            // Starting again reads the stored language back, so the app opens in Japanese without
            // picking it anew.
            screen = Start();
            Assert.Contains("tabs: 0 最近*", screen);
            Assert.Contains("picker [] 日本語", Tap("toolbar 設定"));
        }

        [Fact]
        public void ThemeSwitchesTheAppStyles()
        {
            SignIn();
            Do($"pick {Number("picker [] Gray")} 2");

            var resources = Xamarin.Forms.Application.Current.Resources;
            Assert.Equal("2", Settings.Theme);
            // Theme 2 points the shared LabelStyle resource at the dark label style itself, not a
            // copy.
            Assert.Same(resources["LabelDarkThemeStyle"], resources["LabelStyle"]);
        }

        [Fact]
        public async System.Threading.Tasks.Task LogOutKeepsTheOtherSavedAccounts()
        {
            // Both accounts are saved in the account directory, keyed "company|login"; the owner
            // signs in last and is the current account.
            await SignInThroughApi("adam", "admin-pass");
            await SignInThroughApi("olivia", "owner-pass");
            Start();
            Tap("toolbar Settings");
            TapRow("Log out");
            var screen = Do("answer OK");

            Assert.StartsWith("/CustomNavigationPage/AccountDirectoryPage", PathOf(screen));
            // Logging out clears the current token and that account's saved token but leaves the
            // admin's, and the app returns to the account directory.
            Assert.Equal("", Settings.Token);
            Assert.Equal("", (string)Settings.AccountDirectory["ACMEX|olivia"]["Token"]);
            Assert.NotEqual("", (string)Settings.AccountDirectory["ACMEX|adam"]["Token"]);
        }

        [Fact]
        public void VersionAndHelpCenter()
        {
            SignIn();
            var screen = TapRow("Version");
            Assert.EndsWith("/VersionPage", PathOf(screen));
            // The version row reads as three dot-separated numbers and a build number in brackets.
            Assert.Matches(@"\n\d+\. \d+\.\d+\.\d+ \(\d+\)\n", screen);
        }

        [Fact]
        public void ClearCacheEmptiesTheCacheAndTheDownloadFolder()
        {
            SignIn();
            // A file is put in the app's download folder and a key in the local cache, so clearing
            // must remove both.
            var folder = Path.Combine(Android.App.Application.Context.GetExternalFilesDir("").AbsolutePath, "ChatPoint");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "old.pdf"), "x");
            Barrel.Current.Add("some-key", "some-value", TimeSpan.FromHours(1));

            TapRow("Clear cache");
            Do("answer OK");
            Do("wait 1");

            // The folder itself is deleted, not just emptied.
            Assert.False(Directory.Exists(folder));
            Assert.Null(Barrel.Current.Get<string>("some-key"));
        }

        [Fact]
        public void ChangeMyPassword()
        {
            OpenAccount();
            Tap("button Change password");
            Type("[Old password]", "owner-pass");
            Type("[New password]", "better-pass-1");
            Type("[Retype new password]", "better-pass-1");
            var screen = Tap("button OK");

            Assert.Contains("Your password has been changed.", screen);
            Assert.Equal("better-pass-1", server.State.Users.Single(u => u.LoginName == "olivia").Password);
            // The new password is stored both on the server and in the app's saved settings, so
            // later sign-ins use it.
            Assert.Equal("better-pass-1", Settings.Password);
        }

        [Fact]
        public void WrongOldPasswordOrRetypeMismatchIsRefused()
        {
            OpenAccount();
            Tap("button Change password");
            Type("[Old password]", "nope");
            Type("[New password]", "better-pass-1");
            Type("[Retype new password]", "better-pass-1");
            // The wrong old password is refused first; after the alert is dismissed the fields
            // keep their values, so only the old password and the retyped one need changing.
            Assert.Contains("The old password is wrong.", Tap("button OK"));
            Do("answer OK");

            Type("[Old password]", "owner-pass");
            Type("[Retype new password]", "other-pass-2");
            Assert.Contains("The new passwords do not match.", Tap("button OK"));

            // Neither refused attempt reaches the server: the stored password stays as it was.
            Assert.Equal("owner-pass", server.State.Users.Single(u => u.LoginName == "olivia").Password);
        }

        [Fact]
        public void MyChatPointIDAsAQRCode()
        {
            OpenAccount();
            var screen = Tap("button My ChatPoint ID");
            // The page shows the barcode as an image file, whose path is taken from the rendered
            // image line.
            var image = Regex.Match(screen, @"image (\S+barcode-\w+\.png)").Groups[1].Value;

            using var bitmap = SkiaSharp.SKBitmap.Decode(image);
            // The red channel is used as a gray level for ZXing's Gray8 source, enough for a
            // black-and-white code; it must decode to "company:login".
            var gray = bitmap.Pixels.Select(p => p.Red).ToArray();
            var read = new ZXing.BarcodeReaderGeneric().Decode(new ZXing.RGBLuminanceSource(gray, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8));
            Assert.Equal("ACMEX:olivia", read.Text);
        }

        [Fact]
        public void AdministrationFollowsTheRoleFlagsAndThePlan()
        {
            // The admin on plan "P" gets the Domain and Device administration buttons but not
            // Users or Search key administration.
            server.State.SetPlan("ACMEX", "P");
            var screen = OpenAccount("adam", "admin-pass");
            Assert.Contains("button Domain", screen);
            Assert.Contains("button Device administration", screen);
            Assert.DoesNotContain("button Users", screen);
            Assert.DoesNotContain("button Search key administration", screen);
        }

        [Fact]
        public void DomainProfileIsSaved()
        {
            // Device administration comes with the plan, which a Free company lacks.
            Assert.DoesNotContain("button Device administration", OpenAccount());
            var screen = Tap("button Domain");
            // The default plan shows as Free on the domain page and offers no Statistics button.
            Assert.Contains("Free", screen);
            Assert.Contains("3/5", screen);   // internal users of the Free plan's five
            Assert.DoesNotContain("button Statistics", screen);

            Type("[Contact person]", "Peter Partner");
            Tap("toolbar Save");

            // Saving writes the contact person to the company's domain profile, and reopening the
            // page reads it back.
            Assert.Equal("Peter Partner", server.State.DomainProfiles.Single(p => p.CompanyCode == "ACMEX").ContactPerson);
            Do("back");
            Assert.Contains("[Contact person] Peter Partner", Tap("button Domain"));

            // A save that the server refuses (the owner lost the rights meanwhile) is said, and stays to be saved.
            server.State.Users.Single(u => u.LoginName == "olivia").TeamOwner = false;
            Type("[Contact person]", "Paula Partner");
            screen = Tap("toolbar Save");
            // The refused save raises an error alert; after it is dismissed the page is still open
            // with its Save button, and the server keeps the earlier contact person.
            Assert.Contains("-- alert: Error", screen);
            Assert.Contains("button Save", Do("answer OK"));
            Assert.Equal("Peter Partner", server.State.DomainProfiles.Single(p => p.CompanyCode == "ACMEX").ContactPerson);
        }

        [Fact]
        public void ExpiredLicenceIsShownAsExpired()
        {
            OpenAccount();
            // The expiry is set to yesterday after Account is open, and the Domain page reads it
            // when it opens, so it shows Expired.
            server.State.SetLicenceExpiry("ACMEX", DateTime.Today.AddDays(-1));
            var screen = Tap("button Domain");

            Assert.Matches(@"\n\d+\. Expired\n", screen);
        }

        [Fact]
        public void StatisticsOfTheCompanyPastThePlanGate()
        {
            server.State.SetPlan("ACMEX", "P");
            OpenAccount();
            Tap("button Domain");
            var screen = Tap("button Statistics");
            Assert.EndsWith("/StatisticsPage", PathOf(screen));

            // Typing a date into the date control reloads the charts for the seven days that end
            // on it.
            screen = Do($"type {Number("date ")} 2026-03-05");
            Do("wait 1");
            screen = Screen.Current.Render();
            // Messages of the seven days up to the date, files by uploader, users by type.
            Assert.Contains("LineChart: 02-27 0m, 02-28 0m, 03-01 3m, 03-02 8m, 03-03 3m, 03-04 0m, 03-05 0m", screen);
            Assert.Matches("BarChart: .*Mia Member 3, ", screen);
            Assert.Contains("RadarChart: Owner 1, Admin 1, Member 1, External 1", screen);

            // The six months up to the date's.
            Do($"pick {Number("picker [] Date")} 1");
            Assert.Matches(@"LineChart: 2025-10 0m, 2025-11 0m, 2025-12 0m, 2026-01 0m, 2026-02 0m, 2026-03 14m\n", Do("wait 1"));
        }
    }
}
