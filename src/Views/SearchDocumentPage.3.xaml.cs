using System.Collections.Generic;
using ChatPointX.Utils;
using ChatPointX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDocumentPage : ContentPage
    {
        private IList<string> yourDataList;
        public SearchDocumentPage()
        {
            // Builds the controls from the compiled markup; named elements stay null until it
            // runs.
            InitializeComponent();
        }

    }
}
