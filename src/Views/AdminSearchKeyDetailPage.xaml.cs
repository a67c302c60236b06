/*
 * Code-behind for an admin page that highlights whichever Picker gains focus in yellow with black
 * text, restores its earlier colors when focus leaves, and clears the navigation title view when
 * Prism destroys the page.
 */
using System;
using Xamarin.Forms;
using Prism.Navigation;

namespace ChatPointX.Views
{
    public partial class AdminSearchKeyDetailPage : ContentPage, IDestructible
    {
        /// <summary>
        /// One saved pair is shared by every picker wired to these handlers, so Picker_Unfocused
        /// restores whatever the latest Picker_Focused call stored.
        /// </summary>
        Color prev_picker_background_color;
        Color prev_picker_text_color;
        void Picker_Focused(object sender, FocusEventArgs e)
        {
            var Picker = (Picker)sender;
            prev_picker_text_color = Picker.TextColor;
            prev_picker_background_color = (Color)Picker.BackgroundColor;
            Picker.BackgroundColor = Color.FromHex("#ffff11");
            Picker.TextColor = Color.Black;
        }
        void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            var Picker = (Picker)sender;
            Picker.BackgroundColor = prev_picker_background_color;
            Picker.TextColor = prev_picker_text_color;
        }
        public AdminSearchKeyDetailPage()
        {
            InitializeComponent();
        }

        void IDestructible.Destroy()
        {
            try
            {
                // Any exception from clearing the title view is discarded so teardown still
                // finishes.
                NavigationPage.SetTitleView(this, null);
                
            }
            catch (Exception)
            {
            }
        }

        ~AdminSearchKeyDetailPage()
        {
        }
    }
}
