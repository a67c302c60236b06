using System.Collections.Generic;

namespace ChatPointX.Models
{
    /// <summary>
    /// Which kinds of user (User.UserType) the administration's user list shows; none chosen shows all.
    /// </summary>
    public class AdminUserListTypeFilter
    {
        public List<string> UserTypes { get; } = new List<string>();

        public bool Satisfy(User user) => UserTypes.Count == 0 || UserTypes.Contains(user.UserType);

        public void Reset() => UserTypes.Clear();
    }
}
