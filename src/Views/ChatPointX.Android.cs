namespace ChatPointX.Views
{
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class FileVersionPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
	{
	}
}
