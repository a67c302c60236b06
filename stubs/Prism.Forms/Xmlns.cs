// Stand-in for Prism.Forms' assembly attributes: the http://prismlibrary.com XAML namespace, and the Unity stand-in's access.
using System.Runtime.CompilerServices;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Behaviors")]
[assembly: InternalsVisibleTo("Prism.Unity.Forms")]
