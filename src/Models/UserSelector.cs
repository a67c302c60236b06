using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ChatPointX.Models
{
    /// <summary>
    /// What a caller hands to UserSelectionPage and reads back after it: the users picked there,
    /// which users the list offers, and whether the pick was confirmed.
    /// </summary>
    public class UserSelector
    {
        public bool AllowMultipleSelect { get; set; }
        public bool IncludeCurrentUser { get; set; }
        public bool ShowExternalUser { get; set; }
        public bool ShowInactiveUser { get; set; }
        public string Description { get; set; } = string.Empty;
        public List<long> UserIDs { get; set; } = new List<long>();
        public ObservableCollection<User> Users { get; set; } = new ObservableCollection<User>();
        public bool IsConfirmed { get; set; }

        public void Reset()
        {
            Users = new ObservableCollection<User>();
            UserIDs = new List<long>();
            Description = string.Empty;
            IsConfirmed = false;
        }

        /// <summary>Confirms the pick: the ids and the description follow the picked users.</summary>
        public void Apply()
        {
            UserIDs = Users.Select(u => u.ID).ToList();
            Description = string.Join(", ", Users.Select(u => u.UserName));
            IsConfirmed = true;
        }
    }
}
