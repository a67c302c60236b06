using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchMessageResultPage : ContentPage, IDestructible
    {
        public SearchMessageResultPage ()
		{
			try
			{
                // Builds the compiled XAML controls; named elements from the XAML are unset until
                // this runs.
                InitializeComponent();
            }
			catch (Exception ex)
			{

					throw;
			}		
		}
				
    }
}
