/*
 * Loads the page's XAML, then sets the action list's item template in code.
 */
using Prism.Navigation;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class FileVersionPage : ContentPage, IDestructible
    {
        public FileVersionPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns lstViewAction from the XAML.
            lstViewAction.ItemTemplate = CreateActionItemTemplate();
        }

        void IDestructible.Destroy()
        {
        }
    }
}
