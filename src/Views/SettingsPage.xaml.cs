/*
 * Settings page whose pickers show a yellow background with black text while focused, then go
 * transparent with text colored by the stored theme when focus leaves.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        void Picker_Focused(object sender, FocusEventArgs e)
        {
            var thePicker = sender as Picker;
            thePicker.BackgroundColor = Color.FromHex("#bbbb11");
            thePicker.TextColor = Color.Black;
        }

        void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            var thePicker = sender as Picker;
            thePicker.BackgroundColor = Color.Transparent;
            // Theme "2" gives white text and any other value gives black; lang_picker is recolored
            // the same way whichever picker lost focus.
            thePicker.TextColor = Helpers.Settings.Theme == "2" ? Color.White : Color.Black;
            lang_picker.TextColor = Helpers.Settings.Theme == "2" ? Color.White : Color.Black;
        }

        ~SettingsPage()
        {
        }
    }
}
