// Stand-in for the ValnoDor server: search. Documents (SearchFilesJson), messages
// (SearchDocumentCommentsJson), the links posted in chats (SearchSiteLinksJson) and photos (the
// classes and faces found in the image files of ServerState.Photos), each over the chats the user
// is in, by the criteria the app sends, with sort and paging.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static readonly Dictionary<string, Handler> SearchHandlers = new()
        {
            // p1 criteria (group_ids, folder_ids, uploadby_id, file_types, date_from, date_to,
            // search_text), p2 with archived files, p3 sort (2 name, 0 size, 4 date), p4 ascending,
            // p5 page, p6 rows a page. TotRec counts all matches, not only the page.
            ["SearchFilesJson"] = (state, session, body) =>
            {
                var c = Criteria(body?["p1"]);
                var types = (c?["file_types"] as JsonArray)?.Select(x => (string)x).ToList() ?? new();
                var from = Date(c?["date_from"], DateTime.MinValue);
                var to = Date(c?["date_to"], DateTime.MaxValue);
                var text = Str(c?["search_text"]) ?? "";
                var uploader = (long?)c?["uploadby_id"] ?? 0;
                var files = state.Files.Where(f => !f.Removed && InScope(state, session.UserId, f.FolderId, c))
                    .Where(f => uploader == 0 || f.UploaderId == uploader)
                    .Where(f => types.Count == 0 || types.Contains(FileTypeKey(f)))
                    .Where(f => f.UploadDatetime >= from && f.UploadDatetime <= to)
                    .Where(f => f.Name.Contains(text, StringComparison.OrdinalIgnoreCase) || f.IsNote && f.NoteContent.Contains(text, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                var rows = Page(Sort(files, Long(Arg(body, 3)), Arg(body, 4) != "false", f => f.Name, f => f.Size, f => f.UploadDatetime.Ticks), Arg(body, 5), Arg(body, 6))
                    .Select(f => FileRow(state, session.UserId, f).With(new()
                    {
                        ["username"] = state.FindUser(f.UploaderId)?.UserName ?? "",
                        ["last_uploadtime"] = Iso(f.UploadDatetime),
                        ["group_id"] = RootOf(state, f.FolderId),
                        ["group_name"] = FolderName(state, session.UserId, RootOf(state, f.FolderId)),
                        ["is_write_permitted"] = true,
                    }));
                return new Dictionary<string, object> { ["Table"] = rows.ToList(), ["TotRec"] = files.Count };
            },
            // search_criteria: group_ids, folder_ids, file_ids (of files whose chat), sender_ids,
            // comments (text), date_from, date_to, documentChatOnly, uploadFileOnly (both: the
            // chats of files), replyMessageOnly; then pageset_no, page_reccount. Latest first.
            ["SearchDocumentCommentsJson"] = (state, session, body) =>
            {
                var me = session.UserId;
                var c = Criteria(body?["search_criteria"]);
                var groups = IdList(c?["group_ids"]);
                var files = IdList(c?["file_ids"]).Concat(IdList(c?["comment_file_ids"])).ToList();
                var senders = IdList(c?["sender_ids"]);
                var text = Str(c?["comments"]) ?? "";
                var from = Date(c?["date_from"], DateTime.MinValue);
                var to = Date(c?["date_to"], DateTime.MaxValue);
                var fileChatsOnly = (bool?)c?["documentChatOnly"] == true || (bool?)c?["uploadFileOnly"] == true;
                var rooms = SearchRooms(state, me)
                    .Where(r => groups.Count == 0 || groups.Contains(r.Group))
                    .Where(r => files.Count == 0 || files.Contains(r.Room))
                    .Where(r => !fileChatsOnly || r.File != null)
                    .ToDictionary(r => r.Room);
                var found = state.Messages.Where(m => rooms.ContainsKey(m.RoomId))
                    .Where(m => senders.Count == 0 || senders.Contains(m.UserId))
                    .Where(m => m.Text.Contains(text, StringComparison.OrdinalIgnoreCase))
                    .Where(m => m.Time >= from && m.Time <= to)
                    .Where(m => (bool?)c?["replyMessageOnly"] != true)
                    .OrderByDescending(m => (m.Time, m.Id));
                return Table(Page(found, Str(body?["pageset_no"]) ?? body?["pageset_no"]?.ToString(), body?["page_reccount"]?.ToString())
                    .Select(m => MessageRow(state, rooms[m.RoomId], m)));
            },
            // search_criteria: group_ids, search_text (in the link or the message), date_from,
            // date_to; sort_order 0 by time, else by link; asc; pageset_no, page_reccount. A link
            // posted again in the same chat is one row, with the time it was last posted.
            ["SearchSiteLinksJson"] = (state, session, body) =>
            {
                var me = session.UserId;
                var c = Criteria(body?["search_criteria"]);
                var groups = IdList(c?["group_ids"]);
                var text = Str(c?["search_text"]) ?? "";
                var from = Date(c?["date_from"], DateTime.MinValue);
                var to = Date(c?["date_to"], DateTime.MaxValue);
                var rooms = SearchRooms(state, me).Where(r => groups.Count == 0 || groups.Contains(r.Group)).ToDictionary(r => r.Room);
                var links = state.Messages.Where(m => rooms.ContainsKey(m.RoomId) && m.Time >= from && m.Time <= to)
                    .SelectMany(m => Regex.Matches(m.Text, @"https?://[^\s]+").Select(x => (Link: x.Value, Message: m)))
                    .Where(x => x.Link.Contains(text, StringComparison.OrdinalIgnoreCase) || x.Message.Text.Contains(text, StringComparison.OrdinalIgnoreCase))
                    .GroupBy(x => (x.Message.RoomId, x.Link)).Select(g => g.MaxBy(x => (x.Message.Time, x.Message.Id)));
                var asc = (bool?)body?["asc"] == true;
                var sorted = (long?)body?["sort_order"] == 0
                    ? links.OrderBy(x => (x.Message.Time, x.Message.Id))
                    : links.OrderBy(x => x.Link, StringComparer.OrdinalIgnoreCase);
                return Table(Page(asc ? sorted : sorted.Reverse(), body?["pageset_no"]?.ToString(), body?["page_reccount"]?.ToString())
                    .Select(x => new Dictionary<string, object>
                    {
                        ["file_id"] = x.Message.RoomId,
                        ["userid"] = x.Message.UserId,
                        ["link"] = x.Link,
                        ["link_title"] = new Uri(x.Link).Host,
                        ["link_desc"] = x.Message.Text,
                        ["link_image"] = "",
                        ["link_image_is_logo"] = false,
                        ["change_time"] = Iso(x.Message.Time),
                    }));
            },

            // Photo search: Pro and Enterprise plans only; on another plan there is nothing to find.
            ["GetPhotoClassListJson"] = (state, session, body) => Table(state.PhotoClasses.Where(x => PhotoPlan(state, session)).Select(x => new Dictionary<string, object>
            {
                ["id"] = x.Name,
                ["en"] = x.Name,
                ["class_name"] = x.Name,
                ["class_type"] = x.Type,
            })),
            // p1 group ids (none: all the user's): the class names found in the photos there.
            ["ListPhotoSearchHintJson"] = (state, session, body) => Table(
                Photos(state, session, ArgIds(body, 1)).SelectMany(p => p.Classes.Select(x => x.Name)).Distinct().Order()
                    .Select(x => new Dictionary<string, object> { ["class_name"] = x })),
            // p1 group ids: each class with the best photo of it, how many objects and photos.
            ["ListPhotoJson"] = (state, session, body) => Table(
                Photos(state, session, ArgIds(body, 1)).SelectMany(p => p.Classes.Select(x => (Photo: p, Class: x))).GroupBy(x => x.Class.Name).OrderBy(g => g.Key)
                    .Select(g =>
                    {
                        var best = g.MaxBy(x => x.Class.Probability);
                        return PhotoFileRow(state, session.UserId, best.Photo).With(new()
                        {
                            ["class_name"] = g.Key,
                            ["class_type"] = state.PhotoClasses.FirstOrDefault(x => x.Name == g.Key)?.Type ?? "",
                            ["probability"] = best.Class.Probability,
                            ["obj_count"] = g.Count(),
                            ["file_count"] = g.Select(x => x.Photo.FileId).Distinct().Count(),
                        });
                    })),
            // p1 criteria: group_ids, file_ids, class_name, class_name_list (any of them; and one of
            // class_name_list_2 and one of class_name_list_3 when given),
            // search_text (a class name, exact or part of one), face_id (photos with a face like
            // it: same gender and age level), gender, age (level); f_sort 0 probability, 1 name, 2 date,
            // f_sort_desc; p2 page, p3 rows a page. Table: the photos; Table_HRD: those held back;
            // Table_RS: the classes of each; Table_FR: the faces of each.
            ["SearchPhotoJson"] = (state, session, body) =>
            {
                var c = Criteria(body?["p1"]);
                List<string> Names(string key) => ((c?[key] as JsonArray)?.Select(x => (string)x) ?? []).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                var names = Names("class_name_list").Append(Str(c?["class_name"])).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                var names2 = Names("class_name_list_2");
                var names3 = Names("class_name_list_3");
                var text = Str(c?["search_text"]) ?? "";
                var exact = (bool?)c?["search_text_exact_match"] == true;
                var fileIds = IdList(c?["file_ids"]);
                var face = state.Photos.SelectMany(p => p.Faces).FirstOrDefault(f => f.Id == ((long?)c?["face_id"] ?? 0));
                var gender = Str(c?["gender"]) ?? "";
                var age = (int?)c?["age"] ?? 0;
                bool AnyOf(PhotoInfo p, List<string> list) => list.Count == 0 || p.Classes.Any(x => list.Contains(x.Name, StringComparer.OrdinalIgnoreCase));
                bool ClassMatch(PhotoClassFound x) =>
                    (names.Count == 0 || names.Contains(x.Name, StringComparer.OrdinalIgnoreCase))
                    && (text.Length == 0 || (exact ? string.Equals(x.Name, text, StringComparison.OrdinalIgnoreCase) : x.Name.Contains(text, StringComparison.OrdinalIgnoreCase)));
                var photos = Photos(state, session, IdList(c?["group_ids"]))
                    .Where(p => fileIds.Count == 0 || fileIds.Contains(p.FileId))
                    .Where(p => face != null ? p.Faces.Any(f => f.Id != face.Id && f.Gender == face.Gender && f.AgeLevel == face.AgeLevel) || p.Faces.Contains(face) : p.Classes.Any(ClassMatch))
                    .Where(p => AnyOf(p, names2) && AnyOf(p, names3))
                    .Where(p => p.Faces.Any(f => f.Gender == gender || gender.Length == 0) && p.Faces.Any(f => f.AgeLevel == age || age == 0) || gender.Length == 0 && age == 0)
                    .ToList();
                var file = (PhotoInfo p) => state.Files.First(f => f.Id == p.FileId);
                var score = (PhotoInfo p) => p.Classes.Where(ClassMatch).Select(x => x.Probability).DefaultIfEmpty(0).Max();
                IEnumerable<PhotoInfo> sorted = (long?)c?["f_sort"] switch
                {
                    1 => photos.OrderBy(p => file(p).Name, StringComparer.OrdinalIgnoreCase),
                    2 => photos.OrderBy(p => file(p).UploadDatetime),
                    _ => photos.OrderBy(score),
                };
                if ((long?)c?["f_sort"] != 0 ? (bool?)c?["f_sort_desc"] == true : (bool?)c?["f_sort_desc"] != true) sorted = sorted.Reverse();
                // A class found with less than even odds is held back, unless a face is searched.
                var held = sorted.Where(p => face == null && score(p) < 0.5m).ToList();
                var page = Page(sorted.Except(held), Arg(body, 2), Arg(body, 3)).ToList();
                return new Dictionary<string, object>
                {
                    ["Table"] = page.Select(p => PhotoFileRow(state, session.UserId, p)).ToList(),
                    ["Table_HRD"] = held.Select(p => PhotoFileRow(state, session.UserId, p)).ToList(),
                    ["Table_RS"] = page.Concat(held).SelectMany(p => p.Classes.Select(x => new Dictionary<string, object> { ["file_id"] = p.FileId, ["class_name"] = x.Name })).ToList(),
                    ["Table_FR"] = page.Concat(held).SelectMany(p => p.Faces.Select(f => FaceRow(p, f))).ToList(),
                    ["TotRec"] = photos.Count - held.Count,
                };
            },
        };

        // A picture of an image file as the app's image views load it (/dpmobile/preview/{folder
        // owner}/{file name}), the same for a thumbnail; an analysed photo is a picture of its size.
        public static IResult Preview(ServerState state, long owner, string name)
        {
            lock (state.Lock)
            {
                var file = state.Files.FirstOrDefault(f => !f.Removed && f.Name == name && OwnerOf(state, RootOf(state, f.FolderId)) == owner);
                if (file == null || !IsPicture(file.Name)) return Results.NotFound();
                if (state.Photos.FirstOrDefault(p => p.FileId == file.Id) is { } photo && !state.FileBytes.ContainsKey(file.Id))
                    state.FileBytes[file.Id] = Bitmap(photo.Width, photo.Height, file.Id);
                return Results.File(Bytes(state, file), "image/" + Path.GetExtension(file.Name).TrimStart('.').ToLowerInvariant());
            }
        }

        static bool IsPicture(string name) => Path.GetExtension(name).ToLowerInvariant() is ".png" or ".jpg" or ".jpeg" or ".gif" or ".bmp";

        // An uncompressed 24-bit BMP of the size, shaded from the file id.
        static byte[] Bitmap(int width, int height, long seed)
        {
            var row = (width * 3 + 3) / 4 * 4;
            var bytes = new byte[54 + row * height];
            void Int(int at, int value) => BitConverter.GetBytes(value).CopyTo(bytes, at);
            bytes[0] = (byte)'B'; bytes[1] = (byte)'M';
            Int(2, bytes.Length); Int(10, 54); Int(14, 40); Int(18, width); Int(22, height);
            bytes[26] = 1; bytes[28] = 24; Int(34, row * height);
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    var at = 54 + y * row + x * 3;
                    bytes[at] = (byte)(x * 255 / width); bytes[at + 1] = (byte)(y * 255 / height); bytes[at + 2] = (byte)(seed % 256);
                }
            return bytes;
        }

        // The criteria object, sent as an object or as a JSON string.
        static JsonNode Criteria(JsonNode node) => node is JsonValue v && v.TryGetValue<string>(out var s) ? JsonNode.Parse(s) : node;

        static List<long> IdList(JsonNode node) => node is JsonArray a ? a.Select(x => (long)x).ToList() : new();

        // A date the app sends in UTC ("yyyy-MM-ddTHH:mm:ss"), or the given bound when there is none.
        static DateTime Date(JsonNode node, DateTime none) =>
            DateTime.TryParse(Str(node), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var d) ? d : none;

        // A file the user may read that lies in the criteria's folders (or under them), else in its groups (none: all).
        static bool InScope(ServerState state, long me, long folderId, JsonNode c)
        {
            if (!Reachable(state, me, folderId)) return false;
            var folders = IdList(c?["folder_ids"]);
            if (folders.Count > 0) return Chain(state, folderId).Any(folders.Contains);
            var groups = IdList(c?["group_ids"]);
            return groups.Count == 0 || groups.Contains(RootOf(state, folderId));
        }

        // The file types the search page offers, by the resource key it sends.
        static string FileTypeKey(FileItem f)
        {
            if (f.IsNote) return "Note";
            return Path.GetExtension(f.Name).TrimStart('.').ToLowerInvariant() switch
            {
                "pdf" => "FileType_PDF",
                "doc" or "docx" or "rtf" => "FileType_MicrosoftWord",
                "xls" or "xlsx" or "csv" => "FileType_MicrosoftExcel",
                "ppt" or "pptx" => "FileType_MicrosoftPowerPoint",
                "txt" or "md" => "FileType_TextDocument",
                "eml" or "msg" => "FileType_Email",
                "png" or "jpg" or "jpeg" or "gif" or "bmp" or "heic" => "FileType_Image",
                "mp3" or "m4a" or "wav" or "aac" => "FileType_Audio",
                "mp4" or "mov" or "avi" or "mkv" => "FileType_Video",
                "zip" or "rar" or "7z" or "gz" => "FileType_Archive",
                _ => "Others",
            };
        }

        record SearchRoom(long Room, long Group, string FileType, Dictionary<string, object> Row, FileItem File);

        // The chats the user reads, as RecentRows lists them: the user's groups and their files,
        // the conferences the groups take part in, the contacts.
        static IEnumerable<SearchRoom> SearchRooms(ServerState state, long me)
        {
            foreach (var g in state.Groups.Where(g => g.MemberIds.Contains(me)))
            {
                yield return new SearchRoom(g.Id, g.Id, "#chat#", GroupRow(state, me, g), null);
                var conference = state.Conferences.FirstOrDefault(c => c.Id == g.ConferenceId);
                if (conference != null) yield return new SearchRoom(conference.Id, g.Id, "#conf.chat#", GroupRow(state, me, g), null);
                foreach (var f in state.Files.Where(f => !f.Removed && RootOf(state, f.FolderId) == g.Id && Reachable(state, me, f.FolderId)))
                    yield return new SearchRoom(f.Id, g.Id, Path.GetExtension(f.Name).TrimStart('.').ToLowerInvariant(), new() { ["folder_name"] = g.Name, ["target_type"] = "" }, f);
            }
            foreach (var c in ContactsOf(state, me))
                yield return new SearchRoom(c.Id, c.Id, "#chat#", ContactRow(state, me, c), null);
        }

        static Dictionary<string, object> MessageRow(ServerState state, SearchRoom room, ChatMessage m) =>
            new Dictionary<string, object>(room.Row).With(new()
            {
                ["id"] = m.Id,
                ["file_id"] = room.Room,
                ["filetype"] = room.FileType,
                ["filename"] = room.File?.Name ?? "",
                ["filesize"] = room.File?.Size ?? 0,
                ["folder_id"] = room.File?.FolderId ?? room.Group,
                ["folder_user_id"] = OwnerOf(state, room.Group),
                ["physical_filename"] = room.File?.Name ?? "",
                ["username"] = state.FindUser(m.UserId)?.UserName ?? "",
                ["comments"] = m.Text,
                ["add_time"] = Iso(m.Time),
            });

        // Whether the user's company has a plan with photo search (Pro or Enterprise).
        static bool PhotoPlan(ServerState state, Session session) => state.FindCompany(session.CompanyCode)?.Plan is "P" or "E";

        // The analysed photos among the files the user may read, in the given groups (none: all); none without the plan.
        static IEnumerable<PhotoInfo> Photos(ServerState state, Session session, List<long> groups) =>
            state.Photos.Where(p => PhotoPlan(state, session) && LiveFile(state, session.UserId, p.FileId) is { } f && (groups.Count == 0 || groups.Contains(RootOf(state, f.FolderId))));

        static Dictionary<string, object> PhotoFileRow(ServerState state, long me, PhotoInfo p)
        {
            var f = state.Files.First(x => x.Id == p.FileId);
            return FileRow(state, me, f).With(new()
            {
                ["filetype"] = Path.GetExtension(f.Name).TrimStart('.').ToLowerInvariant(),
                ["width"] = p.Width,
                ["height"] = p.Height,
                ["probability"] = p.Classes.Select(x => x.Probability).DefaultIfEmpty(0).Max(),
            });
        }

        static Dictionary<string, object> FaceRow(PhotoInfo p, PhotoFaceFound f) => new()
        {
            ["id"] = f.Id,
            ["file_id"] = p.FileId,
            ["probability"] = f.Probability,
            ["x"] = f.X,
            ["y"] = f.Y,
            ["width"] = f.Width,
            ["height"] = f.Height,
            ["face_gender"] = f.Gender,
            ["face_age_level"] = f.AgeLevel,
            ["face_beauty_level"] = f.BeautyLevel,
            ["charisma_level"] = f.CharismaLevel,
            ["face_beauty"] = f.Beauty,
            ["charisma"] = f.Charisma,
        };
    }
}
