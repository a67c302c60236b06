using ChatPointX.Controls.FormsPlugin.Iconize;
using ChatPointX.Core.Dashboard;
using ChatPointX.Core.Dashboard.Groups;
using ChatPointX.Core.Groups;
using ChatPointX.Core.Helpers;
using ChatPointX.Core.Settings;
using ChatPointX.HybridWebView.Abstraction;
using ChatPointX.Models;
using ChatPointX.Resx;
using Prism.AppModel;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extended;


namespace ChatPointX.Views
{
    public partial class GroupMainPage : ContentPage, IDestructible
    {
    }
}
