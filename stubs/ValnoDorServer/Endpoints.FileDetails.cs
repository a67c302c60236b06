// Stand-in for the ValnoDor server: a group's recycle bin (what is in it, recover, and through the
// file endpoints delete for good), a document's archived versions, its search-key values, its
// statistics, and a photo's analysis (its colours and classes computed from its bytes) and text.
using System.Globalization;
using System.Text.Json.Nodes;
using SkiaSharp;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static readonly Dictionary<string, Handler> FileDetailHandlers = new()
        {
            // p1 comma-joined parent folder ids, p2 mode: every folder below them, also those in the
            // recycle bin. Answer: a list of {folder_id}.
            ["GetAllFoldersByParentFolderIdListJson"] = (state, session, body) =>
            {
                var parents = Ids(Arg(body, 1)).Where(id => InChat(state, session.UserId, RootOf(state, id))).ToList();
                return state.Folders.Where(f => Chain(state, ParentOf(f)).Any(parents.Contains))
                    .Select(f => new Dictionary<string, object> { ["folder_id"] = f.Id }).ToList();
            },
            // p1 folder ids, p2 sort, p3 ascending, p4 at most so many rows: the folders and files
            // put in the recycle bin from these folders.
            ["GetRecycleFoldersJson"] = (state, session, body) =>
            {
                var ids = ArgIds(body, 1).Where(id => InChat(state, session.UserId, RootOf(state, id))).ToHashSet();
                var folders = state.Folders.Where(f => f.Removed && ids.Contains(ParentOf(f)));
                return Table(Sort(folders, Long(Arg(body, 2)), Arg(body, 3) != "false", f => f.Name, f => 0, f => 0).Take(Math.Max((int)Long(Arg(body, 4)), 0))
                    .Select(f => FolderRow(state, session.UserId, f)));
            },
            ["GetRecycleFilesJson"] = (state, session, body) =>
            {
                var ids = ArgIds(body, 1).Where(id => InChat(state, session.UserId, RootOf(state, id))).ToHashSet();
                var files = state.Files.Where(f => f.Removed && ids.Contains(f.FolderId));
                return Table(Sort(files, Long(Arg(body, 2)), Arg(body, 3) != "false", f => f.Name, f => f.Size, f => f.UploadDatetime.Ticks).Take(Math.Max((int)Long(Arg(body, 4)), 0))
                    .Select(f => FileRow(state, session.UserId, f)));
            },
            // p1 ids: back from the recycle bin, with the folders above them that are in it too
            // (an item is recovered into its place, which must be open again).
            ["RecoverFolderJson"] = (state, session, body) =>
                OnItems(ArgIds(body, 1).Select(id => state.Folders.FirstOrDefault(f => f.Id == id && InChat(state, session.UserId, f.GroupId))), f => Recover(state, f.Id)),
            ["RecoverFileJson"] = (state, session, body) =>
                OnItems(ArgIds(body, 1).Select(id => state.Files.FirstOrDefault(f => f.Id == id && InChat(state, session.UserId, RootOf(state, f.FolderId)))), f =>
                {
                    f.Removed = false;
                    Recover(state, f.FolderId);
                }),

            // p1 the file: its archived versions, newest first.
            ["GetArchFilesDsJson"] = (state, session, body) =>
            {
                var file = LiveFile(state, session.UserId, Long(Arg(body, 1)));
                if (file == null) return Table([]);
                return Table(state.FileVersions.Where(v => v.FileId == file.Id).OrderByDescending(v => v.UploadDatetime).ThenByDescending(v => v.Id)
                    .Select(v => FileRow(state, session.UserId, file).With(new()
                    {
                        ["id"] = v.Id, ["file_id"] = file.Id, ["filename"] = v.Name, ["filesize"] = v.Size,
                        ["upload_user_id"] = v.UploaderId, ["upload_user_name"] = state.FindUser(v.UploaderId)?.UserName ?? "", ["upload_datetime"] = Iso(v.UploadDatetime),
                    })));
            },
            // p1 the file, p2 the version: the version becomes the file's content, and the content it
            // replaces is kept as a version in its place.
            ["RestoreArchFileJson"] = (state, session, body) =>
            {
                var file = LiveFile(state, session.UserId, Long(Arg(body, 1)));
                var version = state.FileVersions.FirstOrDefault(v => v.FileId == file?.Id && v.Id == Long(Arg(body, 2)));
                if (version == null) return Success(false, "Version Not Found");
                state.FileVersions.Remove(version);
                Archive(state, file);
                (file.Name, file.Size, file.UploaderId, file.UploadDatetime) = (version.Name, version.Size, version.UploaderId, version.UploadDatetime);
                state.FileBytes[file.Id] = version.Bytes;
                return Success(true);
            },
            ["RemoveArchFileJson"] = (state, session, body) =>
            {
                var file = LiveFile(state, session.UserId, Long(Arg(body, 1)));
                var removed = state.FileVersions.RemoveAll(v => v.FileId == file?.Id && v.Id == Long(Arg(body, 2)));
                return removed > 0 ? Success(true) : Success(false, "Version Not Found");
            },

            // p1 file ids: for each file and each of the company's keys, the file's value ("" for none),
            // with the document a relation key names.
            ["GetSearchKeyIndexDsJson"] = (state, session, body) =>
            {
                var me = session.UserId;
                var keys = state.SearchKeys.Where(k => k.CompanyCode == session.CompanyCode).ToList();
                return Table(ArgIds(body, 1).Select(id => LiveFile(state, me, id)).Where(f => f != null)
                    .SelectMany(f => keys.Select(k => RelationFields(state, me, k, state.SearchValue(f.Id, k.Id)).With(new()
                    {
                        ["file_id"] = f.Id, ["search_keyid"] = k.Id, ["r_folder_user_id"] = OwnerOf(state, RootOf(state, f.FolderId)),
                    }))));
            },
            // p1 file ids, p2 the values [{search_keyid, search_value}], the same for every file. All or
            // none are saved: each a key of the company and a value that key takes.
            ["UpdSearchKeyIndexJson"] = (state, session, body) =>
            {
                var files = ArgIds(body, 1).Select(id => LiveFile(state, session.UserId, id)).ToList();
                var values = (body as JsonObject)?["p2"] as JsonArray ?? new JsonArray();
                if (files.Count == 0 || files.Contains(null)) return Success(false, "File Not Found");
                var changes = new List<(SearchKeyDef Key, string Value)>();
                foreach (var v in values)
                {
                    var key = state.SearchKeys.FirstOrDefault(k => k.Id == ((long?)v?["search_keyid"] ?? 0) && k.CompanyCode == session.CompanyCode);
                    var value = (v?["search_value"]?.ToString() ?? "").Trim();
                    if (key == null) return Success(false, "Search Key Not Found");
                    if (ValueError(state, session.UserId, key, value) is { } error) return Success(false, $"{error}: {key.Key}");
                    changes.Add((key, value));
                }
                foreach (var f in files)
                    foreach (var (key, value) in changes) state.SetSearchValue(session.UserId, f.Id, key.Id, value, "");
                return Success(true);
            },

            // {file_id, stat_date}: per user, the downloads of the document and the times a search
            // found it since stat_date (Table_DS).
            ["GetDocumentStatisticsJson"] = (state, session, body) =>
            {
                var file = LiveFile(state, session.UserId, (long?)body?["file_id"] ?? 0);
                var since = DateTime.TryParse(Str(body?["stat_date"]), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : DateTime.MinValue;
                var downloads = state.Downloads.Where(x => x.FileId == file?.Id && x.Time >= since).ToList();
                var hits = state.SearchHits.Where(x => x.FileId == file?.Id && x.Time >= since).ToList();
                var rows = downloads.Select(x => x.UserId).Concat(hits.Select(x => x.UserId)).Distinct().Select(user => (object)new Dictionary<string, object>
                {
                    ["user_id"] = user,
                    ["download_count"] = downloads.Count(x => x.UserId == user),
                    ["last_download_datetime"] = downloads.Where(x => x.UserId == user).Select(x => Iso(x.Time)).DefaultIfEmpty("").Max(),
                    ["search_hit_count"] = hits.Count(x => x.UserId == user),
                });
                return new Dictionary<string, object> { ["Table_DS"] = rows.ToList() };
            },

            // {file_ids}: the first photo's classes (bright or dark, colourful) and colours, each with
            // its share of the picture in percent, and its text. An Enterprise-plan feature.
            ["AnalyzePhotoJson"] = (state, session, body) =>
            {
                if (state.FindCompany(session.CompanyCode).Plan != "E") return Success(false, "Upgrade Required");
                var file = (body?["file_ids"] as JsonArray ?? new JsonArray()).Select(x => LiveFile(state, session.UserId, (long)x)).FirstOrDefault();
                if (file == null) return Success(false, "File Not Found");
                using var codec = SKCodec.Create(new SKMemoryStream(Bytes(state, file)));
                using var bitmap = codec == null ? null : SKBitmap.Decode(codec);
                if (bitmap == null) return Success(false, "Not A Photo");
                var answer = Table(AnalyzeColours(file.Id, bitmap));
                ((Dictionary<string, object>)answer)["text"] = state.PhotoTexts.GetValueOrDefault(file.Id, "");
                return answer;
            },
            ["SetImageTextJson"] = (state, session, body) =>
            {
                if (state.FindCompany(session.CompanyCode).Plan != "E") return Success(false, "Upgrade Required");
                var file = LiveFile(state, session.UserId, (long?)body?["file_id"] ?? 0);
                if (file == null) return Success(false, "File Not Found");
                state.PhotoTexts[file.Id] = Str(body["text"]) ?? "";
                return Success(true);
            },
        };

        // A file in the recycle bin (or in a folder there) of a group or contact the user is in: it can still be read.
        static FileItem BinFile(ServerState state, long me, long id) =>
            state.Files.FirstOrDefault(f => f.Id == id && InChat(state, me, RootOf(state, f.FolderId)) && (f.Removed || !Reachable(state, me, f.FolderId)));

        // Takes a removed folder and the removed folders above it out of the recycle bin.
        static void Recover(ServerState state, long folderId)
        {
            foreach (var id in Chain(state, folderId))
                if (state.Folders.FirstOrDefault(f => f.Id == id) is { } folder) folder.Removed = false;
        }

        // Keeps a file's content and upload as a version.
        static void Archive(ServerState state, FileItem file) => state.FileVersions.Add(new FileVersion
        {
            Id = state.NewId(), FileId = file.Id, Name = file.Name, Size = file.Size,
            UploaderId = file.UploaderId, UploadDatetime = file.UploadDatetime, Bytes = Bytes(state, file),
        });

        // An upload onto a file of the same name under version control replaces its content and
        // keeps the old one as a version; the file kept, or null for a new file.
        static FileItem ArchiveUpload(ServerState state, long me, long folder, string name, byte[] bytes)
        {
            var file = state.Files.FirstOrDefault(f => !f.Removed && f.ArchOn && f.FolderId == folder && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (file == null) return null;
            Archive(state, file);
            (file.Size, file.UploaderId, file.UploadDatetime) = (bytes.Length, me, DateTime.UtcNow);
            state.FileBytes[file.Id] = bytes;
            return file;
        }

        static readonly (string Name, string Hex)[] PhotoColours =
        {
            ("red", "#E53935"), ("orange", "#FB8C00"), ("yellow", "#FDD835"), ("green", "#43A047"), ("cyan", "#00ACC1"), ("blue", "#1E88E5"),
            ("purple", "#8E24AA"), ("pink", "#D81B60"), ("brown", "#6D4C41"), ("white", "#FFFFFF"), ("gray", "#9E9E9E"), ("black", "#212121"),
        };

        // The picture's pixels (sampled on a grid of at most about 200 x 200) sorted into named
        // colours by hue, saturation and brightness; each colour and class as a row with its share.
        static IEnumerable<object> AnalyzeColours(long fileId, SKBitmap bitmap)
        {
            int step = Math.Max(1, Math.Max(bitmap.Width, bitmap.Height) / 200);
            var counts = new Dictionary<string, int>();
            int total = 0, bright = 0, colourful = 0;
            for (int y = 0; y < bitmap.Height; y += step)
                for (int x = 0; x < bitmap.Width; x += step)
                {
                    bitmap.GetPixel(x, y).ToHsv(out var h, out var s, out var v);
                    string name = v < 20 ? "black" : s < 15 ? (v > 85 ? "white" : "gray")
                        : h < 15 || h >= 345 ? "red" : h < 45 ? (v < 60 ? "brown" : "orange") : h < 70 ? "yellow" : h < 165 ? "green"
                        : h < 200 ? "cyan" : h < 260 ? "blue" : h < 300 ? "purple" : "pink";
                    counts[name] = counts.GetValueOrDefault(name) + 1;
                    total++;
                    if (v >= 50) bright++;
                    if (s >= 25 && v >= 20) colourful++;
                }
            decimal Rate(int n) => Math.Round(n * 100m / total, 1);
            var classes = new[] { ("bright", bright), ("dark", total - bright), ("colourful", colourful) }
                .Where(c => c.Item2 > 0).OrderByDescending(c => c.Item2)
                .Select(c => new Dictionary<string, object> { ["file_id"] = fileId, ["class_type"] = "class", ["class_name"] = c.Item1, ["rate"] = Rate(c.Item2) });
            var colours = PhotoColours.Where(c => counts.ContainsKey(c.Name) && Rate(counts[c.Name]) >= 1).OrderByDescending(c => counts[c.Name])
                .Select(c => new Dictionary<string, object> { ["file_id"] = fileId, ["class_type"] = "color", ["class_name"] = c.Name, ["rate"] = Rate(counts[c.Name]), ["color"] = c.Hex });
            return classes.Concat(colours);
        }
    }
}
