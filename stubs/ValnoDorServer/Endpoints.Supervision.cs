// Stand-in for the ValnoDor server: what an administrator sees of a user (the user's groups and
// direct contacts) and the groups the administrator supervises (reads as a member would), which
// comes with the user-monitoring extension of the Pro plan and above.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public partial class ServerState
    {
        // (administrator, group) pairs: who supervises which group.
        public HashSet<(long UserId, long GroupId)> Supervision { get; } = new();
    }

    public static partial class Endpoints
    {
        // The user the administrator asks about: one of the company that the administrator may administer.
        static User AdminTarget(ServerState state, Session session, JsonNode body)
        {
            var me = state.FindUser(session.UserId);
            return AdministersUsers(me) ? AdministeredUser(state, me, (long?)body?["admin_target_user_id"] ?? 0) : null;
        }

        static readonly Dictionary<string, Handler> SupervisionHandlers = new()
        {
            ["GetUserChatGroupsForAdminJson"] = (state, session, body) =>
            {
                var user = AdminTarget(state, session, body);
                if (user == null) return Refuse("-900", "No Admin Privileges");
                return Table(state.Groups.Where(g => g.MemberIds.Contains(user.Id) || g.OwnerId == user.Id)
                    .Select(g => GroupRow(state, user.Id, g).With(new() { ["is_supervisor"] = state.Supervision.Contains((session.UserId, g.Id)) })));
            },
            ["GetUserDirectContactsForAdminJson"] = (state, session, body) =>
            {
                var user = AdminTarget(state, session, body);
                if (user == null) return Refuse("-900", "No Admin Privileges");
                var monitoring = ServerState.PlanLevel(state.FindCompany(session.CompanyCode).Plan) >= 1;
                return new Dictionary<string, object>
                {
                    ["Table"] = ContactsOf(state, user.Id).Select(c => (object)ContactRow(state, user.Id, c)).ToList(),
                    // The administrator's own contact with the user, which the administrator's chat opens.
                    ["Table_Me"] = ContactsOf(state, session.UserId).Where(c => c.OwnerId == user.Id || c.ContactUserId == user.Id)
                        .Select(c => (object)ContactRow(state, session.UserId, c)).ToList(),
                    ["extensions"] = new List<object> { new Dictionary<string, object> { ["user_monitoring"] = monitoring } },
                };
            },
            // folder_ids, supervise_privs: the caller starts or stops supervising those groups.
            ["SetChatGroupSupervisorForAdminJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!AdministersUsers(me)) return Refuse("-900", "No Admin Privileges");
                if (ServerState.PlanLevel(state.FindCompany(session.CompanyCode).Plan) < 1) return Refuse("-800", "Upgrade Required");
                var on = (bool?)body?["supervise_privs"] ?? false;
                foreach (var id in FolderIds(body))
                {
                    var group = state.Groups.FirstOrDefault(g => g.Id == id && g.CompanyCode == me.CompanyCode);
                    if (group == null) continue;
                    if (on) state.Supervision.Add((me.Id, id)); else state.Supervision.Remove((me.Id, id));
                }
                return Success(true);
            },
        };
    }
}
