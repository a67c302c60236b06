// Stand-in for the ValnoDor server: the group workspace. A group's (or contact's) id is the id of
// its root folder; its folders and files, notes, share links, the recycle bin, and the bytes of
// the files through /dpmobile/upload.aspx and /dpmobile/download.aspx.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        // Each screen's endpoint table (a static field named *Handlers in any part of this class) joins the
        // session table; a static constructor runs after every field initializer.
        static Endpoints()
        {
            foreach (var field in typeof(Endpoints).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                if (field.FieldType == typeof(Dictionary<string, Handler>) && field.Name.EndsWith("Handlers"))
                    foreach (var (name, handler) in (Dictionary<string, Handler>)field.GetValue(null)) Handlers[name] = handler;
        }

        static readonly Dictionary<string, Handler> FileHandlers = new()
        {
            // p1 parent folder id, p2 sort (2 name, 0 size, 4 date), p3 ascending, p4 comma-joined ids (instead of the parent), p5 page, p6 rows a page.
            ["GetFolderDsJson"] = (state, session, body) =>
            {
                var ids = Ids(Arg(body, 4));
                var folders = state.Folders.Where(f => ids.Count > 0 ? ids.Contains(f.Id) : ParentOf(f) == Long(Arg(body, 1)))
                    .Where(f => Reachable(state, session.UserId, f.Id));
                return Table(Page(Sort(folders, Long(Arg(body, 2)), Arg(body, 3) != "false", f => f.Name, f => 0, f => 0), Arg(body, 5), Arg(body, 6))
                    .Select(f => FolderRow(state, session.UserId, f)));
            },
            // p1 folder id, p2 sort, p3 ascending, p4 0, p5 comma-joined ids (instead of the folder), p6 page, p7 rows a page.
            ["GetFileDsJson"] = (state, session, body) =>
            {
                var ids = Ids(Arg(body, 5));
                var files = state.Files.Where(f => !f.Removed && (ids.Count > 0 ? ids.Contains(f.Id) : f.FolderId == Long(Arg(body, 1))))
                    .Where(f => Reachable(state, session.UserId, f.FolderId));
                return Table(Page(Sort(files, Long(Arg(body, 2)), Arg(body, 3) != "false", f => f.Name, f => f.Size, f => f.UploadDatetime.Ticks), Arg(body, 6), Arg(body, 7))
                    .Select(f => FileRow(state, session.UserId, f)));
            },
            // p1 folder id: the folder, then each parent up to the group's root (whose parent is 0).
            ["GetAllAncestorFoldersByFolderIdJson"] = (state, session, body) =>
            {
                var id = Long(Arg(body, 1));
                if (!Reachable(state, session.UserId, id)) return Table([]);
                return Table(Chain(state, id).Select(x => new Dictionary<string, object>
                {
                    ["id"] = x,
                    ["folder_name"] = FolderName(state, session.UserId, x),
                    ["parent_folderId"] = ParentId(state, x),
                    ["parent_folder_id"] = ParentId(state, x),
                }));
            },
            ["CreateChatGroupSubFolderJson"] = (state, session, body) =>
            {
                var parent = (long?)body?["parent_folder_id"] ?? 0;
                var name = Str(body?["folder_name"])?.Trim();
                var error = !Reachable(state, session.UserId, parent) ? "Folder Not Found" : NameError(state, parent, name, isFolder: true);
                if (error != null) return Success(false, error);
                var folder = new Folder { Id = state.NewId(), GroupId = RootOf(state, parent), ParentId = parent == RootOf(state, parent) ? 0 : parent, Name = name };
                state.Folders.Add(folder);
                return Success(true).With(new() { ["id"] = folder.Id });
            },
            // p1 new name, p2 the parent folder, p3 the folder.
            ["RenameFolderJson"] = (state, session, body) =>
            {
                var folder = state.Folders.FirstOrDefault(f => f.Id == Long(Arg(body, 3)) && Reachable(state, session.UserId, f.Id));
                var name = Arg(body, 1)?.Trim();
                var error = folder == null ? "Folder Not Found" : name == folder.Name ? null : NameError(state, ParentOf(folder), name, isFolder: true);
                if (error != null) return Success(false, error);
                folder.Name = name;
                return Success(true);
            },
            ["RenameFileJson"] = (state, session, body) =>
            {
                var file = LiveFile(state, session.UserId, Long(Arg(body, 3)));
                var name = Arg(body, 1)?.Trim();
                var error = file == null ? "File Not Found" : name == file.Name ? null : NameError(state, file.FolderId, name, isFolder: false);
                if (error != null) return Success(false, error);
                file.Name = name;
                return Success(true);
            },
            // p1 file ids, p2 folder ids, p3 the folder to move them into (not into a moved folder itself).
            ["MoveFolderAndFileJson"] = (state, session, body) =>
            {
                var me = session.UserId;
                var target = Long(Arg(body, 3));
                var files = ArgIds(body, 1).Select(id => LiveFile(state, me, id)).ToList();
                var folders = ArgIds(body, 2).Select(id => state.Folders.FirstOrDefault(f => f.Id == id && Reachable(state, me, id))).ToList();
                if (files.Count + folders.Count == 0 || files.Contains(null) || folders.Contains(null)) return Success(false, "Item Not Found");
                if (!Reachable(state, me, target) || folders.Any(f => Chain(state, target).Contains(f.Id))) return Success(false, "Invalid Target");
                var clash = files.Where(f => f.FolderId != target).Select(f => NameError(state, target, f.Name, false))
                    .Concat(folders.Where(f => ParentOf(f) != target).Select(f => NameError(state, target, f.Name, true))).FirstOrDefault(e => e != null);
                if (clash != null) return Success(false, clash);
                files.ForEach(f => f.FolderId = target);
                foreach (var f in folders)
                {
                    var root = RootOf(state, target);
                    f.ParentId = target == root ? 0 : target;
                    foreach (var d in state.Folders.Where(d => Chain(state, d.Id).Contains(f.Id))) d.GroupId = root;
                }
                return Success(true);
            },
            // p1 file id, p2 name, p3 target folder, p4 the session token of another signed-in
            // account that can read the file (forwarding between accounts), or "". A name taken
            // in the target gets a " (2)" suffix; -402 when the company's disk quota is full.
            ["CopyFileJson"] = (state, session, body) =>
            {
                var token = Arg(body, 4);
                var from = string.IsNullOrEmpty(token) ? session : state.LiveSession(token);
                var file = from == null ? null : LiveFile(state, from.UserId, Long(Arg(body, 1)));
                var target = Long(Arg(body, 3));
                if (file == null) return Success(false, "File Not Found");
                if (!Reachable(state, session.UserId, target)) return Success(false, "Folder Not Found");
                if (OverQuota(state, session.UserId, file.Size)) return Success(false, "Not Enough Space").With(new() { ["error_code"] = -402 });
                var copy = new FileItem
                {
                    Id = state.NewId(), FolderId = target, Name = FreeName(state, target, string.IsNullOrWhiteSpace(Arg(body, 2)) ? file.Name : Arg(body, 2).Trim()),
                    Size = file.Size, UploaderId = session.UserId, UploadDatetime = DateTime.UtcNow,
                    IsNote = file.IsNote, NoteContent = file.NoteContent, NoteType = file.NoteType, NoteHandwriting = file.NoteHandwriting,
                };
                state.Files.Add(copy);
                state.FileBytes[copy.Id] = Bytes(state, file);
                return Success(true).With(new() { ["id"] = copy.Id });
            },
            ["MarkCopiedToMyStorageJson"] = (state, session, body) => Success(LiveFile(state, session.UserId, Long(Arg(body, 1))) != null),
            // p1 ids: to the recycle bin.
            ["RemoveFolderJson"] = (state, session, body) => OnItems(ArgIds(body, 1).Select(id => state.Folders.FirstOrDefault(f => f.Id == id && Reachable(state, session.UserId, id))), f => f.Removed = true),
            ["RemoveFileJson"] = (state, session, body) => OnItems(ArgIds(body, 1).Select(id => LiveFile(state, session.UserId, id)), f => f.Removed = true),
            // p1 ids, for good: a folder with all in it, or (its owner only) a group with everything in it.
            ["PermanentRemoveFolderJson"] = (state, session, body) =>
            {
                var me = session.UserId;
                var ids = ArgIds(body, 1);
                if (ids.Count == 0 || ids.Any(id => state.Groups.Any(g => g.Id == id) ? state.Groups.First(g => g.Id == id).OwnerId != me
                    : !state.Folders.Any(f => f.Id == id && InChat(state, me, f.GroupId)))) return Success(false, "Folder Not Found");
                foreach (var id in ids)
                {
                    var folders = state.Folders.Where(f => Chain(state, f.Id).Contains(id)).Select(f => f.Id).ToHashSet();
                    folders.Add(id);
                    foreach (var f in state.Files.Where(f => folders.Contains(f.FolderId)).ToList()) DropFile(state, f);
                    state.Folders.RemoveAll(f => folders.Contains(f.Id));
                    if (state.Groups.RemoveAll(g => g.Id == id) > 0)
                    {
                        state.Messages.RemoveAll(m => m.RoomId == id);
                        state.GroupUserSettings.RemoveAll(s => s.GroupId == id);
                    }
                }
                return Success(true);
            },
            ["PermanentRemoveFileJson"] = (state, session, body) =>
                OnItems(ArgIds(body, 1).Select(id => state.Files.FirstOrDefault(f => f.Id == id && InChat(state, session.UserId, RootOf(state, f.FolderId)))), f => DropFile(state, f)),
            // p1 file ids, p2 on or off.
            ["SetArchOnFileJson"] = (state, session, body) =>
                OnItems(ArgIds(body, 1).Select(id => LiveFile(state, session.UserId, id)), f => f.ArchOn = Arg(body, 2) == "true"),
            // p1 id, p2 shared publicly or not, p3 the link's password.
            ["ShareFolderExternalJson"] = (state, session, body) =>
                SetShare(state.Folders.FirstOrDefault(f => f.Id == Long(Arg(body, 1)) && Reachable(state, session.UserId, f.Id))?.Share, body),
            ["ShareFileExternalJson"] = (state, session, body) => SetShare(LiveFile(state, session.UserId, Long(Arg(body, 1)))?.Share, body),
            // p1 id, p2 1 for a folder, 0 for a file: share_tag is the path after the company host.
            ["GetShareLinkJson"] = (state, session, body) =>
            {
                var id = Long(Arg(body, 1));
                var share = Arg(body, 2) == "1" ? state.Folders.FirstOrDefault(f => f.Id == id && Reachable(state, session.UserId, id))?.Share
                    : LiveFile(state, session.UserId, id)?.Share;
                if (share == null) return Table([]);
                share.Tag ??= "/s/" + Guid.NewGuid().ToString("N")[..12];
                return Table([new Dictionary<string, object> { ["id"] = id, ["share_tag"] = share.Tag, ["share_external"] = share.External, ["share_password"] = share.Password }]);
            },

            // Notes: {"note": {folder_id, name, content, type, handwriting}} and the same with id to update (fields left out stay); {"note_id": N}.
            ["CreateChatGroupNoteJson"] = (state, session, body) =>
            {
                var note = body?["note"];
                var folder = (long?)note?["folder_id"] ?? 0;
                var name = Str(note?["name"])?.Trim();
                if (!Reachable(state, session.UserId, folder)) return Success(false, "Folder Not Found");
                if (string.IsNullOrEmpty(name)) return Success(false, "Name Required");
                var file = new FileItem
                {
                    Id = state.NewId(), FolderId = folder, Name = name, UploaderId = session.UserId, UploadDatetime = DateTime.UtcNow,
                    IsNote = true, NoteContent = Str(note["content"]) ?? "", NoteType = Str(note["type"]) ?? "", NoteHandwriting = Str(note["handwriting"]) ?? "",
                };
                file.Size = System.Text.Encoding.UTF8.GetByteCount(file.NoteContent);
                state.Files.Add(file);
                return Success(true).With(new() { ["id"] = file.Id });
            },
            ["UpdateChatGroupNoteJson"] = (state, session, body) =>
            {
                var note = body?["note"];
                var file = LiveFile(state, session.UserId, (long?)note?["id"] ?? 0);
                if (file == null || !file.IsNote) return Success(false, "Note Not Found");
                if (Str(note["name"]) is { } name && !string.IsNullOrWhiteSpace(name)) file.Name = name.Trim();
                if (Str(note["content"]) is { } content) file.NoteContent = content;
                if (Str(note["type"]) is { } type) file.NoteType = type;
                if (Str(note["handwriting"]) is { } handwriting) file.NoteHandwriting = handwriting;
                file.Size = System.Text.Encoding.UTF8.GetByteCount(file.NoteContent);
                file.UploadDatetime = DateTime.UtcNow;
                state.FileBytes.Remove(file.Id);
                return Success(true);
            },
            ["GetChatGroupNoteByIDJson"] = (state, session, body) =>
            {
                var file = LiveFile(state, session.UserId, (long?)body?["note_id"] ?? 0) ?? BinFile(state, session.UserId, (long?)body?["note_id"] ?? 0);
                return Table(file == null || !file.IsNote ? [] : new object[] { FileRow(state, session.UserId, file).With(new()
                {
                    ["name"] = file.Name, ["content"] = file.NoteContent, ["type"] = file.NoteType, ["handwriting"] = file.NoteHandwriting,
                }) });
            },

            // {"folder_ids": [...]}: the user's groups and contacts among them, each a group-list row with the owner and the user's rights.
            ["GetChatGroupSettingsJson"] = (state, session, body) =>
            {
                var me = session.UserId;
                return Table(FolderIds(body).Select(id => state.Groups.FirstOrDefault(g => g.Id == id && g.MemberIds.Contains(me)) is { } g
                        ? GroupRow(state, me, g).With(new() { ["icon_filename"] = g.IconFilename })
                        : MyContact(state, me, id) is { } c ? ContactRow(state, me, c).With(new() { ["icon_filename"] = "" }) : null)
                    .Where(r => r != null).Select(r => r.With(new()
                    {
                        ["user_id"] = r["folder_user_id"], ["is_admin"] = false, ["is_supervisor"] = false,
                        ["is_write_permitted"] = true, ["is_search_permitted"] = true,
                        ["hide_past_messages"] = false, ["admin_privs"] = false, ["write_privs"] = true, ["write_policy_level"] = 0,
                    })).Select(r => r.With(GroupSettingFields(state, me, r))));
            },
            // {"conference_id": N}: the companies taking part (each through its group), for a user taking part.
            ["GetConferenceDomainsAllJson"] = (state, session, body) =>
            {
                var conference = state.Conferences.FirstOrDefault(c => c.Id == ((long?)body?["conference_id"] ?? 0));
                var groups = conference == null ? [] : state.Groups.Where(g => g.ConferenceId == conference.Id).ToList();
                if (!groups.Any(g => g.MemberIds.Contains(session.UserId))) return Table([]);
                return Table(groups.Select(g =>
                {
                    var rep = state.FindUser(g.OwnerId);
                    return new Dictionary<string, object>
                    {
                        ["conference_id"] = conference.Id, ["conference_host_user_id"] = conference.HostUserId,
                        ["company_name"] = state.FindCompany(g.CompanyCode).Name, ["system_group_code"] = g.CompanyCode,
                        ["folder_id"] = g.Id, ["folder_icon_filename"] = g.IconFilename,
                        ["folder_owner_user_id"] = rep.Id, ["folder_owner_username"] = rep.UserName,
                        ["folder_owner_email"] = rep.Email, ["folder_owner_icon_filename"] = rep.IconFilename,
                    };
                }));
            },
            // {"folder_ids": [contact ids]}: disconnect keeps the contact and its files; delete removes it.
            ["DisconnectDirectContactJson"] = (state, session, body) => OnItems(FolderIds(body).Select(id => MyContact(state, session.UserId, id)), c => c.Disconnected = true),
            ["DeleteDirectContactJson"] = (state, session, body) => OnItems(FolderIds(body).Select(id => MyContact(state, session.UserId, id)), c =>
            {
                state.Contacts.Remove(c);
                state.Messages.RemoveAll(m => m.RoomId == c.Id);
            }),
        };

        // POST /dpmobile/upload.aspx: multipart folder_id, file_name and the file as UploadedFile,
        // header DP-Token. Answers {"status":0,"fileid":N}; -405 (with max_file_size_mb) over
        // the company's upload_filesize_limit, -402 over its disk quota, -403 without a live
        // session, -3 for a folder the user cannot reach, -1 without a file.
        public static async Task<IResult> Upload(HttpContext ctx, ServerState state)
        {
            var session = state.LiveSession(ctx.Request.Headers["DP-Token"].ToString());
            if (session == null || !session.DeviceAuthorized) return Results.Json(new { status = -403 });
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            var upload = form?.Files["UploadedFile"];
            state.Log("upload.aspx", $"folder_id={form?["folder_id"]} file_name={form?["file_name"]} bytes={upload?.Length}");
            if (upload == null) return Results.Json(new { status = -1 });
            using var buffer = new MemoryStream();
            await upload.CopyToAsync(buffer);
            var bytes = buffer.ToArray();
            var name = string.IsNullOrWhiteSpace(form["file_name"]) ? upload.FileName : form["file_name"].ToString().Trim();
            lock (state.Lock)
            {
                var folder = Long(form["folder_id"]);
                var limit = state.FindCompany(state.FindUser(session.UserId).CompanyCode).UploadFilesizeLimit;
                if (!Reachable(state, session.UserId, folder)) return Results.Json(new { status = -3 });
                if (bytes.Length > limit * 1048576L) return Results.Json(new { status = -405, max_file_size_mb = limit });
                if (OverQuota(state, session.UserId, bytes.Length)) return Results.Json(new { status = -402 });
                if (ArchiveUpload(state, session.UserId, folder, name, bytes) is { } kept) return Results.Json(new { status = 0, fileid = kept.Id });
                var file = new FileItem { Id = state.NewId(), FolderId = folder, Name = name, Size = bytes.Length, UploaderId = session.UserId, UploadDatetime = DateTime.UtcNow };
                state.Files.Add(file);
                state.FileBytes[file.Id] = bytes;
                return Results.Json(new { status = 0, fileid = file.Id });
            }
        }

        // GET /dpmobile/download.aspx?file_id=N, header DP-Token: the file's bytes; else 404 {"status":-3} (403 {"status":-403} without a live session).
        public static IResult Download(HttpContext ctx, ServerState state)
        {
            var session = state.LiveSession(ctx.Request.Headers["DP-Token"].ToString());
            state.Log("download.aspx", ctx.Request.QueryString.Value);
            if (session == null || !session.DeviceAuthorized) return Results.Json(new { status = -403 }, statusCode: 403);
            lock (state.Lock)
            {
                var file = LiveFile(state, session.UserId, Long(ctx.Request.Query["file_id"])) ?? BinFile(state, session.UserId, Long(ctx.Request.Query["file_id"]));
                if (file == null) return Results.Json(new { status = -3 }, statusCode: 404);
                state.Downloads.Add(new DownloadRecord(file.Id, session.UserId, DateTime.UtcNow));
                return Results.File(Bytes(state, file), "application/octet-stream", file.Name);
            }
        }

        static long Long(string s) => long.TryParse(s, out var v) ? v : 0;

        static List<long> Ids(string csv) => (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Long).ToList();

        // A request field holding a list of ids, e.g. [3001,3002].
        static List<long> ArgIds(JsonNode body, int n) => (body as JsonObject)?["p" + n] is JsonArray a ? a.Select(x => (long)x).ToList() : new();

        static List<long> FolderIds(JsonNode body) => body?["folder_ids"] is JsonArray a ? a.Select(x => (long)x).ToList() : new();

        static IEnumerable<T> Sort<T>(IEnumerable<T> items, long by, bool asc, Func<T, string> name, Func<T, long> size, Func<T, long> time)
        {
            var sorted = by switch
            {
                0 => items.OrderBy(size).ThenBy(name, StringComparer.OrdinalIgnoreCase),
                4 => items.OrderBy(time).ThenBy(name, StringComparer.OrdinalIgnoreCase),
                _ => items.OrderBy(name, StringComparer.OrdinalIgnoreCase),
            };
            return asc ? sorted : sorted.Reverse();
        }

        static IEnumerable<T> Page<T>(IEnumerable<T> items, string page, string count) =>
            Long(count) > 0 ? items.Skip((int)((Math.Max(Long(page), 1) - 1) * Long(count))).Take((int)Long(count)) : items;

        static long ParentOf(Folder f) => f.ParentId == 0 ? f.GroupId : f.ParentId;

        static long ParentId(ServerState state, long id) => state.Folders.FirstOrDefault(f => f.Id == id) is { } f ? ParentOf(f) : 0;

        // The group or contact a folder id (a group's or contact's own id, or a folder's) belongs to; 0 if none.
        static long RootOf(ServerState state, long id) =>
            state.Groups.Any(g => g.Id == id) || state.Contacts.Any(c => c.Id == id) ? id : state.Folders.FirstOrDefault(f => f.Id == id)?.GroupId ?? 0;

        // The folder and its parents up to the root, nearest first.
        static List<long> Chain(ServerState state, long id)
        {
            var chain = new List<long>();
            for (var x = id; x != 0 && !chain.Contains(x); x = ParentId(state, x)) chain.Add(x);
            return chain;
        }

        // A folder the user may open: in one of the user's groups or contacts, and neither it nor a parent in the recycle bin.
        static bool Reachable(ServerState state, long me, long id)
        {
            var root = RootOf(state, id);
            return root != 0 && InChat(state, me, root) && Chain(state, id).All(x => state.Folders.FirstOrDefault(f => f.Id == x)?.Removed != true);
        }

        static FileItem LiveFile(ServerState state, long me, long id) =>
            state.Files.FirstOrDefault(f => f.Id == id && !f.Removed && Reachable(state, me, f.FolderId));

        static long OwnerOf(ServerState state, long root) =>
            state.Groups.FirstOrDefault(g => g.Id == root)?.OwnerId ?? state.Contacts.FirstOrDefault(c => c.Id == root)?.OwnerId ?? 0;

        // A root is named after its group, or for a contact after the other user.
        static string FolderName(ServerState state, long me, long id)
        {
            if (state.Folders.FirstOrDefault(f => f.Id == id) is { } f) return f.Name;
            if (state.Groups.FirstOrDefault(g => g.Id == id) is { } g) return g.Name;
            var c = state.Contacts.FirstOrDefault(c => c.Id == id);
            return c == null ? "" : state.FindUser(c.OwnerId == me ? c.ContactUserId : c.OwnerId).UserName;
        }

        static string FolderPath(ServerState state, long me, long id) =>
            "/" + string.Join("/", Chain(state, id).AsEnumerable().Reverse().Select(x => FolderName(state, me, x)));

        // Why a name cannot be given in a folder: empty, or taken by a live folder or file there of the same kind.
        static string NameError(ServerState state, long parent, string name, bool isFolder)
        {
            if (string.IsNullOrWhiteSpace(name)) return "Name Required";
            var taken = isFolder ? state.Folders.Any(f => !f.Removed && ParentOf(f) == parent && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                : state.Files.Any(f => !f.Removed && f.FolderId == parent && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            return taken ? "Name Exists" : null;
        }

        static string FreeName(ServerState state, long folder, string name)
        {
            var candidate = name;
            for (var n = 2; NameError(state, folder, candidate, false) != null; n++)
                candidate = Path.GetFileNameWithoutExtension(name) + $" ({n})" + Path.GetExtension(name);
            return candidate;
        }

        // The bytes a user's company has in files, with the new ones, against its disk quota.
        static bool OverQuota(ServerState state, long me, long more)
        {
            var company = state.FindCompany(state.FindUser(me).CompanyCode);
            var users = state.Users.Where(u => u.CompanyCode == company.Code).Select(u => u.Id).ToHashSet();
            return state.Files.Where(f => users.Contains(f.UploaderId)).Sum(f => f.Size) + more > company.DiskQuotaMb * 1048576;
        }

        static byte[] Bytes(ServerState state, FileItem f)
        {
            if (state.FileBytes.TryGetValue(f.Id, out var bytes)) return bytes;
            if (f.IsNote) return System.Text.Encoding.UTF8.GetBytes(f.NoteContent);
            bytes = new byte[f.Size];
            for (var i = 0; i < bytes.Length; i++) bytes[i] = (byte)((f.Id * 31 + i * 7) % 251);
            return state.FileBytes[f.Id] = bytes;
        }

        static void DropFile(ServerState state, FileItem f)
        {
            state.Files.Remove(f);
            state.FileBytes.Remove(f.Id);
            state.Messages.RemoveAll(m => m.RoomId == f.Id);
        }

        static Contact MyContact(ServerState state, long me, long id) => ContactsOf(state, me).FirstOrDefault(c => c.Id == id);

        // Applies act to all the items, which must all have been found; otherwise nothing changes.
        static object OnItems<T>(IEnumerable<T> items, Action<T> act) where T : class
        {
            var found = items.ToList();
            if (found.Count == 0 || found.Contains(null)) return Success(false, "Item Not Found");
            found.Distinct().ToList().ForEach(act);
            return Success(true);
        }

        static object SetShare(Share share, JsonNode body)
        {
            if (share == null) return Success(false, "Item Not Found");
            share.External = Arg(body, 2) == "true";
            share.Password = Arg(body, 3) ?? "";
            share.Tag ??= "/s/" + Guid.NewGuid().ToString("N")[..12];
            return Success(true);
        }

        // A file the other side of a contact keeps in one of the contact's folders stands in the user's
        // view for the file in the other side's store (its master), which the user may copy to their own.
        static bool IsLink(ServerState state, long me, FileItem f) =>
            f.UploaderId != me && f.FolderId != RootOf(state, f.FolderId) && state.Contacts.Any(c => c.Id == RootOf(state, f.FolderId));

        static Dictionary<string, object> FolderRow(ServerState state, long me, Folder f) => new()
        {
            ["id"] = f.Id,
            ["name"] = f.Name,
            ["folder_name"] = f.Name,
            ["parent_folder_id"] = ParentOf(f),
            ["folder_user_id"] = OwnerOf(state, f.GroupId),
            ["folder_path"] = FolderPath(state, me, ParentOf(f)),
            ["share_external"] = f.Share.External,
        };

        static Dictionary<string, object> FileRow(ServerState state, long me, FileItem f) => new()
        {
            ["id"] = f.Id,
            ["filename"] = f.Name,
            ["filetype"] = f.IsNote ? "note" : Path.GetExtension(f.Name).TrimStart('.').ToLowerInvariant(),
            ["filesize"] = f.Size,
            ["folder_id"] = f.FolderId,
            ["folder_name"] = FolderName(state, me, f.FolderId),
            ["folder_user_id"] = OwnerOf(state, RootOf(state, f.FolderId)),
            ["folder_path"] = FolderPath(state, me, f.FolderId),
            ["physical_filename"] = f.Name,
            ["master_id"] = IsLink(state, me, f) ? f.Id : 0,
            ["master_host"] = IsLink(state, me, f) ? state.Host : "",
            ["upload_user_id"] = f.UploaderId,
            ["upload_user_name"] = state.FindUser(f.UploaderId)?.UserName ?? "",
            ["upload_datetime"] = Iso(f.UploadDatetime),
            ["arch_on"] = f.ArchOn,
            ["share_external"] = f.Share.External,
            ["unread_num"] = state.Unread(me, f.Id),
        };
    }
}
