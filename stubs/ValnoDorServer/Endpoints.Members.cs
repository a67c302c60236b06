// Stand-in for the ValnoDor server: the members of a group, a contact or a conference.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static readonly Dictionary<string, Handler> MemberHandlers = new()
        {
            // {"folder_id": N} (or p1): a group's members but its owner (the app shows the owner on its own),
            // or a contact's other user; only for a user in its chat.
            ["GetChatGroupMembersDsJson"] = (state, session, body) =>
            {
                var id = long.TryParse(Arg(body, 1), out var v) ? v : (long?)body?["folder_id"] ?? 0;
                if (!InChat(state, session.UserId, id)) return Table([]);
                var ids = state.Groups.FirstOrDefault(g => g.Id == id) is { } group ? group.MemberIds.Where(m => m != group.OwnerId)
                    : state.Contacts.Where(c => c.Id == id).Select(c => c.OwnerId == session.UserId ? c.ContactUserId : c.OwnerId);
                return Table(ids.Select(state.FindUser).Where(u => u != null).Select(u => MemberRow(state, u).With(GroupMemberFields(state, id, u.Id))));
            },
            // {"conference_id": N}: for each company's group of the conference, its members but the
            // owner, each with the owner (the company's representative) and the company.
            ["GetConferenceMembersJson"] = (state, session, body) =>
            {
                var conferenceId = (long?)body?["conference_id"] ?? 0;
                var groups = state.Groups.Where(g => conferenceId != 0 && g.ConferenceId == conferenceId).ToList();
                if (!groups.Any(g => g.MemberIds.Contains(session.UserId))) return Table([]);
                return Table(groups.SelectMany(g =>
                {
                    var rep = state.FindUser(g.OwnerId);
                    var company = state.FindCompany(g.CompanyCode);
                    var members = g.MemberIds.Where(m => m != g.OwnerId).Select(state.FindUser).Where(u => u != null).ToList();
                    // A company whose group has only its owner still gives one row, with no member (user_id 0).
                    var rows = members.Count > 0 ? members.Select(u => MemberRow(state, u)).ToList()
                        : new List<Dictionary<string, object>> { new() { ["user_id"] = 0L, ["username"] = "", ["email"] = "", ["icon_filename"] = "", ["is_admin"] = false } };
                    return rows.Select(r => r.With(new()
                    {
                        ["conference_id"] = conferenceId, ["folder_id"] = g.Id, ["system_group_code"] = g.CompanyCode,
                        ["conference_host_user_id"] = state.Conferences.First(c => c.Id == conferenceId).HostUserId, ["folder_icon_filename"] = g.IconFilename,
                        ["company_id"] = company.Id, ["company_name"] = company.Name,
                        ["folder_owner_user_id"] = rep.Id, ["folder_owner_username"] = rep.UserName,
                        ["folder_owner_email"] = rep.Email, ["folder_owner_icon_filename"] = rep.IconFilename,
                    }));
                }));
            },
        };

        static Dictionary<string, object> MemberRow(ServerState state, User u) => new()
        {
            ["user_id"] = u.Id,
            ["company_id"] = state.FindCompany(u.CompanyCode)?.Id ?? 0,
            ["username"] = u.UserName,
            ["email"] = u.Email,
            ["icon_filename"] = u.IconFilename,
            ["is_admin"] = false,
            ["external_user"] = u.ExternalUser,
        };
    }
}
