// Stand-in for the ValnoDor server: the statistics of a user, a company, a group (or a conference's
// group) or the whole host, computed from the stored messages, files and users. Periodic: the six
// months up to the date's month; else the seven days up to the date, and totals up to it.
// Each chart is a set of named series of (label, value); a message counts as a minute of use.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static readonly Dictionary<string, Handler> StatisticsHandlers = new()
        {
            ["GetUserStatisticsJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                var id = (long?)body?["s_user_id"] ?? 0;
                var user = state.Users.FirstOrDefault(u => u.Id == (id == 0 ? me.Id : id) && u.CompanyCode == me.CompanyCode);
                if (user == null) return Success(false, "User Not Found");
                if (user != me && !me.TeamOwner && !me.TeamAdmin && !me.AllowAdminCpUser) return Success(false, "No Admin Privileges");
                return Statistics(state, session, body, new[] { user }, state.Groups.Where(g => g.MemberIds.Contains(user.Id)));
            },
            ["GetDomainStatisticsJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!me.TeamOwner && !me.TeamAdmin) return Success(false, "No Admin Privileges");
                return Statistics(state, session, body, state.Users.Where(u => u.CompanyCode == me.CompanyCode), state.Groups.Where(g => g.CompanyCode == me.CompanyCode));
            },
            ["GetGroupStatisticsJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                var group = state.Groups.FirstOrDefault(g => g.Id == ((long?)body?["group_id"] ?? 0));
                if (group == null || !(group.MemberIds.Contains(me.Id) || group.CompanyCode == me.CompanyCode && (me.TeamOwner || me.TeamAdmin)))
                    return Success(false, "Group Not Found");
                // A conference's chat is all its companies' groups together.
                var groups = group.ConferenceId == 0 ? new List<Group> { group } : state.Groups.Where(g => g.ConferenceId == group.ConferenceId).ToList();
                return Statistics(state, session, body, state.Users.Where(u => groups.Any(g => g.MemberIds.Contains(u.Id))), groups, ofGroups: true);
            },
            ["GetChatPointStatisticsJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!me.TeamOwner) return Success(false, "No Admin Privileges");
                var answer = (Dictionary<string, object>)Statistics(state, session, body, state.Users, state.Groups);
                if ((bool)answer["success"])
                    answer["domains"] = state.Companies.Select(c => new Dictionary<string, string>
                    {
                        ["company_id"] = c.Id.ToString(), ["company_name"] = c.Name, ["code"] = c.Code, ["plan_code"] = c.Plan, ["is_trial"] = "false",
                        ["is_active"] = (c.LicenceExpiry.Date >= DateTime.Today).ToString().ToLower(),
                        ["registration_date"] = Iso(state.ProfileOf(c).RegistrationDate), ["expiry_date"] = Iso(c.LicenceExpiry),
                        ["internal_user_count"] = state.Users.Count(u => u.CompanyCode == c.Code && !u.ExternalUser).ToString(),
                        ["internal_user_quota"] = ServerState.UserLimits(c.Plan).Internal.ToString(), ["external_user_quota"] = ServerState.UserLimits(c.Plan).External.ToString(),
                        ["disk_storage_quota"] = ((int)c.DiskQuotaMb).ToString(), ["extension_user_monitoring"] = "false",
                        ["public_user_registration_opened"] = (!string.IsNullOrEmpty(c.PublicRegistrationKey)).ToString().ToLower(),
                        ["upload_filesize_limit"] = c.UploadFilesizeLimit.ToString(), ["download_usage_limit"] = "0",
                    }).ToList();
                return answer;
            },
        };

        /// <summary>ofGroups: what happened in the groups (a group's statistics); else what the users did.</summary>
        static object Statistics(ServerState state, Session session, JsonNode body, IEnumerable<User> users, IEnumerable<Group> groups, bool ofGroups = false)
        {
            // Statistics come with the Pro plan and above.
            if (ServerState.PlanLevel(state.FindCompany(session.CompanyCode).Plan) < 1) return Success(false, "Upgrade Required");
            var periodic = (bool?)body?["periodicity"] ?? false;
            var date = DateTime.TryParse(Str(body?["stat_date"]), null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var d) ? d.Date : DateTime.UtcNow.Date;
            var end = date.AddDays(1);

            var u = users.ToList();
            var g = groups.ToList();
            var ids = u.Select(x => x.Id).ToHashSet();
            var rooms = g.Select(x => x.Id).ToHashSet();
            var messages = state.Messages.Where(m => m.Time < end && (ofGroups ? rooms.Contains(m.RoomId) : ids.Contains(m.UserId))).ToList();
            var files = state.Files.Where(f => f.UploadDatetime < end && (ofGroups ? rooms.Contains(RootOf(state, f.FolderId)) : ids.Contains(f.UploaderId))).ToList();

            // The periods: six months, or seven days.
            var periods = periodic
                ? Enumerable.Range(0, 6).Select(i => new DateTime(date.Year, date.Month, 1).AddMonths(i - 5)).Select(s => (Label: s.ToString("yyyy-MM"), Start: s, End: s.AddMonths(1))).ToList()
                : Enumerable.Range(0, 7).Select(i => date.AddDays(i - 6)).Select(s => (Label: s.ToString("MM-dd"), Start: s, End: s.AddDays(1))).ToList();
            var windowStart = periods[0].Start;
            List<object> Per<T>(IEnumerable<T> items, Func<T, DateTime> time, Func<IEnumerable<T>, double> value) =>
                periods.Select(p => Pair(p.Label, value(items.Where(x => time(x) >= p.Start && time(x) < p.End)))).ToList();
            List<object> By<T>(IEnumerable<T> items, Func<T, string> label, Func<IEnumerable<T>, double> value) =>
                items.GroupBy(label).Select(x => (x.Key, V: value(x))).OrderByDescending(x => x.V).Take(10).Select(x => Pair(x.Key, x.V)).ToList();
            string Name(long userId) => state.FindUser(userId)?.UserName ?? userId.ToString();
            string Room(long roomId) => state.Groups.FirstOrDefault(x => x.Id == roomId)?.Name
                ?? state.Contacts.Where(c => c.Id == roomId).Select(c => Name(ids.Contains(c.OwnerId) ? c.ContactUserId : c.OwnerId)).FirstOrDefault() ?? roomId.ToString();
            double Mb(IEnumerable<FileItem> x) => Math.Round(x.Sum(f => f.Size) / 1048576.0, 2);
            string Type(FileItem f) => Path.GetExtension(f.Name).TrimStart('.').ToLowerInvariant() is var e && e != "" ? e : "-";
            var inWindow = messages.Where(m => m.Time >= windowStart).ToList();
            var companies = state.Companies.Where(c => u.Any(x => x.CompanyCode == c.Code)).ToList();

            var stat = new Dictionary<string, object>
            {
                ["UAM"] = One(Per(messages, m => m.Time, x => x.Count())),
                ["TOD"] = One(new[] { 0, 6, 12, 18 }.Select(h => Pair($"{h:00}-{h + 6:00}", inWindow.Count(m => m.Time.Hour >= h && m.Time.Hour < h + 6))).ToList()),
                ["UT"] = One(new (string, Func<User, bool>)[] { ("Owner", x => x.TeamOwner), ("Admin", x => x.TeamAdmin), ("Member", x => !x.TeamOwner && !x.TeamAdmin && !x.ExternalUser), ("External", x => x.ExternalUser) }
                    .Select(t => Pair(t.Item1, u.Count(t.Item2))).ToList()),
                ["USR"] = new Dictionary<string, object> { ["user_count"] = periodic ? periods.Select(p => Pair(p.Label, u.Count)).ToList() : By(u, x => x.CompanyCode, x => x.Count()) },
                ["GI"] = new Dictionary<string, object>
                {
                    ["user_file_count"] = periodic ? Per(files, f => f.UploadDatetime, x => x.Count()) : By(files, f => Name(f.UploaderId), x => x.Count()),
                    ["user_file_size_sum"] = periodic ? Per(files, f => f.UploadDatetime, Mb) : By(files, f => Name(f.UploaderId), Mb),
                },
                ["GRP"] = new Dictionary<string, object>
                {
                    ["group_member_count"] = g.Select(x => Pair(x.Name, x.MemberIds.Count)).ToList(),
                    ["group_recycle_bin_file_count"] = g.Select(x => Pair(x.Name, files.Count(f => f.Removed && RootOf(state, f.FolderId) == x.Id))).ToList(),
                },
                ["DT"] = new Dictionary<string, object> { ["Upload"] = Per(files, f => f.UploadDatetime, Mb) },
                ["S"] = One(new List<object> { Pair("Users", u.Count), Pair("Groups", g.Count), Pair("Files", files.Count), Pair("Messages", messages.Count) }),
                ["ST"] = new Dictionary<string, object> { ["file"] = By(files, Type, x => x.Count()) },
                ["SK"] = One(new List<object>()),
                ["FC"] = One(By(inWindow.Where(m => !rooms.Contains(m.RoomId) && state.Contacts.Any(c => c.Id == m.RoomId)), m => Room(m.RoomId), x => x.Count())),
                ["TPC"] = One(By(inWindow.Where(m => rooms.Contains(m.RoomId)), m => Room(m.RoomId), x => x.Count())),
                ["TDL"] = One(By(files.Where(f => rooms.Contains(RootOf(state, f.FolderId))), f => Name(f.UploaderId), x => x.Count())),
                ["TSH"] = new Dictionary<string, object> { ["file"] = By(files.Where(f => rooms.Contains(RootOf(state, f.FolderId))), Type, x => x.Count()) },
                ["DP"] = new Dictionary<string, object>
                {
                    ["Overview"] = By(companies, c => c.Plan, x => x.Count()),
                    ["F"] = periodic ? periods.Select(p => Pair(p.Label, companies.Count(c => c.Plan == "F"))).ToList() : By(companies.Where(c => c.Plan == "F"), c => c.Code, x => x.Count()),
                },
                ["DQ"] = new Dictionary<string, object>
                {
                    ["internal_user"] = By(u.Where(x => !x.ExternalUser), x => x.CompanyCode, x => x.Count()),
                    ["disk_storage"] = By(files, f => state.FindUser(f.UploaderId)?.CompanyCode ?? "-", Mb),
                },
            };
            var answer = Success(true);
            answer["stat"] = stat;
            return answer;
        }

        static object Pair(string label, double value) => new Dictionary<string, object> { ["Key"] = label, ["Value"] = value };

        static Dictionary<string, object> One(List<object> series) => new() { [""] = series };
    }
}
