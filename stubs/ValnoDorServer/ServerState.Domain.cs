// Stand-in for the ValnoDor server: a company's registration profile (who registered it and how to
// reach them) and what each plan allows.
namespace ValnoDorServer
{
    public class DomainProfile
    {
        public string CompanyCode { get; set; }
        public DateTime RegistrationDate { get; set; }
        public string Email { get; set; } = "";
        public string ContactPerson { get; set; } = "";
        public string ContactPhone { get; set; } = "";
        public long ExtraDiskStorageMb { get; set; }
        // Public registration: the key kept while it is closed, the person in charge, the default message.
        public string ClosedRegistrationKey { get; set; }
        public long RegistrationPicUserId { get; set; }
        public string RegistrationDefaultMessage { get; set; } = "";
        public bool RegistrationDescriptionIsHtml { get; set; }
    }

    public partial class ServerState
    {
        public List<DomainProfile> DomainProfiles { get; set; } = new();

        /// <summary>The company's profile; one is made (empty) for a company that has none yet.</summary>
        public DomainProfile ProfileOf(Company company)
        {
            var profile = DomainProfiles.FirstOrDefault(p => p.CompanyCode == company.Code);
            if (profile == null) DomainProfiles.Add(profile = new DomainProfile { CompanyCode = company.Code, RegistrationDate = company.LicenceExpiry.AddYears(-1) });
            return profile;
        }

        /// <summary>The users a plan allows: internal, external, mobile.</summary>
        public static (int Internal, int External, int Mobile) UserLimits(string plan) => plan switch
        {
            "E" => (500, 500, 500),
            "P" => (50, 50, 50),
            _ => (5, 5, 5),
        };

        /// <summary>The plan as a level (Free 0, Pro 1, Enterprise 2), as the app counts it.</summary>
        public static int PlanLevel(string plan) => plan == "E" ? 2 : plan == "P" ? 1 : 0;

        public void SetLicenceExpiry(string companyCode, DateTime expiry)
        {
            lock (Lock) FindCompany(companyCode).LicenceExpiry = expiry;
        }
    }
}
