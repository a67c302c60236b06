using System;
using System.Collections.Generic;
using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    /// <summary>
    /// A member of a chat group.
    /// </summary>
    public class GroupMember
    {
        public long ID { get; set; }
        public long CompanyID { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string UserIconImageSource { get; set; } = string.Empty;
        /// <summary>What the member is shown as under the name: the role, or the member's company.</summary>
        public string UserType { get; set; } = string.Empty;
        public bool GroupAdmin { get; set; }

        /// <summary>When the member joined, local time as "yyyy-MM-dd HH:mm:ss".</summary>
        public string CreatedDate { get; set; }

        public GroupMember()
        {
        }

        /// <summary>
        /// From a member row (its user in "user_id") or a company user row (its user in "id").
        /// </summary>
        public GroupMember(Dictionary<string, object> d)
        {
            ID = Convert.ToInt64(d.ContainsKey("user_id") ? d["user_id"] : d["id"]);
            CompanyID = d.ContainsKey("company_id") ? Convert.ToInt64(d["company_id"]) : 0;
            UserName = Convert.ToString(d["username"]);
            Email = d.ContainsKey("email") ? Convert.ToString(d["email"]) : string.Empty;
            UserIconImageSource = Common.GetCompanyUserImageSource(ID.ToString(), d.ContainsKey("icon_filename") ? Convert.ToString(d["icon_filename"]) : string.Empty);
            GroupAdmin = d.ContainsKey("is_admin") && Convert.ToBoolean(d["is_admin"]);
        }

        /// <summary>
        /// The other user of a contact.
        /// </summary>
        public GroupMember(ContactTarget target)
        {
            ID = target.ContactUserID;
            CompanyID = target.ContactCompanyID;
            UserName = target.ContactUserName;
            Email = target.ContactEmail;
            UserIconImageSource = Common.GetCompanyUserImageSource(target.ContactUserID.ToString(), target.ContactIconFilename);
        }
    }
}
