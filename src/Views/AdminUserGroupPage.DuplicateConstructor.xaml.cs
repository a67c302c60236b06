/*
 * Part of a Prism-destructible Xamarin.Forms page whose constructor builds its compiled XAML
 * layout.
 */
using AutoMapper;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminUserGroupPage : ContentPage, IDestructible
	{
		public AdminUserGroupPage()
		{
			// Creates the XAML-declared controls, so named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
