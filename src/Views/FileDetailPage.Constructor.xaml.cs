/*
 * Builds the file detail page from its compiled XAML, then gives the list a row template made by
 * DownloadStatusCellTemplate, which is handed the list and the page to look into.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileDetailPage : ContentPage, IDestructible
    {
        public FileDetailPage()
        {
            InitializeComponent();
            lstView.ItemTemplate = new DataTemplate(() => new DownloadStatusCellTemplate { parentValues = new object[] { lstView, this } }.LoadDataTemplate());
        }

        void IDestructible.Destroy()
        {
        }
    }
}
