using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http.Headers;
using Prism.Navigation;
using Prism.Services;
using Plugin.Multilingual;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDocumentResultPage : ContentPage, IDestructible
    {
        public SearchDocumentResultPage()
        {
            InitializeComponent();
            lstView.ItemTemplate = (DataTemplate)LoadDataTemplate();
            lstViewAction.ItemTemplate = new DataTemplate(LoadActionDataTemplate);
            // The keywords matrix item (the third) is offered only on plans that include it.
            if (!((ViewModels.SearchDocumentResultPageViewModel)BindingContext).IsKeywordsMatrixEntryVisible)
            {
                ToolbarItems.RemoveAt(2);
            }
        }

        /// <summary>
        /// Prism calls this when the page is removed from navigation; setting the title view to
        /// null clears the custom title bar.
        /// </summary>
        void IDestructible.Destroy()
        {
            try
            {
                NavigationPage.SetTitleView(this, null);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
