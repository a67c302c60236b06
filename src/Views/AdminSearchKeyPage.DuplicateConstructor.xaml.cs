/*
 * Part of a XAML-compiled Xamarin.Forms page class; its constructor builds the page's visual tree
 * from the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using ChatPointX.ViewModels;
using ChatPointX.Models;
using ChatPointX.i18n;
using Forms9Patch;
using Plugin.Media.Abstractions;
using Plugin.ImageEdit.Abstractions;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminSearchKeyPage : ContentPage, IDestructible
    {
        public AdminSearchKeyPage()
        {
            // Creates the elements declared in XAML and assigns the named ones, so nothing may use
            // them before this call.
            InitializeComponent();
        }
    }
}
