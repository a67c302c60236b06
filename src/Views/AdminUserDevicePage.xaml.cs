/*
 * Code-behind for a XAML-compiled content page that only loads its markup-defined controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminUserDevicePage : ContentPage
	{	
		public AdminUserDevicePage ()
		{
			InitializeComponent ();
		}

		~AdminUserDevicePage ()
		{
		}
	}
}
