/*
 * Code-behind for a Xamarin.Forms page that highlights whichever picker or date picker has focus,
 * lets the back button close an open result panel or editor before leaving the page, and clears
 * the navigation title view when Prism destroys the page. Focus handlers save a control's colors
 * into fields shared by all controls of that kind, and unfocus handlers restore them, so correct
 * restoring relies on each unfocus arriving before the next focus of the same kind.
 */
using ChatPointX.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeywordsMatrixPage : ContentPage, Prism.Navigation.IDestructible
    {
        Xamarin.Forms.Color prev_picker_background_color, prev_picker_text_color;
        private Xamarin.Forms.Color prev_datepicker_background_color;
        private Xamarin.Forms.Color prev_datepicker_text_color;
        public KeywordsMatrixPage()
        {
            InitializeComponent();
            // The cell template is given this page through root, and its LoadDataTemplate method
            // then serves as the factory for each result row.
            calculationResultListView.ItemTemplate = new DataTemplate(new CalculationResultCellTemplate { root = this }.LoadDataTemplate);
        }

        private void Picker_Focused(object sender, FocusEventArgs e)
        {
            var s = (Picker)sender;
            // The current colors are saved before the highlight so that Picker_Unfocused can put
            // them back.
            prev_picker_text_color = s.TextColor;
            prev_picker_background_color = s.BackgroundColor;
            s.BackgroundColor = Color.FromHex("#ffff11");
            s.TextColor = Color.Black;
        }

        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            Picker s = (Picker)sender;
            s.BackgroundColor = prev_picker_background_color;
            s.TextColor = prev_picker_text_color;
        }


        private void DatePicker_Focused(object sender, FocusEventArgs e)
        {
            DatePicker s = (DatePicker)sender;
            prev_datepicker_text_color = s.TextColor;
            prev_datepicker_background_color = s.BackgroundColor;
            s.BackgroundColor = Color.FromHex("#ffff11");
            s.TextColor = Color.Black;
        }

        private void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            DatePicker s = (DatePicker)sender;
            s.BackgroundColor = prev_datepicker_background_color;
            s.TextColor = prev_datepicker_text_color;
        }

        protected override bool OnBackButtonPressed()
        {
            // The cast assumes the binding context is a KeywordsMatrixPageViewModel and throws if
            // it is not.
            KeywordsMatrixPageViewModel vm = (KeywordsMatrixPageViewModel)base.BindingContext;
            // The result panel is checked first, so if both it and the editor are open, one press
            // hides only the result. Returning true keeps the page open.
            if (vm.IsCalculationResultVisible)
            {
                vm.HideCalculation();
                return true;
            }
            if (vm.IsEditorVisible)
            {
                vm.HideEditor();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        void Prism.Navigation.IDestructible.Destroy()
        {
            try
            {
                // Any exception while clearing the title view is swallowed so that Destroy still
                // completes.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception) { }
        }

        ~KeywordsMatrixPage()
        {
        }
    }
}
