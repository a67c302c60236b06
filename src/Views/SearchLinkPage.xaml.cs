/*
 * Shows a list whose rows come from a cell template, and highlights date and time pickers while
 * they have focus. Focus handlers save a picker's text and background colors into fields and paint
 * it yellow with black text. Unfocus handlers restore the saved colors. Date and time pickers keep
 * separate saved colors.
 */
namespace ChatPointX.Views
{
    using global::ChatPointX.Helpers;
    using global::ChatPointX.Models;
    using global::ChatPointX.Services;
    using global::ChatPointX.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchLinkPage : ContentPage
    {
        /// <summary>
        /// One saved pair per picker kind, shared by every date or time picker wired to these
        /// handlers.
        /// </summary>
        Color prev_datepicker_background_color;
        Color prev_datepicker_text_color;
        Color prev_timepicker_background_color;
        Color prev_timepicker_text_color;

        public SearchLinkPage()
        {
            InitializeComponent();
            // LoadDataTemplate is passed as a factory, so each list row gets its own cell built
            // from it.
            lstView.ItemTemplate = new DataTemplate(new LinkCellTemplate().LoadDataTemplate);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void DatePicker_Focused(object sender, FocusEventArgs e)
        {
            DatePicker picker = (DatePicker)sender;
            // Colors are saved before repainting because the unfocus handler restores exactly
            // these values.
            prev_datepicker_text_color = picker.TextColor;//set for restore when lost focus
            prev_datepicker_background_color = picker.BackgroundColor;
            picker.BackgroundColor = Color.FromHex("#ffff11");
            picker.TextColor = Color.Black;
        }

        private void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            DatePicker picker = (DatePicker)sender;
            // These are the values saved by the most recent date picker focus event.
            picker.BackgroundColor = prev_datepicker_background_color;
            picker.TextColor = prev_datepicker_text_color;
        }

        private void TimePicker_Focused(object sender, FocusEventArgs e)
        {
            TimePicker picker = (TimePicker)sender;
            prev_timepicker_text_color = picker.TextColor;//set for restore when lost focus
            prev_timepicker_background_color = picker.BackgroundColor;
            picker.BackgroundColor = Color.FromHex("#ffff11");
            picker.TextColor = Color.Black;
        }

        private void TimePicker_Unfocused(object sender, FocusEventArgs e)
        {
            TimePicker picker = (TimePicker)sender;
            picker.BackgroundColor = prev_timepicker_background_color;
            picker.TextColor = prev_timepicker_text_color;
        }

        ~SearchLinkPage()
        {
        }
    }
}
