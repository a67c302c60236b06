/*
 * Highlights a date or time picker while it has focus and restores its colors when focus leaves.
 * Each Focused handler saves the sender's colors into fields shared by all pickers of that kind,
 * then applies a fixed highlight. The matching Unfocused handler copies those values back, so it
 * relies on a Focused call for the same picker running first.
 */
using Xamarin.Forms;

namespace ChatPointX.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SearchMessagePage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Set only in DatePicker_Focused. Until then it holds the default Color, which Unfocused
        /// would apply.
        /// </summary>
        private global::Xamarin.Forms.Color prev_datepicker_background_color;
        
        private global::Xamarin.Forms.Color prev_datepicker_text_color;
        
        private global::Xamarin.Forms.Color prev_timepicker_background_color;
        
        private global::Xamarin.Forms.Color prev_timepicker_text_color;
        
        public SearchMessagePage() {
            this.InitializeComponent();
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
        }

        /// <summary>
        /// The colors are saved before they are overwritten. Reversing these steps would save the
        /// highlight instead.
        /// </summary>
        void DatePicker_Focused(object sender, global::Xamarin.Forms.FocusEventArgs e)
        {
            DatePicker datepicker = (DatePicker)sender;
            this.prev_datepicker_text_color = datepicker.TextColor;
            this.prev_datepicker_background_color = datepicker.BackgroundColor;
            datepicker.BackgroundColor = Color.FromHex("#ffff11");
            datepicker.TextColor = Color.Black;
        }

        void DatePicker_Unfocused(object sender, global::Xamarin.Forms.FocusEventArgs e)
        {
            DatePicker datepicker = (DatePicker)sender;
            datepicker.BackgroundColor = this.prev_datepicker_background_color;
            datepicker.TextColor = this.prev_datepicker_text_color;
        }

        /// <summary>
        /// Uses the same save-then-highlight steps as DatePicker_Focused, with the time picker
        /// fields.
        /// </summary>
        void TimePicker_Focused(object sender, global::Xamarin.Forms.FocusEventArgs e)
        {
            TimePicker timepicker = (TimePicker)sender;
            this.prev_timepicker_text_color = timepicker.TextColor;
            this.prev_timepicker_background_color = timepicker.BackgroundColor;
            timepicker.BackgroundColor = Color.FromHex("#ffff11");
            timepicker.TextColor = Color.Black;
        }

        /// <summary>
        /// Restores whatever TimePicker_Focused last saved, which comes from the most recently
        /// focused time picker.
        /// </summary>
        void TimePicker_Unfocused(object sender, global::Xamarin.Forms.FocusEventArgs e)
        {
            TimePicker timepicker = (TimePicker)sender;
            timepicker.BackgroundColor = this.prev_timepicker_background_color;
            timepicker.TextColor = this.prev_timepicker_text_color;
        }

        ~SearchMessagePage() {
        }
    }
}
