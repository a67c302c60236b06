// Stand-in for the ValnoDor server: the company's profile and licence, and a user's own password.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static readonly Dictionary<string, Handler> DomainHandlers = new()
        {
            // One row: the company's code, its profile and storage ("info") and what its plan allows ("license").
            ["GetDomainInfoAndLicenseJson"] = (state, session, body) =>
            {
                var company = state.FindCompany(session.CompanyCode);
                var profile = state.ProfileOf(company);
                var limits = ServerState.UserLimits(company.Plan);
                var usedBytes = state.Files.Where(f => state.FindUser(f.UploaderId)?.CompanyCode == company.Code).Sum(f => f.Size);
                return Table(new object[] { new Dictionary<string, object>
                {
                    ["code"] = company.Code,
                    ["info"] = new Dictionary<string, object>
                    {
                        ["id"] = company.Id,
                        ["companyName"] = company.Name,
                        ["plan_code"] = company.Plan,
                        ["registration_date"] = Iso(profile.RegistrationDate),
                        // The licence runs to the end of its last day.
                        ["expiry_date"] = Iso(DateTime.SpecifyKind(company.LicenceExpiry.Date.AddDays(1).AddSeconds(-1), DateTimeKind.Utc)),
                        ["email"] = profile.Email,
                        ["contact_person"] = profile.ContactPerson,
                        ["contact_phone"] = profile.ContactPhone,
                        ["max_diskquota"] = company.DiskQuotaMb,
                        ["asssigned_disk_quota"] = 0,
                        ["used_space"] = Math.Round(usedBytes / 1048576.0, 2),
                        ["extra_disk_storage"] = profile.ExtraDiskStorageMb,
                        ["public_user_registration_opened"] = !string.IsNullOrEmpty(company.PublicRegistrationKey),
                        ["public_user_registration_key"] = company.PublicRegistrationKey ?? profile.ClosedRegistrationKey ?? "",
                        ["public_user_registration_form_description"] = company.PublicRegistrationDescription ?? "",
                        ["public_user_registration_form_description_is_html"] = profile.RegistrationDescriptionIsHtml,
                        ["public_user_registration_pic_user_id"] = profile.RegistrationPicUserId,
                        ["public_user_registration_default_message"] = profile.RegistrationDefaultMessage,
                    },
                    ["license"] = new Dictionary<string, object>
                    {
                        ["total_internal_users_allowed"] = limits.Internal,
                        ["total_external_users_allowed"] = limits.External,
                        ["total_mobile_users_allowed"] = limits.Mobile,
                    },
                } });
            },
            // p1: company_name, user_name (the contact person), phone, email. The owner or an admin only.
            ["UpdateDomainInfoJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!me.TeamOwner && !me.TeamAdmin) return Success(false, "No Admin Privileges");
                var info = body?["p1"];
                var name = Str(info?["company_name"])?.Trim();
                if (string.IsNullOrEmpty(name)) return Success(false, "Company Name Required");
                var company = state.FindCompany(session.CompanyCode);
                var profile = state.ProfileOf(company);
                company.Name = name;
                profile.ContactPerson = Str(info?["user_name"])?.Trim() ?? "";
                profile.ContactPhone = Str(info?["phone"])?.Trim() ?? "";
                profile.Email = Str(info?["email"])?.Trim() ?? "";
                return Success(true);
            },
            // p1: public registration opened, its person in charge, default message, form description
            // (is_html) and key. The owner or a user administrator, on the Pro plan and above. Opening it
            // without a key makes one; closing it keeps the key (the link stops working).
            ["UpdateDomainSettingJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!me.TeamOwner && !me.AllowAdminCpUser) return Refuse("-900", "No Admin Privileges");
                var company = state.FindCompany(session.CompanyCode);
                if (ServerState.PlanLevel(company.Plan) < 1) return Success(false, "Upgrade Required");
                var profile = state.ProfileOf(company);
                var setting = body?["p1"];
                var key = Str(setting?["public_user_registration_key"])?.Trim();
                if (string.IsNullOrEmpty(key)) key = company.PublicRegistrationKey ?? profile.ClosedRegistrationKey ?? Guid.NewGuid().ToString("N")[..12];
                var opened = (bool?)setting?["public_user_registration_opened"] ?? false;
                company.PublicRegistrationKey = opened ? key : null;
                profile.ClosedRegistrationKey = opened ? null : key;
                company.PublicRegistrationDescription = Str(setting?["public_user_registration_form_description"]) ?? "";
                profile.RegistrationDescriptionIsHtml = (bool?)setting?["public_user_registration_form_description_is_html"] ?? false;
                profile.RegistrationDefaultMessage = Str(setting?["public_user_registration_default_message"]) ?? "";
                profile.RegistrationPicUserId = (long?)setting?["public_user_registration_pic_user_id"] ?? 0;
                return Success(true).With(new() { ["ret_val"] = new Dictionary<string, object> { ["public_user_registration_key"] = key } });
            },
            // p1 the old password, p2 the new one.
            ["ChangeUserPasswordJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (me.Password != Arg(body, 1)) return Success(false, "Invalid Password");
                if (string.IsNullOrEmpty(Arg(body, 2))) return Success(false, "Password Required");
                me.Password = Arg(body, 2);
                return Success(true);
            },
        };
    }
}
