namespace ChatPointX.Models
{
    /// <summary>
    /// A member of a chat group.
    /// </summary>
    public class GroupMember
    {
        /// <summary>When the member joined, local time as "yyyy-MM-dd HH:mm:ss".</summary>
        public string CreatedDate { get; set; }
    }
}
