// Stand-in for the ValnoDor server: the rows of the main tabs (recent chats, groups, contacts and
// invitations), built from the state for the user who asks.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static string Iso(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

        static string Str(JsonNode node) => node is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

        static Dictionary<string, object> With(this Dictionary<string, object> row, Dictionary<string, object> more)
        {
            foreach (var (key, value) in more) row[key] = value;
            return row;
        }

        static IEnumerable<Contact> ContactsOf(ServerState state, long me) => state.Contacts.Where(c => c.OwnerId == me || c.ContactUserId == me);

        // A group or contact whose chat the user is in.
        static bool InChat(ServerState state, long me, long id) =>
            state.Groups.Any(g => g.Id == id && g.MemberIds.Contains(me)) || ContactsOf(state, me).Any(c => c.Id == id);

        // A row of the group lists (the app's ChatGroup): a group, the group by which a company
        // takes part in a conference, or a contact. folder_user_id and folder_username are the owner's.
        static Dictionary<string, object> FolderRow(ServerState state, long me, long id, string name, string desc, string icon, long ownerId) => new()
        {
            ["folder_id"] = id,
            ["folder_name"] = name,
            ["folder_desc"] = desc,
            ["folder_icon_filename"] = icon,
            ["folder_user_id"] = ownerId,
            ["folder_username"] = state.FindUser(ownerId).UserName,
            ["notification_allowed"] = state.NotificationAllowed(me, id),
            ["unread_num"] = state.Unread(me, id),
        };

        static Dictionary<string, object> GroupRow(ServerState state, long me, Group g)
        {
            var row = FolderRow(state, me, g.Id, g.Name, g.Description, g.IconFilename, g.OwnerId);
            var conference = state.Conferences.FirstOrDefault(c => c.Id == g.ConferenceId);
            if (conference == null) return row.With(new() { ["target_type"] = "" });
            return row.With(ConferenceFields(state, conference)).With(new()
            {
                ["target_type"] = "conference",
                ["target_contact_id"] = conference.Id,
                ["target_contact_status"] = "Connected",
            });
        }

        // A contact, as the group of its chat, named after the other user.
        static Dictionary<string, object> ContactRow(ServerState state, long me, Contact c)
        {
            var other = state.FindUser(c.OwnerId == me ? c.ContactUserId : c.OwnerId);
            var row = FolderRow(state, me, c.Id, other.UserName, "", "", c.OwnerId).With(ContactFields(state, other));
            row["target_contact_status"] = c.Disconnected ? "Disconnected" : "Connected";
            return row;
        }

        // The fields by which the app knows the other user of a contact (its ContactTarget).
        static Dictionary<string, object> ContactFields(ServerState state, User other)
        {
            var company = state.FindCompany(other.CompanyCode);
            return new()
            {
                ["target_type"] = "contact_in",
                ["target_contact_id"] = other.Id,
                ["target_contact_status"] = "Connected",
                ["contact_user_id"] = other.Id,
                ["contact_company_id"] = company.Id,
                ["contact_login_name"] = other.LoginName,
                ["contact_user_name"] = other.UserName,
                ["contact_email"] = other.Email,
                ["contact_domain"] = other.CompanyCode,
                ["contact_company_name"] = company.Name,
                ["contact_icon_filename"] = other.IconFilename,
                ["contact_is_external_user"] = other.ExternalUser,
                ["contact_user_status"] = other.UserStatus,
            };
        }

        // A conference; domain_count is the number of companies taking part.
        static Dictionary<string, object> ConferenceFields(ServerState state, Conference c) => new()
        {
            ["conference_user_id"] = c.HostUserId,
            ["conference_name"] = c.Name,
            ["conference_description"] = c.Description,
            ["conference_icon_filename"] = c.IconFilename,
            ["domain_count"] = state.Groups.Count(g => g.ConferenceId == c.Id),
        };

        // An invitation with both of its users, inviter_* and invitee_*.
        static Dictionary<string, object> InvitationRow(ServerState state, Invitation i)
        {
            var row = new Dictionary<string, object>
            {
                ["id"] = i.Id,
                ["conference_id"] = i.ConferenceId,
                ["status"] = i.Status,
                ["create_datetime"] = Iso(i.CreateDatetime),
            };
            foreach (var (role, id) in new[] { ("inviter", i.InviterId), ("invitee", i.InviteeId) })
            {
                var u = state.FindUser(id);
                row[role + "_user_id"] = u.Id;
                row[role + "_user_name"] = u.UserName;
                row[role + "_login_name"] = u.LoginName;
                row[role + "_email"] = u.Email;
                row[role + "_icon_filename"] = u.IconFilename;
                row[role + "_domain"] = u.CompanyCode;
                row[role + "_company_name"] = state.FindCompany(u.CompanyCode).Name;
            }
            return row;
        }

        // Applies act to the invitations named by the body's invitation_ids, which must all be in
        // list and allowed; otherwise nothing changes.
        static object OnInvitations(List<Invitation> list, JsonNode body, Func<Invitation, bool> allowed, Action<Invitation> act)
        {
            var ids = body?["invitation_ids"]?.AsArray().Select(n => (long)n).Distinct().ToList() ?? new();
            var found = list.Where(i => ids.Contains(i.Id) && allowed(i)).ToList();
            if (ids.Count == 0 || found.Count != ids.Count) return Success(false, "Invitation Not Found");
            found.ForEach(act);
            return Success(true);
        }

        // The chats the user reads, latest first, each with its last message and the user's unread
        // count: those of the user's groups and contacts, of the conferences the groups take part
        // in, and of the files in the groups. file_id is the chat's room id.
        static IEnumerable<object> RecentRows(ServerState state, long me)
        {
            var rows = new List<Dictionary<string, object>>();
            void Add(Dictionary<string, object> row, long room, string filetype, long folderId, long folderUserId, string physicalFilename)
            {
                var last = state.Messages.Where(m => m.RoomId == room).MaxBy(m => (m.Time, m.Id));
                if (last == null) return;
                rows.Add(row.With(new()
                {
                    ["file_id"] = room,
                    ["filetype"] = filetype,
                    ["folder_id"] = folderId,
                    ["folder_user_id"] = folderUserId,
                    ["physical_filename"] = physicalFilename,
                    ["unread_num"] = state.Unread(me, room),
                    ["comment"] = last.MarkDeleted ? "(Remove)" : last.Text, // as the chat shows a removed message
                    ["comment_user_id"] = last.UserId,
                    ["comment_username"] = state.FindUser(last.UserId).UserName,
                    ["comment_add_time"] = Iso(last.Time),
                }));
            }

            foreach (var g in state.Groups.Where(g => g.MemberIds.Contains(me)))
            {
                Add(GroupRow(state, me, g), g.Id, "#chat#", g.Id, g.OwnerId, g.IconFilename);
                var conference = state.Conferences.FirstOrDefault(c => c.Id == g.ConferenceId);
                if (conference != null) Add(GroupRow(state, me, g), conference.Id, "#conf.chat#", g.Id, g.OwnerId, conference.IconFilename);
                foreach (var f in state.Files.Where(f => !f.Removed && RootOf(state, f.FolderId) == g.Id))
                    Add(new() { ["filename"] = f.Name, ["folder_name"] = g.Name, ["target_type"] = "" },
                        f.Id, Path.GetExtension(f.Name).TrimStart('.').ToLowerInvariant(), f.FolderId, g.OwnerId, f.Name);
            }
            foreach (var c in ContactsOf(state, me))
            {
                var row = ContactRow(state, me, c);
                Add(row, c.Id, "#chat#", c.Id, c.OwnerId, (string)row["contact_icon_filename"]);
            }
            return rows.OrderByDescending(r => (string)r["comment_add_time"]);
        }
    }
}
