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
        public long OwnerId { get; set; }
        public List<long> MemberIds { get; set; } = new();
    }

    public class Contact
    {
        public long Id { get; set; }
        public long OwnerId { get; set; }
        public long ContactUserId { get; set; }
    }

    public class Folder
    {
        public long Id { get; set; }
        public long GroupId { get; set; }
        public long ParentId { get; set; }
        public string Name { get; set; }
    }

    public class FileItem
    {
        public long Id { get; set; }
        public long FolderId { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public long UploaderId { get; set; }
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

    public class ServerState
    {
        public string Description { get; set; }
        public List<Company> Companies { get; set; } = new();
        public List<User> Users { get; set; } = new();
        public List<Group> Groups { get; set; } = new();
        public List<Contact> Contacts { get; set; } = new();
        public List<Folder> Folders { get; set; } = new();
        public List<FileItem> Files { get; set; } = new();

        // Every session ever issued, by token; expired ones stay here with Expired set.
        public Dictionary<string, Session> Sessions { get; } = new();
        public List<LoggedRequest> RequestLog { get; } = new();
        public List<Mail> Mails { get; } = new();
        public List<DeviceRequest> DeviceRequests { get; } = new();
        public List<PublicRegistration> PublicRegistrations { get; } = new();
        // Password-reset tokens (sent in the recovery mail) -> user id; each is used once.
        public Dictionary<string, long> ResetTokens { get; } = new();
        // Push-notification tokens registered by each user's devices.
        public Dictionary<long, string> PushTokens { get; } = new();
        public bool UpgradeAvailable { get; set; }
        public object Lock { get; } = new();

        public static ServerState Load(string seedPath)
        {
            var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
            return JsonSerializer.Deserialize<ServerState>(File.ReadAllText(seedPath), options);
        }

        public Company FindCompany(string code) =>
            Companies.FirstOrDefault(c => string.Equals(c.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));

        public User FindUser(long id) => Users.FirstOrDefault(u => u.Id == id);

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
