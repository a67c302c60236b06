using System.Collections.ObjectModel;
using Prism.Navigation;
using Xamarin.Forms;
using ChatPointX.Model;
using ChatPointX.i18n;
using ChatPointX.Model.Extension;

namespace ChatPointX.Views
{
    public partial class FileVersionPage : ContentPage, IDestructible
    {
        /// <summary>
        /// ObservableCollection raises change notifications, so views bound to it refresh when
        /// items are added or removed.
        /// </summary>
        ObservableCollection<ChatPointFileComparer.Diff> MotherCollection;
        ChatPointFileComparer.Diff Mother;
        public FileVersionPage()
        {

        }
    }
}
