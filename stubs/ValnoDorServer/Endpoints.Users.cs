// Stand-in for the ValnoDor server: the administration of the company's users (the owner, or an
// admin whose role allows it): create, update, delete, set a password, two-factor sign-in, icon.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        // The app's error codes: -900 no admin privileges, -100/-101/-102 over the plan's
        // internal/external/mobile users, -120 login name in use.
        static Dictionary<string, object> Refuse(string code, string error) => Success(false, error).With(new() { ["error_code"] = code });

        static bool AdministersUsers(User me) => me.TeamOwner || me.AllowAdminCpUser;

        // A user of the caller's company that the caller may change (an owner only by an owner).
        static User AdministeredUser(ServerState state, User me, long id) =>
            state.Users.FirstOrDefault(u => u.Id == id && u.CompanyCode == me.CompanyCode && (me.TeamOwner || !u.TeamOwner));

        static void SetUserFields(User user, JsonNode rec)
        {
            bool Flag(string key) => (bool?)rec?[key] ?? false;
            user.UserName = Str(rec?["username"])?.Trim() ?? "";
            user.Email = Str(rec?["email"])?.Trim() ?? "";
            user.UserStatus = Str(rec?["user_status"]) ?? "A";
            user.TeamOwner = Flag("team_owner");
            user.TeamAdmin = Flag("team_admin");
            user.ExternalUser = Flag("externaluser");
            user.AllowCreateCpGroup = Flag("allow_create_cp_group");
            user.AllowInviteCpContact = Flag("allow_invite_cp_contact");
            user.AllowAdminCpUser = Flag("allow_admin_cp_user");
            user.AllowAdminCpSearchKey = Flag("allow_admin_cp_search_key");
            user.AllowAdminCpDevice = Flag("allow_admin_cp_device");
        }

        // The plan's user counts, with the user as changed counted in.
        static Dictionary<string, object> OverLimit(ServerState state, User user, Company company)
        {
            var limits = ServerState.UserLimits(company.Plan);
            var users = state.Users.Where(u => u.CompanyCode == company.Code && u.UserStatus == "A" && u.Id != user.Id).Append(user).Where(u => u.UserStatus == "A").ToList();
            if (users.Count(u => !u.ExternalUser) > limits.Internal) return Refuse("-100", "Exceed Max Internal Users");
            if (users.Count(u => u.ExternalUser) > limits.External) return Refuse("-101", "Exceed Max External Users");
            return null;
        }

        // SetUserIconJson: {"Result": {"success", "error", "ret_val": {"physical_filename"}}}, the icon's
        // new file name, which the user then carries (user_id 0 or one's own: one's own icon).
        public static async Task<IResult> UserIconUpload(HttpContext ctx, ServerState state)
        {
            var session = state.LiveSession(ctx.Request.Headers["DP-Token"].ToString());
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            var upload = form?.Files.FirstOrDefault();
            state.Log("SetUserIconJson", $"user_id={form?["user_id"]} bytes={upload?.Length}");
            IResult Answer(object result) => Results.Json(new Dictionary<string, object> { ["Result"] = result });
            if (session == null || !session.DeviceAuthorized) return Answer(SessionExpired());
            if (upload == null) return Answer(Success(false, "File Required"));
            lock (state.Lock)
            {
                var me = state.FindUser(session.UserId);
                var id = Long(form["user_id"]);
                var user = id == 0 || id == me.Id ? me : AdministersUsers(me) ? AdministeredUser(state, me, id) : null;
                if (user == null) return Answer(Refuse("-900", "No Admin Privileges"));
                using var buffer = new MemoryStream();
                upload.CopyTo(buffer);
                user.IconFilename = $"{Guid.NewGuid():N}{Path.GetExtension(upload.FileName)}";
                state.UserIcons[user.Id] = (user.IconFilename, buffer.ToArray());
                return Answer(Success(true).With(new() { ["ret_val"] = new Dictionary<string, object> { ["physical_filename"] = user.IconFilename } }));
            }
        }

        // The otpauth link of the user's secret as a QR code (PNG, drawn with ZXing.Net and SkiaSharp).
        public static IResult TfaQrCode(ServerState state, long id)
        {
            string link;
            lock (state.Lock)
            {
                var user = state.FindUser(id);
                if (user == null || !state.TfaSecrets.TryGetValue(id, out var key)) return Results.NotFound();
                link = $"otpauth://totp/{user.CompanyCode}:{user.LoginName}?secret={key}&issuer=ChatPoint";
            }
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 250, Height = 250, Margin = 1 } }.Write(link);
            using var bitmap = new SkiaSharp.SKBitmap(new SkiaSharp.SKImageInfo(pixels.Width, pixels.Height, SkiaSharp.SKColorType.Bgra8888));
            System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            using var png = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
            return Results.File(png.ToArray(), "image/png");
        }

        static readonly Dictionary<string, Handler> UserHandlers = new()
        {
            // p1 the user (PersistentDynamicObject).
            ["CreateUserJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!AdministersUsers(me)) return Refuse("-900", "No Admin Privileges");
                var rec = body?["p1"];
                var login = Str(rec?["login_name"])?.Trim() ?? "";
                if (state.Users.Any(u => u.CompanyCode == me.CompanyCode && string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase)))
                    return Refuse("-120", "Login Name In Use");
                var password = Str(rec?["login_password"]) ?? "";
                if (login.Length < 3 || password.Length < 8) return Refuse("-1", "Invalid User");
                var user = new User { Id = state.Users.Max(u => u.Id) + 1, CompanyCode = me.CompanyCode, LoginName = login, Password = password };
                SetUserFields(user, rec);
                if (!me.TeamOwner) user.TeamOwner = false;
                if (OverLimit(state, user, state.FindCompany(me.CompanyCode)) is { } refused) return refused;
                state.Users.Add(user);
                return Success(true).With(new() { ["ret_val"] = user.Id });
            },
            ["UpdateUserJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!AdministersUsers(me)) return Refuse("-900", "No Admin Privileges");
                var rec = body?["p1"];
                var user = AdministeredUser(state, me, (long?)rec?["id"] ?? 0);
                if (user == null) return Refuse("-900", "No Admin Privileges");
                var changed = new User { Id = user.Id, CompanyCode = user.CompanyCode };
                SetUserFields(changed, rec);
                if (!me.TeamOwner) changed.TeamOwner = user.TeamOwner;
                if (OverLimit(state, changed, state.FindCompany(me.CompanyCode)) is { } refused) return refused;
                SetUserFields(user, rec);
                user.TeamOwner = changed.TeamOwner;
                return Success(true).With(new() { ["ret_val"] = user.Id });
            },
            ["DeleteUserJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!AdministersUsers(me)) return Refuse("-900", "No Admin Privileges");
                var user = AdministeredUser(state, me, (long?)body?["p1"]?["id"] ?? 0);
                if (user == null || user == me) return Refuse("-900", "No Admin Privileges");
                state.Users.Remove(user);
                foreach (var g in state.Groups) g.MemberIds.Remove(user.Id);
                return Success(true);
            },
            // p1 user id, p2 the new password.
            ["SetUserPasswordJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                var user = AdministersUsers(me) ? AdministeredUser(state, me, Long(Arg(body, 1))) : null;
                if (user == null) return Refuse("-900", "No Admin Privileges");
                if ((Arg(body, 2) ?? "").Length < 6) return Refuse("-1", "Password Too Short");
                user.Password = Arg(body, 2);
                return Success(true);
            },
            // p1 user id, p2 on or off. Turning it on answers the secret: a QR code's address and the key typed by hand.
            ["EnableUser2FAJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                var user = AdministersUsers(me) ? AdministeredUser(state, me, Long(Arg(body, 1))) : null;
                if (user == null) return Refuse("-900", "No Admin Privileges");
                user.Tfa = Arg(body, 2) == "true";
                if (!user.Tfa) { state.TfaSecrets.Remove(user.Id); return Success(true); }
                const string base32 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
                var key = new string(Enumerable.Range(0, 16).Select(_ => base32[Random.Shared.Next(32)]).ToArray());
                // The stand-in checks a fixed PIN in place of a time-based one: the key's first six letters as digits.
                user.TfaPin = string.Concat(key.Take(6).Select(c => (char)('0' + base32.IndexOf(c) % 10)));
                state.TfaSecrets[user.Id] = key;
                return Success(true).With(new() { ["QrCode"] = $"{state.Host}/dpmobile/tfa/{user.Id}.png", ["ManualKey"] = key });
            },
            // p1 user id.
            ["UnsetUserIconJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                var id = Long(Arg(body, 1));
                var user = id == 0 || id == me.Id ? me : AdministersUsers(me) ? AdministeredUser(state, me, id) : null;
                if (user == null) return Refuse("-900", "No Admin Privileges");
                user.IconFilename = "";
                state.UserIcons.Remove(user.Id);
                return Success(true);
            },
        };
    }
}
