/*
 * Holds a bindable list of User items under a group name set at construction.
 */
using System.Collections.ObjectModel;

namespace ChatPointX.Models
{
    public class DomainUserGroup : ObservableCollection<User>
    {
        public string GroupName { get; set; }
        public DomainUserGroup(string groupName)
        {
            GroupName = groupName;
        }
    }
}
