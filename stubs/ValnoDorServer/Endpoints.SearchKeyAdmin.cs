// Stand-in for the ValnoDor server: the administration of the company's search keys (the owner, or
// one whose role allows it): key groups, keys and their lists of values. Error codes as the app
// reads them: -900 no privileges, -200 a group name in use, -201 a key name in use, -210 a key in
// use by documents (not deleted unless forced; its type not changed).
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static bool AdministersSearchKeys(User me) => me.TeamOwner || me.AllowAdminCpSearchKey;

        static long NextSearchKeyId(ServerState state) =>
            state.SearchKeyGroups.Select(g => g.Id).Concat(state.SearchKeys.Select(k => k.Id)).Concat(state.SearchKeys.SelectMany(k => k.Lov).Select(l => l.Id)).DefaultIfEmpty(8000).Max() + 1;

        static bool KeyInUse(ServerState state, SearchKeyDef key) => state.SearchKeyValues.Any(v => v.SearchKeyId == key.Id && v.Value != "");

        // A number as the app sends it (50 or 50.0).
        static int? Int(JsonNode node) => node is JsonValue v && v.TryGetValue<double>(out var d) ? (int)d : null;

        static void SetKeyFields(SearchKeyDef key, JsonNode rec)
        {
            key.Key = Str(rec?["searchkey"])?.Trim() ?? "";
            key.GroupId = (long?)Int(rec?["search_key_groupid"]) ?? key.GroupId;
            key.ValueType = Int(rec?["value_type"]) ?? 0;
            key.DataType = Int(rec?["data_type"]) ?? 0;
            key.FieldName = Str(rec?["field_name"]) ?? "";
            key.FieldLength = Int(rec?["field_length"]) ?? 50;
            key.IsMultiline = (bool?)rec?["is_multiline"] ?? false;
            key.Format = Str(rec?["format"]) ?? "";
        }

        // The list of values as sent ([{id, keyvalue}], new entries with id 0 or less), in order; deleted ids dropped.
        static void SetLov(ServerState state, SearchKeyDef key, JsonNode lov, JsonNode deleted)
        {
            var gone = deleted is JsonArray d ? d.Select(x => (long)x).ToHashSet() : new HashSet<long>();
            key.Lov.RemoveAll(l => gone.Contains(l.Id));
            var seq = 0;
            foreach (var item in lov as JsonArray ?? new JsonArray())
            {
                var id = (long?)item?["id"] ?? 0;
                var entry = key.Lov.FirstOrDefault(l => l.Id == id && id > 0);
                if (entry == null) key.Lov.Add(entry = new SearchKeyLov { Id = NextSearchKeyId(state) });
                entry.KeyValue = Str(item?["keyvalue"]) ?? "";
                entry.Seq = ++seq;
            }
        }

        // A moved group or key goes before the first sibling at the place the app sends (its seq - 1 to
        // move up, + 2 to move down), or last; then the siblings are numbered 1, 2, … again.
        static void Place<T>(IEnumerable<T> siblings, T item, int seq, Func<T, int> seqOf, Action<T, int> setSeq)
        {
            var order = siblings.Where(x => !Equals(x, item)).OrderBy(seqOf).ToList();
            var at = order.FindIndex(x => seqOf(x) >= seq);
            order.Insert(at < 0 ? order.Count : at, item);
            for (int i = 0; i < order.Count; i++) setSeq(order[i], i + 1);
        }

        static readonly Dictionary<string, Handler> SearchKeyAdminHandlers = new()
        {
            // p1 the group's name, p2 its place (0: last).
            ["NewDocSearchKeyGroupJson"] = (state, session, body) =>
            {
                if (!AdministersSearchKeys(state.FindUser(session.UserId))) return Refuse("-900", "No Admin Privileges");
                var name = Arg(body, 1)?.Trim() ?? "";
                var groups = state.SearchKeyGroups.Where(g => g.CompanyCode == session.CompanyCode).ToList();
                if (name == "" || groups.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase))) return Refuse("-200", "Search Key Group Exists");
                var seq = int.TryParse(Arg(body, 2), out var s) && s > 0 ? s : groups.Select(g => g.Seq).DefaultIfEmpty(0).Max() + 1;
                var group = new SearchKeyGroupRow { Id = NextSearchKeyId(state), CompanyCode = session.CompanyCode, Name = name, Seq = seq };
                state.SearchKeyGroups.Add(group);
                return Success(true).With(new() { ["ret_val"] = group.Id });
            },
            // p1 id, p2 name, p3 place.
            ["UpdSearchKeyGroupJson"] = (state, session, body) =>
            {
                if (!AdministersSearchKeys(state.FindUser(session.UserId))) return Refuse("-900", "No Admin Privileges");
                var group = state.SearchKeyGroups.FirstOrDefault(g => g.Id == Long(Arg(body, 1)) && g.CompanyCode == session.CompanyCode);
                var name = Arg(body, 2)?.Trim() ?? "";
                if (group == null) return Refuse("-1", "Search Key Group Not Found");
                if (name == "" || state.SearchKeyGroups.Any(g => g != group && g.CompanyCode == session.CompanyCode && string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
                    return Refuse("-200", "Search Key Group Exists");
                group.Name = name;
                if (int.TryParse(Arg(body, 3), out var seq))
                    Place(state.SearchKeyGroups.Where(g => g.CompanyCode == session.CompanyCode), group, seq, g => g.Seq, (g, s) => g.Seq = s);
                return Success(true);
            },
            // p1 id: the group goes with its keys and their values.
            ["RemoveSearchKeyGroupJson"] = (state, session, body) =>
            {
                if (!AdministersSearchKeys(state.FindUser(session.UserId))) return Refuse("-900", "No Admin Privileges");
                var group = state.SearchKeyGroups.FirstOrDefault(g => g.Id == Long(Arg(body, 1)) && g.CompanyCode == session.CompanyCode);
                if (group == null) return Refuse("-1", "Search Key Group Not Found");
                var keys = state.SearchKeys.Where(k => k.GroupId == group.Id).Select(k => k.Id).ToHashSet();
                state.SearchKeyValues.RemoveAll(v => keys.Contains(v.SearchKeyId));
                state.SearchKeys.RemoveAll(k => keys.Contains(k.Id));
                state.SearchKeyGroups.Remove(group);
                return Success(true);
            },
            // p1 the key, p2 its list of values.
            ["NewSearchKeyJson"] = (state, session, body) =>
            {
                if (!AdministersSearchKeys(state.FindUser(session.UserId))) return Refuse("-900", "No Admin Privileges");
                var key = new SearchKeyDef { CompanyCode = session.CompanyCode };
                SetKeyFields(key, body?["p1"]);
                if (!state.SearchKeyGroups.Any(g => g.Id == key.GroupId && g.CompanyCode == session.CompanyCode)) return Refuse("-1", "Search Key Group Not Found");
                if (key.Key == "" || state.SearchKeys.Any(k => k.CompanyCode == session.CompanyCode && string.Equals(k.Key, key.Key, StringComparison.OrdinalIgnoreCase)))
                    return Refuse("-201", "Search Key Exists");
                key.Id = NextSearchKeyId(state);
                key.Seq = KeysOf(state, key.GroupId).Select(k => k.Seq).DefaultIfEmpty(0).Max() + 1;
                state.SearchKeys.Add(key);
                SetLov(state, key, body?["p2"], null);
                return Success(true).With(new() { ["ret_val"] = key.Id });
            },
            // p1 id, p2 the key, p3 its list of values, p4 the ids of the values deleted from it.
            ["UpdateSearchKeyJson"] = (state, session, body) =>
            {
                if (!AdministersSearchKeys(state.FindUser(session.UserId))) return Refuse("-900", "No Admin Privileges");
                var key = state.SearchKeys.FirstOrDefault(k => k.Id == Long(Arg(body, 1)) && k.CompanyCode == session.CompanyCode);
                if (key == null) return Refuse("-1", "Search Key Not Found");
                var changed = new SearchKeyDef { GroupId = key.GroupId };
                SetKeyFields(changed, body?["p2"]);
                if (changed.Key == "" || state.SearchKeys.Any(k => k != key && k.CompanyCode == session.CompanyCode && string.Equals(k.Key, changed.Key, StringComparison.OrdinalIgnoreCase)))
                    return Refuse("-201", "Search Key Exists");
                if (KeyInUse(state, key) && (changed.ValueType != key.ValueType || changed.DataType != key.DataType)) return Refuse("-210", "Search Key In Use");
                var seq = Int(body?["p2"]?["seq"]) ?? key.Seq;
                SetKeyFields(key, body?["p2"]);
                Place(KeysOf(state, key.GroupId), key, seq, k => k.Seq, (k, s) => k.Seq = s);
                if (body?["p3"] != null) SetLov(state, key, body["p3"], body?["p4"]);
                return Success(true);
            },
            // p1 the group's id, p2 the key's, p3 delete even when documents have values for it.
            ["DeleteSearchKeyJson"] = (state, session, body) =>
            {
                if (!AdministersSearchKeys(state.FindUser(session.UserId))) return Refuse("-900", "No Admin Privileges");
                var key = state.SearchKeys.FirstOrDefault(k => k.Id == Long(Arg(body, 2)) && k.CompanyCode == session.CompanyCode);
                if (key == null) return Refuse("-1", "Search Key Not Found");
                if (KeyInUse(state, key) && Arg(body, 3) != "true") return Refuse("-210", "Search Key In Use");
                state.SearchKeyValues.RemoveAll(v => v.SearchKeyId == key.Id);
                state.SearchKeys.Remove(key);
                return Success(true);
            },
        };
    }
}
