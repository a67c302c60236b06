/*
 * Holds a collapsible group of SearchKey items. Collapsing moves every item into a hidden backup
 * list and empties the visible collection. Expanding calls SetSelectedItem on each item and adds
 * it back in its original order. DataList returns whichever list currently holds the items, so
 * callers get the group's full contents in either state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    public class SearchKeyGroup : ObservableRangeCollection<SearchKey>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isCollapsed;

        public long ID { get; set; }
        public string GroupName { get; set; }
        public int Seq { get; set; }

        public bool IsCollapsed
        {
            get { return _isCollapsed; }
            set
            {
                _isCollapsed = value;

                // Setting the same value twice does nothing extra: collapsing an already empty
                // collection copies nothing into the backup, and expanding with an empty backup
                // adds nothing.
                if (_isCollapsed)
                {
                    backup_list.AddRange(this);
                    this.Clear();
                }
                else
                {
                    foreach (SearchKey data in backup_list)
                    {
                        data.SetSelectedItem();
                        this.Add(data);
                    }
                    // Emptying the backup after the restore keeps each item in just one of the two
                    // lists.
                    backup_list.Clear();
                }

                OnPropertyChanged("IsCollapsed");
            }
        }

        protected List<SearchKey> backup_list = new List<SearchKey>();

        public SearchKeyGroup(string groupName)
        {
            GroupName = groupName;
        }
        public SearchKeyGroup(long id, string groupName, int seq)
        {
            ID = id;
            GroupName = groupName;
            Seq = seq;
        }

        public IEnumerable<SearchKey> DataList()
        {
            if (IsCollapsed)
            {
                return backup_list;
            }
            else
            {
                return this;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
