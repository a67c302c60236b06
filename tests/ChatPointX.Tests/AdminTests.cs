using System.Linq;
using ChatPointX.Helpers;
using ConsoleScreen;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The company's administration, reached from my account (Settings, Account): its users.
    /// </summary>
    public class AdminTests : ScreenTest
    {
        /// <summary>
        /// Signs in with the ACMEX domain, as olivia by default, then goes to Settings, opens
        /// Account and taps the given button. It returns the screen after a one-second wait, so the
        /// page's first load has arrived.
        /// </summary>
        static string OpenAdmin(string button, string login = "olivia", string password = "owner-pass")
        {
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", login);
            Type("[Password]", password);
            Tap("button Sign in");
            Tap("toolbar Settings");
            // The Account row's line starts with its part number, such as "4.2 Account", and the
            // text before the first space is tapped. First throws if no such line is rendered.
            var line = Screen.Current.Render().Split('\n').First(l => l.EndsWith(" Account") && l.Contains('.'));
            Do("tap " + line.Substring(0, line.IndexOf(' ')));
            Tap(button);
            return Do("wait 1");
        }

        static void FillNewUser(string name, string login, string email, string password)
        {
            Type("[User name]", name);
            Type("[Login name]", login);
            Type("[Email address]", email);
            Tap("button Password");
            Type("[New password]", password);
            Type("[Retype new password]", password);
            Tap("button OK");
            // Toggles the part one past the "Active" label, which is the switch beside it: a label
            // numbered 7 gives "toggle 8". int.Parse needs Number to return a plain integer here.
            Do($"toggle {(int.Parse(Number("Active")) + 1)}");
        }

        [Fact]
        public void AddAUserThenSeeItListed()
        {
            var screen = OpenAdmin("button Users");
            // "3/5" counts the seed's three internal users against the Free plan's five. The
            // external user is not counted.
            Assert.Contains("3/5", screen);
            Assert.DoesNotContain("button Public registration", screen);   // it comes with the plan
            Tap("toolbar Add user");
            FillNewUser("Nora New", "nora", "nora@acme.example", "nora-pass-1");
            Tap("toolbar Save");

            var nora = server.State.Users.Single(u => u.LoginName == "nora");
            Assert.Equal("nora-pass-1", nora.Password);
            Assert.Equal("Nora New", nora.UserName);
            screen = Do("back");
            Do("wait 1");
            Assert.Contains("Nora New", Screen.Current.Render());
            Assert.Contains("4/5", Screen.Current.Render());
        }

        [Fact]
        public void LoginNameInUseAndShortPasswordAreRefused()
        {
            OpenAdmin("button Users");
            Tap("toolbar Add user");
            // "ADAM" differs from the seeded "adam" only in case, yet it must be refused as in
            // use, so the login-name check ignores case.
            FillNewUser("Another Adam", "ADAM", "adam2@acme.example", "adam-pass-2");
            var screen = Tap("toolbar Save");
            Assert.Contains("in use", screen);
            Do("answer OK");

            Type("[Login name]", "adam2");
            Tap("button Password");
            Type("[New password]", "short");
            Type("[Retype new password]", "short");
            // A five-character password keeps OK disabled. Nothing is saved, so ACMEX keeps its
            // four users: three internal and one external.
            Assert.Contains("button OK (disabled)", Screen.Current.Render());
            Assert.Equal(4, server.State.Users.Count(u => u.CompanyCode == "ACMEX"));
        }

        [Fact]
        public void ThePlansUserCountIsKept()
        {
            OpenAdmin("button Users");
            // The Free plan's five internal users, with two more than the seed's three.
            foreach (var login in new[] { "pia", "per" })
                server.State.Users.Add(new ValnoDorServer.User { Id = server.State.Users.Max(u => u.Id) + 1, CompanyCode = "ACMEX", LoginName = login, UserName = login });
            Tap("toolbar Add user");
            FillNewUser("Nora New", "nora", "nora@acme.example", "nora-pass-1");
            var screen = Tap("toolbar Save");

            Assert.Contains("maximum number of internal users", screen);
            Assert.DoesNotContain(server.State.Users, u => u.LoginName == "nora");
        }

        [Fact]
        public void EditAUserAndSetItsPassword()
        {
            OpenAdmin("button Users");
            Tap("| Mia Member |");
            Type("[User name]", "Mia Manager");
            Tap("button Password");
            Type("[New password]", "mia-pass-22");
            Type("[Retype new password]", "mia-pass-22");
            Tap("button OK");
            Do("wait 1");
            // The password is stored when the password dialog's OK is tapped, before and apart
            // from the page's toolbar Save.
            Assert.Equal("mia-pass-22", server.State.Users.Single(u => u.LoginName == "mia").Password);

            var screen = Tap("toolbar Save");
            Do("wait 1");
            Assert.Equal("Mia Manager", server.State.Users.Single(u => u.LoginName == "mia").UserName);
            Assert.EndsWith("/AdminUserListPage", PathOf(Screen.Current.Render()));
        }

        [Fact]
        public void DeleteAUserAfterTypingItsLoginName()
        {
            OpenAdmin("button Users");
            var row = Number("| Eric External |");
            var line = Screen.Current.Render().Split('\n').First(l => l.StartsWith(row + " "));
            var parts = line.Substring(row.Length + 1).Split(" | ");
            // The row's line is split on " | " and the part whose text holds the cp_remove_w icon
            // is found. One is added because parts are numbered from 1.
            Do($"tap {row}.{System.Array.FindIndex(parts, p => p.Contains("cp_remove_w")) + 1}");
            var screen = Screen.Current.Render();
            // Delete stays hidden until the user's login name is typed into the unlabeled entry as
            // confirmation.
            Assert.DoesNotContain("button Delete", screen);

            Type("[]", "eric");
            Tap("button Delete");
            Do("wait 1");

            Assert.DoesNotContain(server.State.Users, u => u.LoginName == "eric");
            Assert.DoesNotContain("Eric External", Screen.Current.Render());
        }

        [Fact]
        public void TwoFactorSignInIsTurnedOnWithItsKey()
        {
            OpenAdmin("button Users");
            Tap("| Adam Admin |");
            Tap("button Two-factor sign-in");
            // Same pattern as in FillNewUser: the switch is the part right after its label.
            Do($"toggle {int.Parse(Number("Two-factor sign-in")) + 1}");
            var screen = Tap("button OK");
            Do("wait 1");

            var adam = server.State.Users.Single(u => u.LoginName == "adam");
            Assert.True(adam.Tfa);
            Tap("button Copy");
            // The copied key must also be shown on the page.
            Assert.Contains(Clipboard(), Screen.Current.Render());

            // The QR code, mailed as an attachment, is the authenticator link of the same key.
            Tap("button Send QR code by e-mail");
            // The QR picture is read from where the app leaves it for the mail attachment, under
            // its external files folder.
            var qr = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir("").AbsolutePath, "ChatPoint/temp/qr.png");
            using var bitmap = SkiaSharp.SKBitmap.Decode(qr);
            // Only the red channel is passed on as Gray8 luminance, which is enough for a
            // black-and-white code.
            var read = new ZXing.BarcodeReaderGeneric().Decode(new ZXing.RGBLuminanceSource(bitmap.Pixels.Select(p => p.Red).ToArray(), bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8));
            Assert.Equal($"otpauth://totp/ACMEX:adam?secret={Clipboard()}&issuer=ChatPoint", read.Text);
        }

        [Fact]
        public void DeviceRestrictionAndThisDeviceApproved()
        {
            // The P plan is set before the page opens. Switching later to F is what makes the
            // server refuse a change.
            server.State.SetPlan("ACMEX", "P");
            var screen = OpenAdmin("button Device administration");
            Assert.Contains("switch off", screen);
            Tap("button Add this device");
            Do("wait 1");
            screen = Screen.Current.Render();
            Assert.Contains("Olivia Owner", screen);

            // The first "switch off" on the page is the company-wide restriction, which is shown
            // above the user rows.
            Do($"toggle {Number("switch off")}");       // the restriction
            Do($"toggle {RowPart("Olivia Owner", "switch off")}");
            Do("back");
            Do("wait 1");

            Assert.True(server.State.FindCompany("ACMEX").DeviceRestriction);
            // Approving this device adds the id from Common.GetDeviceId to the owner's Devices
            // list.
            Assert.Contains(Common.GetDeviceId(), server.State.Users.Single(u => u.LoginName == "olivia").Devices);

            // A change that the server refuses (the plan lapsed meanwhile) is said, and goes out with the next one.
            var mia = server.State.Users.Single(u => u.LoginName == "mia");
            // Mia's device is put straight into the server state, so her row shows a switch that
            // is on.
            mia.Devices.Add("MIA-PHONE");
            Tap("button Device administration");
            Do("wait 1");
            server.State.SetPlan("ACMEX", "F");
            Do($"toggle {RowPart("Mia Member", "switch on")}");
            Assert.Contains("-- alert: Error", Do("wait 6"));
            Do("answer OK");
            server.State.SetPlan("ACMEX", "P");
            Do($"toggle {RowPart("Olivia Owner", "switch on")}");
            Do("back");
            Do("wait 1");
            // After the plan is restored, toggling Olivia's switch sends the refused change to
            // Mia's device along with it, so her device ends up removed.
            Assert.DoesNotContain("MIA-PHONE", mia.Devices);
        }

        /// <summary>The number of the part of a list row that shows the text: the row's number, then its place (from 1).</summary>
        static string RowPart(string rowText, string text)
        {
            // Number can return a part below the row, such as "3.2.1". It is cut before its second
            // dot to give the row, "3.2", while "3.2" stays as it is.
            var row = Number(rowText);
            row = row.Substring(0, row.IndexOf('.', row.IndexOf('.') + 1) < 0 ? row.Length : row.IndexOf('.', row.IndexOf('.') + 1));
            var line = Screen.Current.Render().Split('\n').First(l => l.StartsWith(row + " "));
            // For a line "3.2 Olivia Owner | switch off", the parts after the row number are
            // ["Olivia Owner", "switch off"]. "switch off" is at index 1, giving "3.2.2". If no
            // part holds the text, the index becomes 0.
            return $"{row}.{System.Array.FindIndex(line.Substring(row.Length + 1).Split(" | "), p => p.Contains(text)) + 1}";
        }

        [Fact]
        public void SearchKeyDefinedWithItsListOfValues()
        {
            OpenAdmin("button Search key administration");
            Do($"tap {Number("list (")}.h1.5");     // the first group's (Budget's) more actions
            Do("answer Add search key");
            Type("entry []", "Region");
            Do($"toggle {int.Parse(Number("List of values")) + 1}");
            Tap("button +");
            // The list label carries its row count, "list (1)" after the first +, which is why the
            // next step looks up "list (2)". The number before the first dot is the list, and .1.1
            // is row 1, part 1.
            Do($"type {Number("list (1)").Split('.')[0]}.1.1 North");
            Tap("button +");
            Do($"type {Number("list (2)").Split('.')[0]}.2.1 South");
            Tap("button Save");
            var screen = Do("wait 1");

            Assert.EndsWith("/AdminSearchKeyPage", PathOf(screen));
            Assert.Contains(" Region |", screen);
            var region = server.State.SearchKeys.Single(k => k.Key == "Region");
            // The values are stored with Seq in the order they were added.
            Assert.Equal(new[] { "North", "South" }, region.Lov.OrderBy(l => l.Seq).Select(l => l.KeyValue));
        }

        [Fact]
        public void SearchKeysAndTheirGroupsMoveUpAndDown()
        {
            OpenAdmin("button Search key administration");
            Do($"tap {Number(" Status |")}.3");     // ▲
            var screen = Do($"tap {Number(" Amount |")}.4");     // ▼
            var keys = new[] { "Status", "Amount", "Tax", "Contract" };
            // The keys, sorted by where they appear on the screen, must equal the expected order,
            // so the screen shows them that way.
            Assert.Equal(keys, keys.OrderBy(k => screen.IndexOf($" {k} |")));
            // The server's Seq values within group 8001 must agree with the screen.
            Assert.Equal(keys, server.State.SearchKeys.Where(k => k.GroupId == 8001).OrderBy(k => k.Seq).Select(k => k.Key));

            Do($"tap {Number("list (")}.h1.4");     // Budget ▼
            // Moving Budget down puts it after Review.
            Assert.Equal(new[] { "Review", "Budget" }, server.State.SearchKeyGroups.OrderBy(g => g.Seq).Select(g => g.Name));
        }

        [Fact]
        public void AUsersNameIsChangedAndSaved()
        {
            OpenAdmin("button Users");
            Tap("| Mia Member |");
            Type("[User name]", "Mia Marsh");
            var screen = Tap("toolbar Save");

            Assert.Equal("Mia Marsh", server.State.Users.Single(u => u.LoginName == "mia").UserName);
            Assert.Contains("| Mia Marsh |", screen);
        }

        [Fact]
        public void AKeyInUseIsNotDeletedAndTheFreePlanKeepsTwoGroups()
        {
            var screen = OpenAdmin("button Search key administration");
            var row = Number(" Amount |");
            Do($"tap {row}.6");
            Assert.DoesNotContain("button Delete", Screen.Current.Render());
            // The confirmation text must be typed before Delete is shown. The server then refuses
            // because the key is in use, and the key is kept.
            Type("entry []", "08101");
            screen = Tap("button Delete");
            Assert.Contains("-- alert: Error", screen);
            Assert.Contains(server.State.SearchKeys, k => k.Key == "Amount");
            Do("answer OK");

            screen = Tap("button cp_add_key_group_w.png");
            // The seed already has two groups, Budget and Review, which is the Free plan's limit,
            // so adding a third is refused.
            Assert.Contains("up to 2 search key groups", screen);
        }

        [Fact]
        public void PublicRegistrationClosedThenItsLinkCopiedAndOpened()
        {
            // Public registration needs the P plan; with the Free plan its button is not offered.
            server.State.SetPlan("ACMEX", "P");
            OpenAdmin("button Users");
            var screen = Tap("button Public registration");
            Assert.Contains("https://portal.example/ext/pub-user-reg/ACMEX/acme-join", screen);
            Do($"toggle {Number("switch on")}");
            Tap("toolbar Save");
            Do("wait 1");
            // Closing registration clears the company's key on the server.
            Assert.Null(server.State.FindCompany("ACMEX").PublicRegistrationKey);

            Tap("button Copy");
            // The link stays on the page and can still be copied after registration is closed.
            Assert.Equal("https://portal.example/ext/pub-user-reg/ACMEX/acme-join", Clipboard());
            screen = Tap("button Open link");
            Assert.EndsWith("/CustomNavigationPage/PublicUserRegistrationPage", PathOf(screen));
        }

        [Fact]
        public void SuperviseAUsersGroupThenOpenIt()
        {
            server.State.SetPlan("ACMEX", "P");
            OpenAdmin("button Users");
            Tap("| Mia Member |");
            var screen = Tap("button Groups");
            Do("wait 1");
            screen = Screen.Current.Render();
            Assert.Contains("| Project X | switch off", screen);

            // Part 3 of the Project X row is its supervision switch.
            Do($"toggle {Number("| Project X |")}.3");
            Tap("button OK");
            Do("wait 1");
            var projectX = server.State.Groups.Single(g => g.Name == "Project X").Id;
            // Supervising records the pair of user 101 and the group's id.
            Assert.Contains((101L, projectX), server.State.Supervision);
            Assert.Contains("| Project X | switch on", Screen.Current.Render());

            screen = Tap("| Project X |");
            Assert.EndsWith("/GroupMainPage", PathOf(screen));
        }

        [Fact]
        public void AUsersStatisticsFromTheirDetails()
        {
            server.State.SetPlan("ACMEX", "P");
            OpenAdmin("button Users");
            Tap("| Mia Member |");
            var screen = Tap("button Statistics");
            Do("wait 1");
            // The typed date ends the chart's week. 2026-03-05 gives the seven days from 02-27 to
            // 03-05.
            screen = Do($"type {Number("date ")} 2026-03-05");
            Do("wait 1");
            screen = Screen.Current.Render();

            Assert.EndsWith("/StatisticsPage", PathOf(screen));
            Assert.Contains("title: Mia Member", screen);
            // Mia's messages, a minute of use each.
            Assert.Contains("LineChart: 02-27 0m, 02-28 0m, 03-01 1m, 03-02 1m, 03-03 1m, 03-04 0m, 03-05 0m", screen);

            // A week without use: each part of the day has 0 %.
            Do($"type {Number("date ")} 2025-01-01");
            Assert.Contains("LineChart: 00-06 0%, 06-12 0%, 12-18 0%, 18-24 0%", Do("wait 1"));
        }

        [Fact]
        public void AUsersIconSetFromAPickedPhotoThenRemoved()
        {
            OpenAdmin("button Users");
            Tap("| Mia Member |");
            var picture = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "i11-mia.png");
            // Writes an 8 x 8 PNG to stand in for the picked photo.
            using (var bitmap = new SkiaSharp.SKBitmap(8, 8))
            using (var file = System.IO.File.Create(picture)) bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
            // Queues the file for the next media picker call. Without it the picker returns null,
            // as if cancelled.
            Do("file " + picture);
            Tap("button Set icon");
            Do("answer Photo");
            Do("wait 2");

            var mia = server.State.Users.Single(u => u.LoginName == "mia");
            // The icon stored on the server must decode to a width of 8, which is why 8 * 8 equals
            // width * 8.
            Assert.Equal(8 * 8, SkiaSharp.SKBitmap.Decode(server.State.UserIcons[mia.Id].Bytes).Width * 8);
            // Row 2 of the page must show the icon from the server's icon address for user 103.
            Assert.Matches(@"\n2\. image http://\S+/dpmobile/icon/user/103/", Screen.Current.Render());
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal(server.State.UserIcons[mia.Id].Bytes, http.GetByteArrayAsync($"{server.BaseAddress}/dpmobile/icon/user/103/{mia.IconFilename}").Result);

            Tap("button Remove icon");
            Do("wait 1");
            Assert.Equal("", mia.IconFilename);
        }

        static string Clipboard() => Xamarin.Essentials.Clipboard.GetTextAsync().Result;

        [Fact]
        public void AMemberWithoutTheRoleIsRefused()
        {
            // The service is called directly, using the session of the user signed in below, so
            // the server's own role check is exercised and not the screen's.
            var answer = new Services.ValnoDorAPIService();
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", "adam");
            Type("[Password]", "admin-pass");
            Tap("button Sign in");

            string result = answer.DeleteCompanyUser(new { id = 104L }).Result;
            // The answer carries -900, and user eric is still present, so the deletion did not
            // happen.
            Assert.Contains("-900", result);
            Assert.Contains(server.State.Users, u => u.LoginName == "eric");
        }
    }
}
