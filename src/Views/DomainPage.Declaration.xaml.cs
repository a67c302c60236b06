using ChatPointX.Views;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views {
	public partial class DomainPage : ContentPage, Prism.Navigation.IDestructible {
	}
}
