// Stand-in for the ValnoDor server: the group and conference detail pages (names, descriptions,
// icons, settings, members and admins; a conference's companies and invitations), the groups two
// users share, and the user's most used chats. The member lists are in Endpoints.Members.cs.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        // The most companies a conference takes in, counting its invitations.
        const int MaxConferenceDomains = 3;

        static readonly Dictionary<string, Handler> GroupHandlers = new()
        {
            // {"folder_id", "user_folder_privs": [{user_id, write_privs, admin_privs}]}: the group's
            // members become its owner and the users listed, of the owner's company; admin_privs
            // makes a group admin.
            ["UpdateUserFolderPrivsJson"] = (state, session, body) =>
            {
                var g = ManagedGroup(state, session, body);
                if (g == null) return Success(false, "No Privileges");
                var privs = body?["user_folder_privs"] as JsonArray ?? new JsonArray();
                var users = privs.Select(p => state.FindUser((long?)p?["user_id"] ?? 0)).ToList();
                if (users.Any(u => u == null || u.CompanyCode != g.CompanyCode || u.UserStatus != "A")) return Success(false, "User Not Found");
                g.MemberIds = users.Select(u => u.Id).Prepend(g.OwnerId).Distinct().ToList();
                state.SettingOf(g.Id).AdminIds = privs.Where(p => (bool?)p?["admin_privs"] == true).Select(p => (long)p["user_id"]).Where(id => id != g.OwnerId).Distinct().ToList();
                return Success(true);
            },
            // setting_list is a JSON string: a list of folder_id with hide_past_messages and/or
            // write_policy_level; who may write can be set on the Pro and Enterprise plans only.
            ["SetChatGroupSettingsJson"] = (state, session, body) =>
            {
                var settings = (JsonNode.Parse(Str(body?["setting_list"]) ?? "null") as JsonArray) ?? new JsonArray();
                var groups = settings.Select(x => state.Groups.FirstOrDefault(g => g.Id == ((long?)x?["folder_id"] ?? 0))).ToList();
                if (settings.Count == 0 || groups.Any(g => g == null || !state.ManagesGroup(g, session.UserId))) return Success(false, "No Privileges");
                if (settings.Any(x => x["write_policy_level"] != null) && state.FindCompany(session.CompanyCode).Plan is not ("P" or "E"))
                    return Success(false, "Plan Required");
                if (settings.Any(x => x["write_policy_level"] != null && (int)x["write_policy_level"] is < 0 or > 3)) return Success(false, "Invalid Level");
                for (var i = 0; i < settings.Count; i++)
                {
                    var setting = state.SettingOf(groups[i].Id);
                    if (settings[i]["hide_past_messages"] != null) setting.HidePastMessages = (bool)settings[i]["hide_past_messages"];
                    if (settings[i]["write_policy_level"] != null) setting.WritePolicyLevel = (int)settings[i]["write_policy_level"];
                }
                return Success(true);
            },
            ["RenameChatGroupJson"] = (state, session, body) =>
            {
                var g = ManagedGroup(state, session, body);
                var name = Str(body?["group_name"])?.Trim();
                if (g == null) return Success(false, "No Privileges");
                if (string.IsNullOrEmpty(name)) return Success(false, "Group Name Required");
                g.Name = name;
                return Success(true);
            },
            ["UpdateChatGroupDescJson"] = (state, session, body) => OnManagedGroup(state, session, body, g => g.Description = Str(body["folder_desc"]) ?? ""),
            ["UnsetChatGroupIconJson"] = (state, session, body) => OnManagedGroup(state, session, body, g => g.IconFilename = ""),

            // {"compare_to_user_id"}: the groups that both the user and the other user are in.
            ["GetCommonChatGroupsJson"] = (state, session, body) =>
            {
                var other = (long?)body?["compare_to_user_id"] ?? (long?)body?["userId"] ?? 0;
                return Table(state.Groups.Where(g => g.MemberIds.Contains(session.UserId) && g.MemberIds.Contains(other))
                    .Select(g => GroupRow(state, session.UserId, g).With(new() { ["id"] = g.Id })));
            },
            // {"target_contact_id"}: the user's contact with that user, if any.
            ["GetDirectContactByTargetJson"] = (state, session, body) =>
            {
                var other = (long?)body?["target_contact_id"] ?? 0;
                return Table(ContactsOf(state, session.UserId).Where(c => c.OwnerId == other || c.ContactUserId == other)
                    .Select(c => ContactRow(state, session.UserId, c).With(new() { ["id"] = c.Id })));
            },
            // The groups (Table_AllGroup) and the contacts (Table_MyContact) the user writes in
            // most, most messages first: id and count.
            ["GetFrequentlyUsedGroupStatJson"] = (state, session, body) =>
            {
                var used = state.Messages.Where(m => m.UserId == session.UserId && InChat(state, session.UserId, m.RoomId)).GroupBy(m => m.RoomId)
                    .OrderByDescending(x => x.Count()).Select(x => new Dictionary<string, object> { ["id"] = x.Key, ["count"] = x.Count() }).ToList();
                return new Dictionary<string, object>
                {
                    ["Table_AllGroup"] = used.Where(x => state.Groups.Any(g => g.Id == (long)x["id"])).ToList(),
                    ["Table_MyContact"] = used.Where(x => state.Contacts.Any(c => c.Id == (long)x["id"])).ToList(),
                };
            },

            // contact_target: the user (user_id) of another company, a connected contact of the
            // host, whose company is invited to the conference (conference_id).
            ["CreateConferenceInvitationJson"] = (state, session, body) =>
            {
                var target = body?["contact_target"];
                var conference = HostedConference(state, session, (long?)target?["conference_id"] ?? 0);
                var other = state.FindUser((long?)target?["user_id"] ?? 0);
                if (conference == null) return Success(false, "No Privileges");
                if (other == null || other.ExternalUser || other.CompanyCode == session.CompanyCode
                    || !ContactsOf(state, session.UserId).Any(c => !c.Disconnected && (c.OwnerId == other.Id || c.ContactUserId == other.Id)))
                    return Success(false, "User Not Found");
                var invitations = state.ConferenceInvitations.Where(i => i.ConferenceId == conference.Id).ToList();
                var domains = state.Groups.Where(g => g.ConferenceId == conference.Id).Select(g => g.CompanyCode)
                    .Concat(invitations.Select(i => state.FindUser(i.InviteeId).CompanyCode)).Distinct().ToList();
                if (domains.Contains(other.CompanyCode)) return Success(false, "Invitation Exists");
                if (domains.Count >= MaxConferenceDomains) return Success(false, "Max Domains");
                var invitation = new Invitation { Id = state.NewId(), ConferenceId = conference.Id, InviterId = session.UserId, InviteeId = other.Id, CreateDatetime = DateTime.UtcNow };
                state.ConferenceInvitations.Add(invitation);
                var answer = Success(true);
                answer["id"] = invitation.Id;
                return answer;
            },
            ["DeleteConferenceInvitationJson"] = (state, session, body) => OnInvitations(state.ConferenceInvitations, body,
                i => i.InviterId == session.UserId || HostedConference(state, session, i.ConferenceId) != null, i => state.ConferenceInvitations.Remove(i)),
            // {"conference_id", "rep_user_id"}: the host sends a company out of the conference; its
            // group stays, as a group of its own.
            ["DismissConferenceJson"] = (state, session, body) =>
            {
                var conference = HostedConference(state, session, (long?)body?["conference_id"] ?? 0);
                var g = conference == null ? null : state.Groups.FirstOrDefault(x => x.ConferenceId == conference.Id && x.OwnerId == ((long?)body?["rep_user_id"] ?? 0));
                if (g == null || g.OwnerId == conference.HostUserId) return Success(false, "No Privileges");
                g.ConferenceId = 0;
                return Success(true);
            },
            // {"conference_id"}: a company's representative takes the company out of the conference.
            ["QuitConferenceJson"] = (state, session, body) =>
            {
                var conferenceId = (long?)body?["conference_id"] ?? 0;
                var g = state.Groups.FirstOrDefault(x => x.ConferenceId == conferenceId && x.OwnerId == session.UserId);
                if (g == null || state.Conferences.First(c => c.Id == conferenceId).HostUserId == session.UserId) return Success(false, "No Privileges");
                g.ConferenceId = 0;
                return Success(true);
            },
            // {"conference_id"}: the host ends the conference; each company keeps its group.
            ["DisbandConferenceJson"] = (state, session, body) =>
            {
                var conference = HostedConference(state, session, (long?)body?["conference_id"] ?? 0);
                if (conference == null) return Success(false, "No Privileges");
                state.Groups.Where(g => g.ConferenceId == conference.Id).ToList().ForEach(g => g.ConferenceId = 0);
                state.ConferenceInvitations.RemoveAll(i => i.ConferenceId == conference.Id);
                state.Conferences.Remove(conference);
                return Success(true);
            },
            ["RenameConferenceJson"] = (state, session, body) =>
            {
                var conference = HostedConference(state, session, (long?)body?["conference_id"] ?? 0);
                var name = Str(body?["conference_name"])?.Trim();
                if (conference == null) return Success(false, "No Privileges");
                if (string.IsNullOrEmpty(name)) return Success(false, "Name Required");
                conference.Name = name;
                return Success(true);
            },
            ["UpdateConferenceDescJson"] = (state, session, body) =>
            {
                var conference = HostedConference(state, session, (long?)body?["conference_id"] ?? 0);
                if (conference == null) return Success(false, "No Privileges");
                conference.Description = Str(body["conference_desc"]) ?? "";
                return Success(true);
            },
            ["UnsetConferenceIconJson"] = (state, session, body) =>
            {
                var conference = HostedConference(state, session, (long?)body?["conference_id"] ?? 0);
                if (conference == null) return Success(false, "No Privileges");
                conference.IconFilename = "";
                return Success(true);
            },
        };

        // The multipart icon uploads (header DP-Token, the picture as files[0]), by path, with the
        // field that names the group or conference.
        public static readonly Dictionary<string, string> IconUploads = new()
        {
            ["/wcf_filefolder/svc/post/SetChatGroupIconJson"] = "folder_id",
            ["/wcf_filefolder/svc/post/SetConferenceIconJson"] = "conference_id",
        };

        // Answers {"Result": {"success", "error", "ret_val": {"physical_filename"}}}: the icon's new
        // file name, which the group or conference then carries.
        public static async Task<IResult> IconUpload(HttpContext ctx, ServerState state)
        {
            var session = state.LiveSession(ctx.Request.Headers["DP-Token"].ToString());
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            var field = IconUploads[ctx.Request.Path.Value];
            var upload = form?.Files.FirstOrDefault();
            state.Log(ctx.Request.Path.Value.Split('/').Last(), $"{field}={form?[field]} bytes={upload?.Length}");
            Dictionary<string, object> Answer(Dictionary<string, object> result) => new() { ["Result"] = result };
            if (session == null || !session.DeviceAuthorized) return Results.Json(new Dictionary<string, object> { ["Result"] = SessionExpired() });
            if (upload == null) return Results.Json(Answer(Success(false, "File Required")));
            using var buffer = new MemoryStream();
            await upload.CopyToAsync(buffer);
            var id = Long(form[field]);
            var name = $"{Guid.NewGuid():N}{Path.GetExtension(upload.FileName)}";
            lock (state.Lock)
            {
                if (field == "folder_id")
                {
                    var g = state.Groups.FirstOrDefault(x => x.Id == id);
                    if (g == null || !state.ManagesGroup(g, session.UserId)) return Results.Json(Answer(Success(false, "No Privileges")));
                    g.IconFilename = name;
                    state.IconBytes[$"group/{id}/{name}"] = buffer.ToArray();
                }
                else
                {
                    var conference = HostedConference(state, session, id);
                    if (conference == null) return Results.Json(Answer(Success(false, "No Privileges")));
                    conference.IconFilename = name;
                    state.IconBytes[$"conference/{id}/{name}"] = buffer.ToArray();
                }
                var answer = Success(true);
                answer["ret_val"] = new Dictionary<string, object> { ["physical_filename"] = name };
                return Results.Json(Answer(answer));
            }
        }

        // A user's icon by the user's id; a group's or conference's by its file name alone, for the app puts
        // an owner's id in the address and each uploaded icon has a name of its own. No bytes: 404.
        public static IResult Icon(ServerState state, string kind, long id, string name)
        {
            lock (state.Lock)
            {
                var bytes = kind == "user" ? (state.UserIcons.TryGetValue(id, out var icon) && icon.Name == name ? icon.Bytes : null)
                    : kind == "group" ? state.IconBytes.FirstOrDefault(i => i.Key.EndsWith("/" + name)).Value : null;
                return bytes == null ? Results.NotFound() : Results.File(bytes, "image/" + Path.GetExtension(name).TrimStart('.').ToLowerInvariant());
            }
        }

        // What a group's member row (GetChatGroupMembersDsJson) tells of the member's rights in it.
        static Dictionary<string, object> GroupMemberFields(ServerState state, long groupId, long userId)
        {
            var g = state.Groups.FirstOrDefault(x => x.Id == groupId);
            return g == null ? new() : new() { ["is_admin"] = state.SettingOf(g.Id).AdminIds.Contains(userId), ["write_privs"] = state.MayWrite(g, userId) };
        }

        // What GetChatGroupSettingsJson tells about a group's own settings and the user's rights in it.
        static Dictionary<string, object> GroupSettingFields(ServerState state, long me, Dictionary<string, object> row)
        {
            var g = state.Groups.FirstOrDefault(x => x.Id == Convert.ToInt64(row["folder_id"]));
            if (g == null) return new();
            var setting = state.SettingOf(g.Id);
            return new()
            {
                ["is_admin"] = setting.AdminIds.Contains(me),
                ["admin_privs"] = setting.AdminIds.Contains(me),
                ["is_write_permitted"] = state.MayWrite(g, me),
                ["hide_past_messages"] = setting.HidePastMessages,
                ["write_policy_level"] = setting.WritePolicyLevel,
            };
        }

        static Group ManagedGroup(ServerState state, Session session, JsonNode body) =>
            state.Groups.FirstOrDefault(g => g.Id == ((long?)body?["folder_id"] ?? 0) && state.ManagesGroup(g, session.UserId));

        static object OnManagedGroup(ServerState state, Session session, JsonNode body, Action<Group> act)
        {
            var g = ManagedGroup(state, session, body);
            if (g == null) return Success(false, "No Privileges");
            act(g);
            return Success(true);
        }

        // The conference, when the user hosts it.
        static Conference HostedConference(ServerState state, Session session, long id) =>
            state.Conferences.FirstOrDefault(c => c.Id == id && c.HostUserId == session.UserId);
    }
}
