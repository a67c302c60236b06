/*
 * Declares a private list-of-strings field on the partial SearchDocumentPage content page.
 */
using System.Collections.Generic;
using ChatPointX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class SearchDocumentPage : ContentPage
    {
        private IList<string> yourDataList;

    }
}
