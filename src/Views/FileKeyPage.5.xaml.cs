using AutoMapper;
using ChatPointX.Enums;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Settings;
using ChatPointX.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FileKeyPage : ContentPage, IDestructible{
	}
}
