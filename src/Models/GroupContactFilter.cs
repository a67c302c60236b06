using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace ChatPointX.Models
{
    /// <summary>
    /// The groups and contacts a search is limited to, as picked on GroupContactSelectionPage:
    /// Apply turns the picked ones into the group ids and the text a search page shows; IsConfirmed
    /// tells the page coming back that the picker was confirmed.
    /// </summary>
    public class GroupContactFilter : BindableBase
    {
        public List<ChatGroup> Groups { get; set; } = new List<ChatGroup>();
        public List<ChatGroup> Contacts { get; set; } = new List<ChatGroup>();
        public List<long> GroupIDs { get; set; } = new List<long>();
        private string _description = i18n.AppResources.AllGroups;
        public string Description { get { return _description; } set { SetProperty(ref _description, value); } }
        public bool IsConfirmed { get; set; }

        public void Reset()
        {
            Groups.Clear();
            Contacts.Clear();
            GroupIDs = new List<long>();
            Description = i18n.AppResources.AllGroups;
            IsConfirmed = false;
        }

        public void Apply()
        {
            var picked = Groups.Concat(Contacts).ToList();
            GroupIDs = picked.Select(x => x.GroupID).ToList();
            Description = picked.Count == 0 ? i18n.AppResources.AllGroups : string.Join(", ", picked.Select(x => x.GroupName));
            IsConfirmed = true;
        }
    }
}
