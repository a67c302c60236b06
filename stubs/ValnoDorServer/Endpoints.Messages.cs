// Stand-in for the ValnoDor server: the chat room. A chat's messages (its room id is the file_id
// of the requests: a group's or contact's id, a conference's id, a file's id), sending with a
// reply, a file uploaded first, a mention and a link preview, who has read up to where, removing,
// removing for good and recovering, the group's members to mention, and the text templates.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static readonly Dictionary<string, Handler> MessageHandlers = new()
        {
            // {type, id, maxRecord, lower_bound_id, upper_bound_id, max_date}: the room's file_id and at most maxRecord
            // messages, oldest first: those after lower_bound_id, else the latest before
            // upper_bound_id, else the latest up to max_date, else the latest.
            ["GetDocumentCommentsJson"] = (state, session, body) =>
            {
                var me = session.UserId;
                var room = (long?)body?["id"] ?? 0;
                // A conference's chat is asked for through one of its companies' groups.
                if (Str(body?["type"]) == "conf.chat" && state.Groups.FirstOrDefault(g => g.Id == room) is { ConferenceId: > 0 } group) room = group.ConferenceId;
                if (!CanChat(state, me, room)) return new Dictionary<string, object> { ["file_id"] = room, ["Table"] = new List<object>() };
                var max = Math.Max(1, (int?)body?["maxRecord"] ?? 15);
                var lower = (long?)body?["lower_bound_id"] ?? 0;
                var upper = (long?)body?["upper_bound_id"] ?? 0;
                var all = state.Messages.Where(m => m.RoomId == room).OrderBy(m => m.Id);
                IEnumerable<ChatMessage> page;
                if (lower > 0) page = all.Where(m => m.Id > lower).Take(max);
                else if (upper > 0) page = all.Where(m => m.Id < upper).TakeLast(max);
                else if (Str(body?["max_date"]) is { } maxDate && DateTime.TryParse(maxDate, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var until))
                    page = all.Where(m => m.Time <= until.AddDays(1)).TakeLast(max);
                else page = all.TakeLast(max);
                return new Dictionary<string, object> { ["file_id"] = room, ["Table"] = page.Select(m => MessageRow(state, me, m)).ToList() };
            },
            // {file_id, comments, mark_flag, reply_to_id, comment_file_id, mention_user, comment_link}
            ["AddDocumentCommentsJson"] = (state, session, body) =>
            {
                var me = session.UserId;
                var room = (long?)body?["file_id"] ?? 0;
                if (!CanChat(state, me, room)) return Success(false, "Chat Not Found");
                var text = Str(body?["comments"]) ?? "";
                var fileId = (long?)body?["comment_file_id"] ?? 0;
                if (string.IsNullOrWhiteSpace(text) && fileId <= 0) return Success(false, "Empty Message");
                if (fileId > 0 && LiveFile(state, me, fileId) == null) return Success(false, "File Not Found");
                var mention = body?["mention_user"];
                var link = body?["comment_link"];
                var message = new ChatMessage
                {
                    Id = state.NewId(), RoomId = room, UserId = me, Text = text, Time = DateTime.UtcNow,
                    ReplyToId = (long?)body?["reply_to_id"] ?? 0, CommentFileId = fileId,
                    MentionUserId = (long?)mention?["mention_user_id"] ?? 0, MentionUserTag = Str(mention?["mention_user_tag"]) ?? "",
                    Link = Str(link?["link"]) ?? "", LinkTitle = Str(link?["link_title"]) ?? "", LinkDesc = Str(link?["link_desc"]) ?? "",
                    LinkImage = Str(link?["link_image"]) ?? "", LinkImageIsLogo = (bool?)link?["link_image_is_logo"] ?? false,
                };
                state.Messages.Add(message);
                PushNewMessage(state, message);
                return Success(true).With(new() { ["id"] = message.Id });
            },
            // {file_id}: a row a member of the chat, with how far the member has read.
            ["GetDocumentCommentReadStatusJson"] = (state, session, body) =>
            {
                var room = (long?)body?["file_id"] ?? 0;
                if (!CanChat(state, session.UserId, room)) return Table([]);
                return Table(Members(state, room).Select(id =>
                {
                    var user = state.FindUser(id);
                    var read = state.ReadPointers.FirstOrDefault(p => p.UserId == id && p.RoomId == room)?.MessageId ?? 0;
                    var readTime = state.Messages.FirstOrDefault(m => m.Id == read)?.Time;
                    var lastAdd = state.Messages.Where(m => m.RoomId == room && m.UserId == id).MaxBy(m => m.Id)?.Time;
                    return new Dictionary<string, object>
                    {
                        ["id"] = id, ["user_id"] = id, ["company_id"] = state.FindCompany(user.CompanyCode)?.Id ?? 0, ["user_files_id"] = room,
                        ["username"] = user.UserName,
                        ["comment_last_read_time"] = readTime == null ? null : Iso(readTime.Value),
                        ["comment_add_time"] = lastAdd == null ? null : Iso(lastAdd.Value),
                        ["create_datetime"] = "2026-01-05T09:00:00Z",
                        ["hide_past_messages"] = false,
                    };
                }));
            },
            // {file_id}: the user has read the chat up to its latest message.
            ["UpdateDocumentCommentReadStatusJson"] = (state, session, body) =>
            {
                var room = (long?)body?["file_id"] ?? 0;
                if (!CanChat(state, session.UserId, room)) return Success(false, "Chat Not Found");
                var last = state.Messages.Where(m => m.RoomId == room).Select(m => m.Id).DefaultIfEmpty(0).Max();
                var pointer = state.ReadPointers.FirstOrDefault(p => p.UserId == session.UserId && p.RoomId == room);
                if (pointer == null) state.ReadPointers.Add(pointer = new ReadPointer { UserId = session.UserId, RoomId = room });
                pointer.MessageId = Math.Max(pointer.MessageId, last);
                return Success(true);
            },
            // {file_id, id_list}: each must be a message the user may remove.
            ["DeleteDocumentCommentsJson"] = (state, session, body) => OnMessages(state, session.UserId, body, m => !m.MarkDeleted, m => m.MarkDeleted = true),
            ["RecoverDocumentCommentsJson"] = (state, session, body) => OnMessages(state, session.UserId, body, m => m.MarkDeleted, m => m.MarkDeleted = false),
            ["PermanentDeleteDocumentCommentsJson"] = (state, session, body) => OnMessages(state, session.UserId, body, m => m.MarkDeleted, m => state.Messages.Remove(m)),

            // {}: the user's own templates and the company's public ones.
            ["GetChatTextTemplateJson"] = (state, session, body) => Table(Templates(state, session).Select(t => TemplateRow(state, t))),
            // {template_list: [{id, type, text_key, text_value}]}: id 0 adds, else changes one of the user's; answers the added ones.
            ["SetChatTextTemplateJson"] = (state, session, body) =>
            {
                var user = state.FindUser(session.UserId);
                var items = body?["template_list"] as JsonArray ?? new JsonArray();
                var mine = state.ChatTextTemplates.Where(t => t.UserId == user.Id).ToList();
                if (mine.Count + items.Count(i => ((long?)i?["id"] ?? 0) == 0) > ServerState.MaxChatTextTemplates) return Success(false, "Exceed Max Chat Text Template");
                foreach (var item in items)
                {
                    var key = Str(item?["text_key"])?.Trim() ?? "";
                    if (key.Length == 0 || key.Any(char.IsWhiteSpace)) return Success(false, "Text Key Not Allowed");
                }
                var added = new List<object>();
                foreach (var item in items)
                {
                    var id = (long?)item?["id"] ?? 0;
                    var template = id == 0 ? null : mine.FirstOrDefault(t => t.Id == id);
                    if (id != 0 && template == null) continue;
                    var isNew = template == null;
                    if (isNew)
                    {
                        template = new ChatTextTemplate { Id = state.ChatTextTemplates.Select(t => t.Id).DefaultIfEmpty(9000).Max() + 1, CompanyCode = user.CompanyCode, UserId = user.Id, Created = DateTime.UtcNow };
                        state.ChatTextTemplates.Add(template);
                    }
                    template.Type = Str(item?["type"]) == "Public" ? "Public" : "Private";
                    template.TextKey = Str(item?["text_key"]).Trim();
                    template.TextValue = Str(item?["text_value"]) ?? "";
                    template.Modified = DateTime.UtcNow;
                    if (isNew) added.Add(TemplateRow(state, template));
                }
                return Success(true).With(new() { ["added_templates"] = added });
            },
            // {deleted_template_ids: [...]}: the user's own.
            ["DeleteChatTextTemplateJson"] = (state, session, body) =>
            {
                var ids = body?["deleted_template_ids"] is JsonArray a ? a.Select(x => (long)x).ToList() : new();
                state.ChatTextTemplates.RemoveAll(t => ids.Contains(t.Id) && t.UserId == session.UserId);
                return Success(true);
            },
        };

        // POST /token {context: {user: {name, email, moderator: "CODE:login"}, aud: CODE}, room}: the
        // meeting token of a video call, a JWT (HS256) for the room, or {"error"} for no user of the company.
        static readonly byte[] TokenSecret = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);

        public static IResult ConferenceToken(JsonNode body, ServerState state)
        {
            var moderator = Str(body?["context"]?["user"]?["moderator"]) ?? "";
            var parts = moderator.Split(':');
            var user = parts.Length == 2 ? state.Users.FirstOrDefault(u => string.Equals(u.CompanyCode, parts[0], StringComparison.OrdinalIgnoreCase)
                && string.Equals(u.LoginName, parts[1], StringComparison.OrdinalIgnoreCase)) : null;
            var room = Str(body?["room"]) ?? "";
            if (user == null || room.Length == 0) return Results.Json(new Dictionary<string, string> { ["error"] = "Unknown User" });
            static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var header = B64(System.Text.Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var payload = B64(System.Text.Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["aud"] = user.CompanyCode, ["room"] = room, ["sub"] = user.LoginName, ["context"] = body?["context"],
                ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
            })));
            var signature = B64(System.Security.Cryptography.HMACSHA256.HashData(TokenSecret, System.Text.Encoding.UTF8.GetBytes(header + "." + payload)));
            return Results.Json(new Dictionary<string, string> { ["token"] = header + "." + payload + "." + signature });
        }

        // A new message goes to the devices of the chat's other users who have not muted it: the
        // chat's name, who wrote what, and the user's unread count.
        static void PushNewMessage(ServerState state, ChatMessage m)
        {
            var sender = state.FindUser(m.UserId);
            foreach (var id in Members(state, m.RoomId).Where(id => id != m.UserId && state.PushTokens.ContainsKey(id) && state.NotificationAllowed(id, m.RoomId)))
            {
                var title = state.Groups.FirstOrDefault(g => g.Id == m.RoomId)?.Name ?? state.Conferences.FirstOrDefault(c => c.Id == m.RoomId)?.Name
                    ?? state.Files.FirstOrDefault(f => f.Id == m.RoomId)?.Name ?? sender.UserName;
                var data = new Dictionary<string, string> { ["title"] = title, ["body"] = $"{sender.UserName}: {m.Text}", ["badge"] = state.Unread(id, m.RoomId).ToString() };
                state.Pushes.Add(new Push(id, state.PushTokens[id], data));
                Console.WriteLine($"[push to {state.FindUser(id).LoginName}] {string.Join(" ", data.Select(kv => kv.Key + "=" + kv.Value))}");
            }
        }

        // The users of a chat: a group's or contact's, a conference's (of all its companies' groups),
        // or those of the group a file is in.
        static List<long> Members(ServerState state, long room)
        {
            if (state.Groups.FirstOrDefault(g => g.Id == room) is { } group) return group.MemberIds.ToList();
            if (state.Contacts.FirstOrDefault(c => c.Id == room) is { } contact) return new() { contact.OwnerId, contact.ContactUserId };
            if (state.Conferences.Any(c => c.Id == room)) return state.Groups.Where(g => g.ConferenceId == room).SelectMany(g => g.MemberIds).Distinct().ToList();
            if (state.Files.FirstOrDefault(f => f.Id == room) is { } file) return Members(state, RootOf(state, file.FolderId));
            return new();
        }

        static bool CanChat(ServerState state, long me, long room) =>
            InChat(state, me, room)
            || state.Groups.Any(g => g.ConferenceId == room && room != 0 && g.MemberIds.Contains(me))
            || LiveFile(state, me, room) != null;

        // The writer may remove a message, and so may the owner of the group (or contact) it is in.
        static bool MayRemove(ServerState state, long me, ChatMessage m) =>
            m.UserId == me || OwnerOf(state, state.Files.FirstOrDefault(f => f.Id == m.RoomId) is { } file ? RootOf(state, file.FolderId) : m.RoomId) == me;

        static object OnMessages(ServerState state, long me, JsonNode body, Func<ChatMessage, bool> allowed, Action<ChatMessage> act)
        {
            var room = (long?)body?["file_id"] ?? 0;
            var ids = body?["id_list"] is JsonArray a ? a.Select(x => (long)x).ToList() : new();
            var found = state.Messages.Where(m => m.RoomId == room && ids.Contains(m.Id) && allowed(m) && MayRemove(state, me, m)).ToList();
            if (!CanChat(state, me, room) || ids.Count == 0 || found.Count != ids.Distinct().Count()) return Success(false, "Message Not Found");
            found.ForEach(act);
            return Success(true);
        }

        static Dictionary<string, object> MessageRow(ServerState state, long me, ChatMessage m)
        {
            var reply = state.Messages.FirstOrDefault(r => r.Id == m.ReplyToId);
            var file = m.CommentFileId > 0 ? state.Files.FirstOrDefault(f => f.Id == m.CommentFileId) : null;
            var replyFile = reply?.CommentFileId > 0 ? state.Files.FirstOrDefault(f => f.Id == reply.CommentFileId) : null;
            return new Dictionary<string, object>
            {
                ["id"] = m.Id, ["file_id"] = m.RoomId, ["user_id"] = m.UserId, ["username"] = state.FindUser(m.UserId)?.UserName ?? "",
                ["comments"] = m.Text, ["add_time"] = Iso(m.Time), ["mark_deleted"] = m.MarkDeleted, ["allow_delete"] = MayRemove(state, me, m),
                ["reply_to_id"] = m.ReplyToId, ["reply_to_comments"] = reply?.Text ?? "", ["reply_to_username"] = reply == null ? "" : state.FindUser(reply.UserId)?.UserName ?? "",
                ["reply_to_comment_file_id"] = replyFile?.Id ?? 0, ["reply_to_comment_file_name"] = replyFile?.Name ?? "",
                ["reply_to_comment_file_type"] = replyFile == null ? "" : Path.GetExtension(replyFile.Name).TrimStart('.').ToLowerInvariant(),
                ["comment_file_id"] = m.CommentFileId, ["comment_file_name"] = file?.Name ?? "",
                ["comment_file_type"] = file == null ? "" : Path.GetExtension(file.Name).TrimStart('.').ToLowerInvariant(),
                ["comment_file_size"] = file?.Size ?? 0, ["comment_file_folder_id"] = file?.FolderId ?? 0,
                ["comment_file_physical_filename"] = file?.Name ?? "", ["folder_user_id"] = file == null ? 0 : OwnerOf(state, RootOf(state, file.FolderId)),
                ["comment_file_permanently_removed"] = m.CommentFileId > 0 && file == null,
                ["comment_file_downloadable"] = file != null && !file.Removed,
                ["mention_user_id"] = m.MentionUserId, ["mention_user_tag"] = m.MentionUserTag,
                ["link"] = m.Link, ["link_title"] = m.LinkTitle, ["link_desc"] = m.LinkDesc, ["link_image"] = m.LinkImage, ["link_image_is_logo"] = m.LinkImageIsLogo,
            };
        }

        static IEnumerable<ChatTextTemplate> Templates(ServerState state, Session session) =>
            state.ChatTextTemplates.Where(t => t.UserId == session.UserId || (t.Type == "Public" && t.CompanyCode == session.CompanyCode)).OrderBy(t => t.TextKey);

        static Dictionary<string, object> TemplateRow(ServerState state, ChatTextTemplate t) => new()
        {
            ["id"] = t.Id, ["company_id"] = state.FindCompany(t.CompanyCode)?.Id ?? 0, ["user_id"] = t.UserId, ["username"] = state.FindUser(t.UserId)?.UserName ?? "",
            ["type"] = t.Type, ["text_key"] = t.TextKey, ["text_value"] = t.TextValue, ["created_date"] = Iso(t.Created), ["modified_date"] = Iso(t.Modified),
        };
    }
}
