// Stand-in for the ValnoDor server the app talks to: its in-memory state, loaded from seed.json.
using System.Text.Json;

namespace ValnoDorServer
{
    public class Company
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Plan { get; set; } = "F";
        public DateTime LicenceExpiry { get; set; }
        public bool DeviceRestriction { get; set; }
        public int UploadFilesizeLimit { get; set; }
        public double DiskQuotaMb { get; set; }
        public string PublicRegistrationKey { get; set; }
        public string PublicRegistrationDescription { get; set; }
        public string MinAppVersion { get; set; }
    }

    public class User
    {
        public long Id { get; set; }
        public string CompanyCode { get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string IconFilename { get; set; } = "";
        public bool TeamOwner { get; set; }
        public bool TeamAdmin { get; set; }
        public bool ExternalUser { get; set; }
        public bool AllowCreateCpGroup { get; set; }
        public bool AllowInviteCpContact { get; set; }
        public bool AllowAdminCpUser { get; set; }
        public bool AllowAdminCpSearchKey { get; set; }
        public bool AllowAdminCpDevice { get; set; }
        public bool Tfa { get; set; }
        public string TfaPin { get; set; }
        public string UserStatus { get; set; } = "A";
        public List<string> Devices { get; set; } = new();
    }

    public class Group
    {
        public long Id { get; set; }
        public string CompanyCode { get; set; }
        public string Name { get; set; }
        public string Description { get; set; } = "";
        public string IconFilename { get; set; } = "";
        public long OwnerId { get; set; }
        public List<long> MemberIds { get; set; } = new();
        // A group of a conference is its company's part of it (the owner represents the company); 0 for a plain group.
        public long ConferenceId { get; set; }
    }

    // A group spanning companies: each company takes part through a group of its own (Group.ConferenceId).
    public class Conference
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; } = "";
        public string IconFilename { get; set; } = "";
        public long HostUserId { get; set; }
    }

    // A chat message. RoomId names the chat it is in, the answers' file_id: a group's or a
    // contact's id for its chat, a conference's id for the chat of all its companies, a file's id
    // for the discussion of that file.
    public partial class ChatMessage
    {
        public long Id { get; set; }
        public long RoomId { get; set; }
        public long UserId { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }
    }

    // The last message of a chat that a user has read.
    public class ReadPointer
    {
        public long UserId { get; set; }
        public long RoomId { get; set; }
        public long MessageId { get; set; }
    }

    // A user's own setting for a group or contact: whether its messages notify (false = muted).
    public class GroupUserSetting
    {
        public long UserId { get; set; }
        public long GroupId { get; set; }
        public bool NotificationAllowed { get; set; }
    }

    // An invitation to become contacts, or (ConferenceId set) to take part in a conference. Status: "Sent" or "Rejected".
    public class Invitation
    {
        public long Id { get; set; }
        public long ConferenceId { get; set; }
        public long InviterId { get; set; }
        public long InviteeId { get; set; }
        public string Status { get; set; } = "Sent";
        public DateTime CreateDatetime { get; set; }
    }

    public class Contact
    {
        public long Id { get; set; }
        public long OwnerId { get; set; }
        public long ContactUserId { get; set; }
        public bool Disconnected { get; set; }
    }

    public class Folder
    {
        public long Id { get; set; }
        public long GroupId { get; set; }
        // 0 for a folder at the group's (or contact's) root.
        public long ParentId { get; set; }
        public string Name { get; set; }
        public bool Removed { get; set; } // in the recycle bin
        public Share Share { get; set; } = new();
    }

    // A public share link of a folder or file; Tag is set when it is first shared.
    public class Share
    {
        public bool External { get; set; }
        public string Password { get; set; } = "";
        public string Tag { get; set; }
    }

    public class FileItem
    {
        public long Id { get; set; }
        public long FolderId { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public long UploaderId { get; set; }
        public DateTime UploadDatetime { get; set; } = new(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc);
        public bool Removed { get; set; } // in the recycle bin
        public bool ArchOn { get; set; } // version control
        public Share Share { get; set; } = new();
        // A note is a file whose content is its text: NoteType is the note's own type (e.g. "Draft").
        public bool IsNote { get; set; }
        public string NoteContent { get; set; } = "";
        public string NoteType { get; set; } = "";
        public string NoteHandwriting { get; set; } = ""; // the strokes, as JSON, as the app sends them
    }

    public class Session
    {
        public string Token { get; set; }
        public long UserId { get; set; }
        public string CompanyCode { get; set; }
        public string DeviceId { get; set; }
        public bool DeviceAuthorized { get; set; }
        public bool Expired { get; set; }
    }

    public record LoggedRequest(string Endpoint, string Body);

    // What the server would send by e-mail; printed, and kept so that a test can read it back.
    public record Mail(string To, string Subject, string Body);

    public record DeviceRequest(long UserId, string DeviceId, string Description);

    public class PublicRegistration
    {
        public long Id { get; set; }
        public string CompanyCode { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Passcode { get; set; }
    }

    public partial class ServerState
    {
        public string Description { get; set; }
        public List<Company> Companies { get; set; } = new();
        public List<User> Users { get; set; } = new();
        public List<Group> Groups { get; set; } = new();
        public List<Contact> Contacts { get; set; } = new();
        public List<Folder> Folders { get; set; } = new();
        public List<FileItem> Files { get; set; } = new();
        public List<Conference> Conferences { get; set; } = new();
        public List<ChatMessage> Messages { get; set; } = new();
        public List<ReadPointer> ReadPointers { get; set; } = new();
        public List<GroupUserSetting> GroupUserSettings { get; set; } = new();
        public List<Invitation> ContactInvitations { get; set; } = new();
        public List<Invitation> ConferenceInvitations { get; set; } = new();

        // Every session ever issued, by token; expired ones stay here with Expired set.
        public Dictionary<string, Session> Sessions { get; } = new();
        public List<LoggedRequest> RequestLog { get; } = new();
        public List<Mail> Mails { get; } = new();
        public List<DeviceRequest> DeviceRequests { get; } = new();
        public List<PublicRegistration> PublicRegistrations { get; } = new();
        // Password-reset tokens (sent in the recovery mail) -> user id; each is used once.
        public Dictionary<string, long> ResetTokens { get; } = new();
        // The bytes of the files, by id, as uploaded; a seeded file gets generated bytes of its size when first read.
        public Dictionary<long, byte[]> FileBytes { get; } = new();
        // Push-notification tokens registered by each user's devices.
        public Dictionary<long, string> PushTokens { get; } = new();
        public object Lock { get; } = new();

        public static ServerState Load(string seedPath)
        {
            var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
            return JsonSerializer.Deserialize<ServerState>(File.ReadAllText(seedPath), options);
        }

        public Company FindCompany(string code) =>
            Companies.FirstOrDefault(c => string.Equals(c.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));

        public User FindUser(long id) => Users.FirstOrDefault(u => u.Id == id);

        // Ids are unique across all these lists, so that a chat's room id names one thing, and
        // never given twice, even after what had one is removed.
        long lastId;
        public long NewId() => lastId = new[] { Groups.Select(x => x.Id), Contacts.Select(x => x.Id), Conferences.Select(x => x.Id), Folders.Select(x => x.Id),
            Files.Select(x => x.Id), Messages.Select(x => x.Id), ContactInvitations.Select(x => x.Id), ConferenceInvitations.Select(x => x.Id), new[] { lastId } }
            .SelectMany(x => x).Max() + 1;

        // Messages of a chat from others that the user has not read.
        public int Unread(long userId, long roomId)
        {
            var read = ReadPointers.FirstOrDefault(p => p.UserId == userId && p.RoomId == roomId)?.MessageId ?? 0;
            return Messages.Count(m => m.RoomId == roomId && m.Id > read && m.UserId != userId);
        }

        public bool NotificationAllowed(long userId, long groupId) =>
            GroupUserSettings.FirstOrDefault(x => x.UserId == userId && x.GroupId == groupId)?.NotificationAllowed ?? true;

        public void SetPlan(string companyCode, string planCode)
        {
            lock (Lock) FindCompany(companyCode).Plan = planCode;
        }

        public Session NewSession(User user, string deviceId, bool deviceAuthorized)
        {
            var s = new Session { Token = Guid.NewGuid().ToString("N"), UserId = user.Id, CompanyCode = user.CompanyCode, DeviceId = deviceId, DeviceAuthorized = deviceAuthorized };
            Sessions[s.Token] = s;
            return s;
        }

        public Session LiveSession(string token)
        {
            lock (Lock)
                return token != null && Sessions.TryGetValue(token, out var s) && !s.Expired ? s : null;
        }

        public void ExpireSession(string token)
        {
            lock (Lock)
                if (token != null && Sessions.TryGetValue(token, out var s)) s.Expired = true;
        }

        public void ExpireAllSessions()
        {
            lock (Lock)
                foreach (var s in Sessions.Values) s.Expired = true;
        }

        public void SendMail(string to, string subject, string body)
        {
            Mails.Add(new Mail(to, subject, body));
            Console.WriteLine($"[mail to {to}] {subject}: {body}");
        }

        public void Log(string endpoint, string body)
        {
            lock (Lock) RequestLog.Add(new LoggedRequest(endpoint, body));
        }

        public List<LoggedRequest> LoggedRequests(string endpoint)
        {
            lock (Lock) return RequestLog.Where(r => r.Endpoint == endpoint).ToList();
        }
    }
}
