namespace ChatPointX.Views
{
	public partial class FileVersionPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
	{
	}
}
