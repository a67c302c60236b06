/*
 * An observable list of selectable chat groups that also carries a group name and an icon image
 * source, both set by the constructor and freely settable afterward.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Xamarin.Essentials;
using ChatPointX.Helpers;
using ChatPointX.i18n;

namespace ChatPointX.Models
{
    public class ChatGroupGroupSelectable : ObservableCollection<Selectable<ChatGroup>>
    {
        public string GroupName { get; set; }
        public string GroupIconImageSource { get; set; }
        public ChatGroupGroupSelectable(string groupName, string groupIconImageSource)
        {
            GroupName = groupName;
            GroupIconImageSource = groupIconImageSource;
        }
    }
}
