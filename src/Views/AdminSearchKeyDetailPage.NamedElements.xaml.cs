using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class AdminSearchKeyDetailPage
    {
        // The elements InitializeComponent (AdminSearchKeyDetailPage.Layout.xaml.cs) makes and names.
        private AdminSearchKeyDetailPage seach_key_detail_page;
        private ListView lstView;

        // The list's row template (AdminSearchKeyDetailPage.Layout.xaml.cs builds it with the page and the elements it looks into).
        private sealed partial class SearchKeyLovCellTemplate
        {
            internal AdminSearchKeyDetailPage root;
            internal object[] parentValues;
        }
    }
}
