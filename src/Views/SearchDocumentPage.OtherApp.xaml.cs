/*
 * Code-behind for a search page that shows upload-time entries in a list. When the page appears,
 * it takes its view model from the BindingContext and asks it to refresh the upload times for the
 * current font setting. LoadDataTemplate builds the list's item template in code. Each row is a
 * grid with a calendar icon and a bound header label, and has a tap command and theme-dependent
 * highlight triggers. The template only takes effect once LoadDataTemplate has been called.
 */
using ChatPointX.Models;
using ChatPointX.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using ChatPointX.ViewModels;
using Prism.Services;
using FFImageLoading.Forms;
using XamEffects;
using ChatPointX.Controllers;
using ChatPointX.Services.Chat;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDocumentPage : ContentPage
    {
        /// <summary>
        /// Stays null until OnAppearing first runs, so use it only after the page has appeared.
        /// </summary>
        public SearchDocumentPage_VM m_vm;
        public SearchDocumentPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cast gives null if the BindingContext is not a SearchDocumentPage_VM, and the
            // next call would then throw, so the view model must be bound before the page appears.
            m_vm = BindingContext as SearchDocumentPage_VM;
            m_vm.RefreshUploadTimeForFontSetting();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        public void LoadDataTemplate()
        {
            // Replaces any ItemTemplate on lstViewUploadTime; the factory runs once for each cell,
            // so every row gets its own grid, gesture and triggers.
            this.lstViewUploadTime.ItemTemplate = new DataTemplate(() => {
                Grid grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                // Fixed 100-unit icon column; the star column gives the label all remaining width,
                // in a single 45-unit row.
                grid.ColumnDefinitions.Add(new ColumnDefinition {
                    Width = new GridLength(100)
                });
                grid.ColumnDefinitions.Add(new ColumnDefinition {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                grid.RowDefinitions.Add(new RowDefinition {
                    Height = new GridLength(45)
                });

                var gestureRecognizer = new TapGestureRecognizer();
                // A cell's BindingContext is its item, so the command is reached through the list
                // view's own BindingContext, the page view model.
                gestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.UploadTimeItemTappedCommand", source: lstViewUploadTime));
                // The "." path passes the tapped item itself as the command parameter.
                gestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(gestureRecognizer);

                // A Binding with a Source and no Path yields the source value, so this condition
                // compares Settings.Theme with "0".
                var selectedStateBinding = new BindingCondition() {
                    Binding = new Binding() { Source = Settings.Theme, },
                    Value = "0"
                };
                var selectedStateBinding2 = new BindingCondition() {
                    Binding = new Binding() { Path = "Selected", },
                    Value = "True"
                };
                // The background is set only while both conditions match: theme "0" and the item's
                // Selected is true.
                var multiTrigger = new MultiTrigger(typeof(Grid));
                multiTrigger.Conditions.Add(selectedStateBinding);
                multiTrigger.Conditions.Add(selectedStateBinding2);
                multiTrigger.Setters.Add(new Setter()
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.FromHex("#ccccff")
                });
                grid.Triggers.Add(multiTrigger);

                var selectedStateBinding_2 = new BindingCondition() {
                    Binding = new Binding() { Source = Settings.Theme, },
                    Value = "1"
                };
                var selectedStateBinding2_2 = new BindingCondition() {
                    Binding = new Binding() { Path = "Selected", },
                    Value = "True"
                };
                var multiTrigger_2 = new MultiTrigger(typeof(Grid));
                multiTrigger_2.Conditions.Add(selectedStateBinding_2);
                multiTrigger_2.Conditions.Add(selectedStateBinding2_2);
                // Theme "1" uses the same #ccccff highlight as theme "0".
                multiTrigger_2.Setters.Add(new Setter()
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.FromHex("#ccccff")
                });
                grid.Triggers.Add(multiTrigger_2);

                var selectedStateBinding_3 = new BindingCondition() {
                    Binding = new Binding() { Source = Settings.Theme, },
                    Value = "2"
                };
                var selectedStateBinding2_3 = new BindingCondition() {
                    Binding = new Binding() { Path = "Selected", },
                    Value = "True"
                };
                var multiTrigger_3 = new MultiTrigger(typeof(Grid));
                multiTrigger_3.Conditions.Add(selectedStateBinding_3);
                multiTrigger_3.Conditions.Add(selectedStateBinding2_3);
                // Theme "2" uses a different highlight colour; for any other theme value no
                // trigger matches and selected rows keep their default background.
                multiTrigger_3.Setters.Add(new Setter()
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.FromHex("#888822")
                });
                grid.Triggers.Add(multiTrigger_3);

                var image = new Image {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Source = "cp_calendar2",
                    
                };
                grid.Children.Add(image, 0, 0);

                var stkHeaderAndBody = new StackLayout {
                    
                };
                Grid.SetRow(stkHeaderAndBody, 0);
                Grid.SetColumn(stkHeaderAndBody, 1);

                var lblHeader = new Label {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                lblHeader.SetBinding(Label.TextProperty, new Binding("Data.Value"));
                lblHeader.VerticalOptions = LayoutOptions.CenterAndExpand;
                // A dynamic resource, so the label picks up a new style if
                // ViewCellHeaderLabelStyle is replaced at run time.
                lblHeader.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
                stkHeaderAndBody.Children.Add(lblHeader);
                grid.Children.Add(stkHeaderAndBody, 1, 0);
                return new ViewCell() { View = grid };});
        }
    }
}
