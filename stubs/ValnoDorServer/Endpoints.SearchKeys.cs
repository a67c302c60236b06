// Stand-in for the ValnoDor server: the company's search keys and the keywords matrix (the values
// of a key group's keys for the documents of a group, folders or files), its updates and undos.
using System.Globalization;
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static readonly Dictionary<string, Handler> SearchKeyHandlers = new()
        {
            // p1 is a JSON string of key conditions: p1 ["1"], p2 ["1"] with the lists of values (every
            // key carries its list here: the matrix and the document keys edit list keys from it),
            // p3 ["1"] with the groups that have no keys (as one row with a null id).
            // Answer: Table[0] maps each group's name to its keys' rows, groups and keys in seq order.
            ["GetSearchKeysDsJson"] = (state, session, body) =>
            {
                var conditions = JsonNode.Parse(Arg(body, 1) ?? "{}");
                var withEmptyGroups = Str(conditions?["p3"]?[0]) == "1";
                var groups = new Dictionary<string, object>();
                foreach (var g in state.SearchKeyGroups.Where(g => g.CompanyCode == session.CompanyCode).OrderBy(g => g.Seq))
                {
                    var keys = KeysOf(state, g.Id).Select(k => SearchKeyRow(state, k)).ToList();
                    if (keys.Count == 0 && withEmptyGroups) keys.Add(new() { ["id"] = null });
                    if (keys.Count > 0) groups[g.Name] = keys.Select(k => k.With(new() { ["id1"] = g.Id, ["seq1"] = g.Seq, ["searchkey_group"] = g.Name })).ToList();
                }
                return Table([groups]);
            },
            // p1 the criteria: group_ids, folder_ids, file_ids, search_key_group_ids. The documents are
            // the group's, narrowed to those in the folders or among the files when given. Answer: one
            // row for the key group with its files, each with its values for the group's keys, and a
            // Matrix_Pass that the updates of this matrix give back.
            ["GetSearchKeywordsMatrixJson"] = (state, session, body) =>
            {
                var criteria = (body as JsonObject)?["p1"] as JsonObject;
                List<long> ids(string name) => criteria?[name] is JsonArray a ? a.Select(x => (long)x).ToList() : new();
                var (groupIds, folderIds, fileIds) = (ids("group_ids"), ids("folder_ids"), ids("file_ids"));
                var keyGroup = state.SearchKeyGroups.FirstOrDefault(g => g.CompanyCode == session.CompanyCode && ids("search_key_group_ids").Contains(g.Id));
                if (keyGroup == null) return Table([]);
                var files = state.Files.Where(f => !f.Removed && Reachable(state, session.UserId, f.FolderId))
                    .Where(f => groupIds.Count == 0 || groupIds.Contains(RootOf(state, f.FolderId)))
                    .Where(f => folderIds.Count + fileIds.Count == 0 || fileIds.Contains(f.Id) || Chain(state, f.FolderId).Any(folderIds.Contains))
                    .OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();
                var pass = Guid.NewGuid().ToString("N");
                state.MatrixPasses[pass] = new MatrixPass(session.UserId, files.Select(f => f.Id).ToHashSet(), state.SearchKeyChanges.Count);
                var keys = KeysOf(state, keyGroup.Id).ToList();
                var rows = files.Select(f =>
                {
                    var root = RootOf(state, f.FolderId);
                    return FileRow(state, session.UserId, f).With(new()
                    {
                        ["group_id"] = root,
                        ["group_name"] = FolderName(state, session.UserId, root),
                        ["is_write_permitted"] = !state.FindUser(session.UserId).ExternalUser,
                        ["search_keys"] = keys.Select(k => SearchKeyRow(state, k).With(RelationFields(state, session.UserId, k, state.SearchValue(f.Id, k.Id)))).ToList(),
                    });
                }).ToList();
                var answer = Table([new Dictionary<string, object> { ["id"] = keyGroup.Id, ["search_key_group"] = keyGroup.Name, ["seq"] = keyGroup.Seq, ["files"] = rows }]);
                ((Dictionary<string, object>)answer)["Matrix_Pass"] = pass;
                return answer;
            },
            // p1 the values [{file_id, search_key_id, search_value}], p2 the matrix's pass. All or none
            // are saved: each must be a document of that matrix, a key of the company, a value the key
            // takes, and a cell no one has changed through another pass since the matrix was read.
            ["UpdateSearchKeywordsMatrixJson"] = (state, session, body) =>
            {
                var elements = (body as JsonObject)?["p1"] as JsonArray;
                var passKey = Arg(body, 2) ?? "";
                if (elements == null || elements.Count == 0) return Success(false, "Nothing To Save");
                if (!state.MatrixPasses.TryGetValue(passKey, out var pass) || pass.UserId != session.UserId) return Success(false, "Invalid Matrix Pass");
                var changes = new List<(long File, SearchKeyDef Key, string Value)>();
                foreach (var e in elements)
                {
                    var fileId = (long?)e?["file_id"] ?? 0;
                    var key = state.SearchKeys.FirstOrDefault(k => k.Id == ((long?)e?["search_key_id"] ?? 0) && k.CompanyCode == session.CompanyCode);
                    var value = (Str(e?["search_value"]) ?? "").Trim();
                    if (!pass.FileIds.Contains(fileId) || LiveFile(state, session.UserId, fileId) == null) return Success(false, "File Not Found");
                    if (key == null) return Success(false, "Search Key Not Found");
                    if (ValueError(state, session.UserId, key, value) is { } error) return Success(false, $"{error}: {key.Key}");
                    if (state.SearchKeyChanges.Any(c => c.Seq > pass.LogSeq && c.FileId == fileId && c.SearchKeyId == key.Id && c.Pass != passKey))
                        return Success(false, $"Changed Since: {key.Key}");
                    changes.Add((fileId, key, value));
                }
                foreach (var (file, key, value) in changes) state.SetSearchValue(session.UserId, file, key.Id, value, passKey);
                return Success(true);
            },
        };

        static IEnumerable<SearchKeyDef> KeysOf(ServerState state, long groupId) => state.SearchKeys.Where(k => k.GroupId == groupId).OrderBy(k => k.Seq);

        // A key's fields as the app's SearchKey reads them.
        static Dictionary<string, object> SearchKeyRow(ServerState state, SearchKeyDef k) => new()
        {
            ["id"] = k.Id,
            ["company_id"] = state.FindCompany(k.CompanyCode).Id,
            ["search_key_groupid"] = k.GroupId,
            ["seq"] = k.Seq,
            ["search_key"] = k.Key,
            ["value_type"] = k.ValueType,
            ["data_type"] = k.DataType,
            ["field_name"] = k.FieldName,
            ["field_length"] = k.FieldLength,
            ["is_multiline"] = k.IsMultiline,
            ["format"] = k.Format,
            ["search_key_lov"] = k.Lov.OrderBy(l => l.Seq).Select(l => new Dictionary<string, object> { ["id"] = l.Id, ["keyvalue"] = l.KeyValue }).ToList(),
        };

        // A value with the document it names (for a relation key whose value is a file the user can read).
        static Dictionary<string, object> RelationFields(ServerState state, long me, SearchKeyDef k, string value)
        {
            var file = k.ValueType == SearchKeyDef.ValueTypeRelation && long.TryParse(value, out var id) ? LiveFile(state, me, id) : null;
            return new()
            {
                ["search_value"] = value,
                ["r_filename"] = file?.Name ?? "",
                ["r_filetype"] = file == null ? "" : Path.GetExtension(file.Name).TrimStart('.').ToLowerInvariant(),
                ["r_physical_filename"] = file?.Name ?? "",
                ["r_folder_id"] = file?.FolderId ?? 0,
            };
        }

        // Why a key cannot take a value ("" clears it): too long, not a number or date, not in its list, not a readable document.
        static string ValueError(ServerState state, long me, SearchKeyDef k, string value)
        {
            if (value == "") return null;
            if (value.Length > k.FieldLength) return "Value Too Long";
            return k.ValueType switch
            {
                SearchKeyDef.ValueTypeCombo when !k.Lov.Any(l => l.KeyValue == value) => "Value Not In List",
                SearchKeyDef.ValueTypeRelation when !long.TryParse(value, out var id) || LiveFile(state, me, id) == null => "Document Not Found",
                SearchKeyDef.ValueTypeBasic when k.DataType == SearchKeyDef.DataTypeNumeric && !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) => "Not A Number",
                SearchKeyDef.ValueTypeBasic when k.DataType == SearchKeyDef.DataTypeDate && !DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out _) => "Not A Date",
                _ => null,
            };
        }
    }
}
