// Stand-in for the ValnoDor server the app talks to: the answers, each computed from the state and the request.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public delegate object Handler(ServerState state, Session session, JsonNode body);

    // An endpoint that needs no session; token is the DP-Token (or user_key) header, if any.
    public delegate object AnonymousHandler(ServerState state, string token, JsonNode body);

    public static partial class Endpoints
    {
        // Endpoints that need a live session, by name (the same table serves /wcf_v2/svc/post/,
        // /wcf_filefolder/svc/post/ and /wcf_filefolder/stat/post/). Each returns the "Result" object.
        public static readonly Dictionary<string, Handler> Handlers = new()
        {
            ["GetUserJson"] = (state, session, body) =>
            {
                var id = long.TryParse(Arg(body, 1), out var v) ? v : 0;
                var user = state.Users.FirstOrDefault(u => u.Id == id && u.CompanyCode == session.CompanyCode);
                return Table(user == null ? Array.Empty<object>() : new[] { UserRow(state, user) });
            },
            ["GetUserListJson"] = (state, session, body) =>
            {
                // A non-empty p1 (key conditions) asks for inactive users too.
                var withInactive = !string.IsNullOrEmpty(Arg(body, 1));
                return Table(state.Users
                    .Where(u => u.CompanyCode == session.CompanyCode && (withInactive || u.UserStatus == "A"))
                    .OrderBy(u => u.Id).Select(u => UserRow(state, u)));
            },
            ["RequestUserDeviceLoginJson"] = (state, session, body) =>
            {
                // p1 is the JSON list of devices: device_id, device_type, mobile_type, description.
                var devices = JsonNode.Parse(Arg(body, 1) ?? "[]").AsArray();
                foreach (var d in devices)
                    state.DeviceRequests.Add(new DeviceRequest(session.UserId, (string)d["device_id"], (string)d["description"]));
                return Success(devices.Count > 0);
            },
            ["RegisterUserDeviceRemoteNotificationJson"] = (state, session, body) =>
            {
                var token = (string)body?["registered_token"];
                if (!string.IsNullOrEmpty(token)) state.PushTokens[session.UserId] = token;
                return Success(!string.IsNullOrEmpty(token));
            },

            // The main tabs: recent chats, groups, contacts and invitations (rows: Endpoints.Chats.cs).
            ["GetRecentDocumentCommentsDSJson"] = (state, session, body) => Table(RecentRows(state, session.UserId)),
            ["GetShareOutInternalFolderDsJson"] = (state, session, body) =>
            {
                // The user's own groups; a fourth key condition of "1" asks for the contacts too.
                var me = session.UserId;
                var withContacts = Str(JsonNode.Parse(Arg(body, 1) ?? "{}")?["p4"]?[0]) == "1";
                return Table(state.Groups.Where(g => g.OwnerId == me).Select(g => GroupRow(state, me, g))
                    .Concat(withContacts ? ContactsOf(state, me).Select(c => ContactRow(state, me, c)) : [])
                    .OrderBy(r => (string)r["folder_name"]));
            },
            ["GetGrantedFolderDSJson"] = (state, session, body) =>
                // The groups others own that the user is a member of.
                Table(state.Groups.Where(g => g.OwnerId != session.UserId && g.MemberIds.Contains(session.UserId))
                    .Select(g => GroupRow(state, session.UserId, g)).OrderBy(r => (string)r["folder_name"])),
            ["GetDirectContactListJson"] = (state, session, body) =>
                Table(ContactsOf(state, session.UserId).Select(c => ContactRow(state, session.UserId, c)).OrderBy(r => (string)r["folder_name"])),
            ["SetChatGroupUserSettingsJson"] = (state, session, body) =>
            {
                // setting_list is a JSON string: a list of folder_id and notification_allowed.
                var settings = (JsonNode.Parse(Str(body?["setting_list"]) ?? "null") as JsonArray) ?? new JsonArray();
                if (settings.Count == 0 || settings.Any(x => !InChat(state, session.UserId, (long)x["folder_id"]))) return Success(false, "Group Not Found");
                foreach (var x in settings)
                {
                    var setting = state.GroupUserSettings.FirstOrDefault(s => s.UserId == session.UserId && s.GroupId == (long)x["folder_id"]);
                    if (setting == null) state.GroupUserSettings.Add(setting = new GroupUserSetting { UserId = session.UserId, GroupId = (long)x["folder_id"] });
                    setting.NotificationAllowed = (bool)x["notification_allowed"];
                }
                return Success(true);
            },
            ["CreateChatGroupJson"] = (state, session, body) =>
            {
                // A chatgroup_sub_type of "conference" makes a conference hosted by the user, with
                // the user's company taking part through the new group; the answer's id is the group's.
                var me = state.FindUser(session.UserId);
                var name = Str(body?["group_name"])?.Trim();
                if (me.ExternalUser || !(me.AllowCreateCpGroup || me.TeamOwner || me.TeamAdmin)) return Success(false, "No Privileges");
                if (string.IsNullOrEmpty(name)) return Success(false, "Group Name Required");
                var group = new Group { CompanyCode = me.CompanyCode, Name = name, OwnerId = me.Id, MemberIds = { me.Id } };
                if (Str(body["chatgroup_sub_type"]) == "conference")
                {
                    var conference = new Conference { Id = state.NewId(), Name = name, HostUserId = me.Id };
                    state.Conferences.Add(conference);
                    group.ConferenceId = conference.Id;
                }
                group.Id = state.NewId();
                state.Groups.Add(group);
                var answer = Success(true);
                answer["id"] = group.Id;
                return answer;
            },
            ["GetUserForInvitationJson"] = (state, session, body) =>
            {
                // p1 is the ChatPoint ID, "COMPANYCODE:login_name" (the app's ContactTarget.ContactUID).
                var uid = (Arg(body, 1) ?? "").Trim().Split(':', 2);
                var user = uid.Length < 2 ? null : state.Users.FirstOrDefault(u => u.UserStatus == "A"
                    && string.Equals(u.CompanyCode, uid[0], StringComparison.OrdinalIgnoreCase) && string.Equals(u.LoginName, uid[1], StringComparison.OrdinalIgnoreCase));
                return Table(user == null ? [] : new object[] { new Dictionary<string, object>
                {
                    ["id"] = user.Id,
                    ["username"] = user.UserName,
                    ["login_name"] = user.LoginName,
                    ["domain"] = user.CompanyCode,
                    ["company_name"] = state.FindCompany(user.CompanyCode).Name,
                    ["icon_filename"] = user.IconFilename,
                    ["host"] = "", // every company is on this server: the app's own host
                } });
            },
            ["GetDirectContactInvitationListJson"] = (state, session, body) =>
            {
                // The invitations the user sent (also rejected ones) and those awaiting the user's answer,
                // each with the other user as its contact.
                var me = session.UserId;
                return Table(state.ContactInvitations.Where(i => i.InviterId == me || (i.InviteeId == me && i.Status == "Sent"))
                    .Select(i => InvitationRow(state, i).With(ContactFields(state, state.FindUser(i.InviterId == me ? i.InviteeId : i.InviterId)))));
            },
            ["CreateDirectContactInvitationJson"] = (state, session, body) =>
            {
                // contact_target names the user by domain and login_name; an earlier rejected
                // invitation between the two gives way to the new one.
                var me = state.FindUser(session.UserId);
                var target = body?["contact_target"];
                var other = state.Users.FirstOrDefault(u => u.UserStatus == "A"
                    && string.Equals(u.CompanyCode, Str(target?["domain"]), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(u.LoginName, Str(target?["login_name"]), StringComparison.OrdinalIgnoreCase));
                if (!(me.AllowInviteCpContact || me.TeamOwner || me.TeamAdmin)) return Success(false, "No Privileges");
                if (other == null || other.Id == me.Id) return Success(false, "User Not Found");
                if (ContactsOf(state, me.Id).Any(c => c.OwnerId == other.Id || c.ContactUserId == other.Id)) return Success(false, "Contact Exists");
                var between = state.ContactInvitations.Where(i => (i.InviterId == me.Id && i.InviteeId == other.Id) || (i.InviterId == other.Id && i.InviteeId == me.Id)).ToList();
                if (between.Any(i => i.Status == "Sent")) return Success(false, "Invitation Exists");
                between.ForEach(i => state.ContactInvitations.Remove(i));
                var invitation = new Invitation { Id = state.NewId(), InviterId = me.Id, InviteeId = other.Id, CreateDatetime = DateTime.UtcNow };
                state.ContactInvitations.Add(invitation);
                var answer = Success(true);
                answer["id"] = invitation.Id;
                return answer;
            },
            ["AcceptDirectContactInvitationJson"] = (state, session, body) => OnInvitations(state.ContactInvitations, body,
                i => i.InviteeId == session.UserId && i.Status == "Sent", i =>
                {
                    state.ContactInvitations.Remove(i);
                    state.Contacts.Add(new Contact { Id = state.NewId(), OwnerId = i.InviterId, ContactUserId = i.InviteeId });
                }),
            ["RejectDirectContactInvitationJson"] = (state, session, body) => OnInvitations(state.ContactInvitations, body,
                i => i.InviteeId == session.UserId && i.Status == "Sent", i => i.Status = "Rejected"),
            ["DeleteDirectContactInvitationJson"] = (state, session, body) => OnInvitations(state.ContactInvitations, body,
                i => i.InviterId == session.UserId || i.InviteeId == session.UserId, i => state.ContactInvitations.Remove(i)),
            ["GetConferenceInvitationListJson"] = (state, session, body) =>
            {
                // conference_id 0: the invitations awaiting the user's answer; else all of that
                // conference's, for a user taking part in it.
                var me = session.UserId;
                var conferenceId = (long?)body?["conference_id"] ?? 0;
                var invitations = conferenceId == 0
                    ? state.ConferenceInvitations.Where(i => i.InviteeId == me && i.Status == "Sent")
                    : state.ConferenceInvitations.Where(i => i.ConferenceId == conferenceId && state.Groups.Any(g => g.ConferenceId == conferenceId && g.MemberIds.Contains(me)));
                return Table(invitations.Select(i => InvitationRow(state, i).With(ConferenceFields(state, state.Conferences.First(c => c.Id == i.ConferenceId)))));
            },
            ["AcceptConferenceInvitationJson"] = (state, session, body) => OnInvitations(state.ConferenceInvitations, body,
                i => i.InviteeId == session.UserId && i.Status == "Sent", i =>
                {
                    // The user's company takes part through a new group that the user owns.
                    state.ConferenceInvitations.Remove(i);
                    var me = state.FindUser(i.InviteeId);
                    var conference = state.Conferences.First(c => c.Id == i.ConferenceId);
                    state.Groups.Add(new Group { Id = state.NewId(), CompanyCode = me.CompanyCode, Name = conference.Name, OwnerId = me.Id, MemberIds = { me.Id }, ConferenceId = conference.Id });
                }),
            ["RejectConferenceInvitationJson"] = (state, session, body) => OnInvitations(state.ConferenceInvitations, body,
                i => i.InviteeId == session.UserId && i.Status == "Sent", i => i.Status = "Rejected"),
        };

        // Endpoints reached before sign-in: password recovery and reset, public registration.
        public static readonly Dictionary<string, AnonymousHandler> Anonymous = new()
        {
            ["RecoverUserPasswordJson"] = (state, token, body) =>
            {
                // p1 login name, p2 company code, p3 the e-mail address on the account.
                var user = state.Users.FirstOrDefault(u => string.Equals(u.CompanyCode, Arg(body, 2)?.Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(u.LoginName, Arg(body, 1)?.Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(u.Email, Arg(body, 3)?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (user == null) return Success(false, "User Not Found");
                var reset = Guid.NewGuid().ToString("N");
                state.ResetTokens[reset] = user.Id;
                state.SendMail(user.Email, "Password recovery", $"https://app.messenger.example/ext/password-reset/{user.CompanyCode}?{reset}");
                return Success(true);
            },
            ["ResetUserPasswordJson"] = (state, token, body) =>
            {
                // The reset token from the recovery mail comes as the header; p1 is the new password.
                if (token == null || !state.ResetTokens.Remove(token, out var userId)) return Success(false, "Invalid Token");
                state.FindUser(userId).Password = Arg(body, 1);
                return Success(true);
            },
            ["GetCompanyInfoByPublicUserRegistrationKeyJson"] = (state, token, body) =>
            {
                var key = (string)body?["publicRegistrationKey"];
                var company = state.Companies.FirstOrDefault(c => !string.IsNullOrEmpty(key) && c.PublicRegistrationKey == key);
                return Table(company == null ? Array.Empty<object>() : new object[] { new Dictionary<string, object>
                {
                    ["company_code"] = company.Code,
                    ["company_name"] = company.Name,
                    ["description"] = company.PublicRegistrationDescription ?? "",
                } });
            },
            ["VerifyPublicUserRegistrationJson"] = (state, token, body) =>
            {
                // p1 key, p2 user name, p3 e-mail: a passcode goes to the address to prove it.
                var company = state.Companies.FirstOrDefault(c => c.PublicRegistrationKey != null && c.PublicRegistrationKey == Arg(body, 1));
                if (company == null) return Success(false, "Invalid Key");
                var email = Arg(body, 3)?.Trim() ?? "";
                if (state.Users.Any(u => u.CompanyCode == company.Code && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                    return Success(false, "Email Registered");
                var registration = new PublicRegistration
                {
                    Id = state.PublicRegistrations.Count + 1, CompanyCode = company.Code, UserName = Arg(body, 2)?.Trim(), Email = email,
                    Passcode = Random.Shared.Next(100000, 1000000).ToString(),
                };
                state.PublicRegistrations.Add(registration);
                state.SendMail(email, "Registration passcode", registration.Passcode);
                var answer = Success(true);
                answer["id"] = registration.Id;
                return answer;
            },
            ["ConfirmPublicUserRegistrationJson"] = (state, token, body) =>
            {
                // p1 key, p2 the registration's id, p3 the mailed passcode: the user is created as
                // an external user, and the answer carries the login that signs in.
                var registration = state.PublicRegistrations.FirstOrDefault(r => r.Id.ToString() == Arg(body, 2));
                var company = registration == null ? null : state.FindCompany(registration.CompanyCode);
                if (company == null || company.PublicRegistrationKey != Arg(body, 1) || registration.Passcode != Arg(body, 3)?.Trim())
                    return Success(false, "Invalid Passcode");
                state.PublicRegistrations.Remove(registration);
                var user = new User
                {
                    Id = state.Users.Max(u => u.Id) + 1, CompanyCode = company.Code, LoginName = registration.Email.ToLowerInvariant(),
                    Password = Guid.NewGuid().ToString("N")[..10], UserName = registration.UserName, Email = registration.Email, ExternalUser = true,
                };
                state.Users.Add(user);
                state.SendMail(user.Email, "Your login", $"{user.CompanyCode} / {user.LoginName} / {user.Password}");
                var answer = Success(true);
                answer["login_name"] = user.LoginName;
                answer["password"] = user.Password;
                return answer;
            },
        };

        public static Dictionary<string, object> Success(bool success, string error = "") =>
            new() { ["success"] = success, ["error"] = error };

        public static object Table(IEnumerable<object> rows) => new Dictionary<string, object> { ["Table"] = rows.ToList() };

        // The request classes of the client serialise their values as p1, p2, ...
        public static string Arg(JsonNode body, int n)
        {
            var node = body is JsonObject o ? o["p" + n] : null;
            if (node == null) return null;
            return node is JsonValue val && val.TryGetValue<string>(out var s) ? s : node.ToJsonString();
        }

        public static object SessionExpired() =>
            new Dictionary<string, object> { ["error_code"] = "-403", ["error"] = "Session Expired" };

        public static Dictionary<string, object> UserRow(ServerState state, User u)
        {
            var company = state.FindCompany(u.CompanyCode);
            var usedBytes = state.Files.Where(f => f.UploaderId == u.Id).Sum(f => f.Size);
            return new Dictionary<string, object>
            {
                ["id"] = u.Id,
                ["company_id"] = company?.Id ?? 0,
                ["login_name"] = u.LoginName,
                ["login_password"] = u.Password,
                ["username"] = u.UserName,
                ["user_name"] = u.UserName,
                ["email"] = u.Email,
                ["icon_filename"] = u.IconFilename,
                ["team_owner"] = u.TeamOwner,
                ["team_admin"] = u.TeamAdmin,
                ["externaluser"] = u.ExternalUser,
                ["external_user"] = u.ExternalUser,
                ["superuser"] = false,
                ["data_manager"] = false,
                ["enable_tfa"] = u.Tfa,
                ["user_status"] = u.UserStatus,
                ["locked"] = false,
                ["team_id"] = 0,
                ["system_group_code"] = "",
                ["internal_reference"] = "",
                ["spaceused"] = Math.Round(usedBytes / 1048576.0, 2),
                ["max_diskquota"] = company?.DiskQuotaMb ?? 0,
                ["allow_mobile_login"] = true,
                ["allow_share_external"] = !u.ExternalUser,
                ["allow_empty_recyclebin"] = u.TeamOwner || u.TeamAdmin,
                ["allow_admin_request"] = u.TeamOwner || u.TeamAdmin,
                ["allow_export_data"] = u.TeamOwner || u.TeamAdmin,
                ["allow_create_cp_group"] = u.AllowCreateCpGroup,
                ["allow_invite_cp_contact"] = u.AllowInviteCpContact,
                ["allow_admin_cp_user"] = u.AllowAdminCpUser,
                ["allow_admin_cp_search_key"] = u.AllowAdminCpSearchKey,
                ["allow_admin_cp_device"] = u.AllowAdminCpDevice,
                ["create_datetime"] = "2026-01-05T09:00:00Z",
            };
        }

        // /dpAuth/svc/post/GetServiceDestinationJson: company code -> host of its service.
        public static object ServiceDestination(ServerState state, JsonNode body, string ownHost)
        {
            var company = state.FindCompany(Arg(body, 1)?.ToUpperInvariant());
            return Table(company == null ? Array.Empty<object>() : new object[] { new Dictionary<string, object> { ["host_address"] = ownHost } });
        }

        // /wcf_v2/svc/post/ValidLoginJson. tfaToken is the DP-Token header: a token issued to the
        // same user before (the client sends its old session token when it re-logs in silently)
        // stands in for the 2FA PIN.
        public static object ValidLogin(ServerState state, JsonNode body, string tfaToken)
        {
            string S(string key) => body?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
            var loginName = S("login_name")?.Trim();
            var company = state.FindCompany(S("company_code"));
            var deviceId = body?["requestinfo"]?["deviceid"] is JsonValue d && d.TryGetValue<string>(out var ds) ? ds : "";
            var user = company == null ? null : state.Users.FirstOrDefault(u =>
                u.CompanyCode == company.Code && string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));

            lock (state.Lock)
            {
                if (user == null || user.Password != S("password") || user.UserStatus != "A")
                    return LoginAnswer(state, null, null, null, "Invalid Login");
                if (company.LicenceExpiry.Date < DateTime.Today)
                    return LoginAnswer(state, null, null, null, "Domain Expired");
                if (user.Tfa)
                {
                    var pin = S("tfa_pin");
                    var pinOk = !string.IsNullOrEmpty(pin) && pin == user.TfaPin;
                    var tokenOk = !string.IsNullOrEmpty(tfaToken) && state.Sessions.TryGetValue(tfaToken, out var old) && old.UserId == user.Id;
                    if (!pinOk && !tokenOk)
                        return LoginAnswer(state, null, null, null, "2FA Failed");
                }
                if (company.DeviceRestriction && !user.Devices.Any(x => string.Equals(x.Trim(), deviceId?.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return LoginAnswer(state, null, null, state.NewSession(user, deviceId, false), "Device Not Authorized");
                return LoginAnswer(state, user, company, state.NewSession(user, deviceId, true), "", Str(body?["requestinfo"]?["appversion"]));
            }
        }

        // upgrade_available: the app's version (requestinfo.appversion) is below the company's minimum.
        static object LoginAnswer(ServerState state, User u, Company c, Session session, string error, string appVersion = null)
        {
            var info = new Dictionary<string, object>
            {
                ["session_token"] = session?.Token ?? "",
                ["loginuserid"] = u?.Id.ToString() ?? "",
                ["username"] = u?.UserName ?? "",
                ["companyname"] = c?.Name ?? "",
                ["plan_code"] = c?.Plan ?? "",
                ["icon_filename"] = u?.IconFilename ?? "",
                ["team_owner"] = u?.TeamOwner ?? false,
                ["team_admin"] = u?.TeamAdmin ?? false,
                ["external_user"] = u?.ExternalUser ?? false,
                ["allow_create_cp_group"] = u?.AllowCreateCpGroup ?? false,
                ["allow_invite_cp_contact"] = u?.AllowInviteCpContact ?? false,
                ["allow_admin_cp_user"] = u?.AllowAdminCpUser ?? false,
                ["allow_admin_cp_search_key"] = u?.AllowAdminCpSearchKey ?? false,
                ["allow_admin_cp_device"] = u?.AllowAdminCpDevice ?? false,
                ["upload_filesize_limit"] = c?.UploadFilesizeLimit ?? 0,
                ["upgrade_available"] = Version.TryParse(c?.MinAppVersion, out var min) && Version.TryParse(appVersion, out var app) && app < min,
            };
            return new Dictionary<string, object> { ["valid"] = u != null, ["error"] = error, ["login_info"] = info };
        }
    }
}
