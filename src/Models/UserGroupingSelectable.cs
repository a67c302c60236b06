/*
 * An observable list of selectable users that carries a group name, set by the constructor and
 * kept next to its items.
 */
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Essentials;
using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    public class UserGroupingSelectable : System.Collections.ObjectModel.ObservableCollection<Selectable<User>>
    {
        public string GroupName { get; set; }
        public UserGroupingSelectable(string groupName)
        {
            GroupName = groupName;
        }
    }
}
