/*
 * Code-behind for a XAML page that highlights a Picker or DatePicker while it has focus and puts
 * back its earlier colors when focus leaves. When Prism destroys the page, it clears the page's
 * navigation title view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using Prism.Mvvm;
using System;
using ChatPointX.Views;
using ChatPointX.Helpers;
using Xamarin.Essentials;
using ChatPointX.ViewModels;
using ChatPointX.Models;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileKeyPage : ContentPage , IDestructible
    {
        /// <summary>
        /// There is one saved color pair per control kind, shared by every control wired to these
        /// handlers. Each Unfocused restores whatever the latest Focused of that kind stored.
        /// </summary>
        Color prev_picker_background_color;
        Color prev_picker_text_color;
        Color prev_datepicker_background_color;
        Color prev_datepicker_text_color;

        public FileKeyPage()
        {
            InitializeComponent();
        }

        private void Picker_Focused(object sender, FocusEventArgs e)
        {
            var picker = ((Picker)sender);
            // The current colors are saved before the highlight overwrites them, and Unfocused
            // relies on this having run first.
            this.prev_picker_text_color = picker.TextColor;
            this.prev_picker_background_color = picker.BackgroundColor;
            picker.BackgroundColor = Color.FromHex("#ffff11");
            picker.TextColor = Color.Black;
        }

        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            var picker = ((Picker)sender);
            picker.BackgroundColor = this.prev_picker_background_color;
            picker.TextColor = this.prev_picker_text_color;
        }

        private void DatePicker_Focused(object sender, FocusEventArgs e)
        {
            var datepicker = ((DatePicker)sender);
            // These are the same save-then-highlight steps as in Picker_Focused. They use separate
            // fields, so pickers and date pickers never overwrite each other's saved colors.
            this.prev_datepicker_text_color = datepicker.TextColor;
            this.prev_datepicker_background_color = datepicker.BackgroundColor;
            datepicker.BackgroundColor = Color.FromHex("#ffff11");
            datepicker.TextColor = Color.Black;
        }

        private void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            var datepicker = ((DatePicker)sender);
            datepicker.BackgroundColor = this.prev_datepicker_background_color;
            datepicker.TextColor = this.prev_datepicker_text_color;
        }

        void Prism.Navigation.IDestructible.Destroy()
        {
            try
            {
                // Any exception from clearing the title view is swallowed, so Destroy never
                // throws.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {

            }
        }

        ~FileKeyPage()
        {
        }
    }
}
