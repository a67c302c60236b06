/*
 * Xamarin.Forms page whose layout is defined in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AddChatGroupPage : global::Xamarin.Forms.ContentPage
  {
    public AddChatGroupPage()
    {
      // Builds the XAML-defined controls; code touching them must run after this.
      this.InitializeComponent();
    }

    ~AddChatGroupPage()
    {
    }
  }
}
