/*
 * Builds the page in code: a title bar of view-model-bound buttons above a grouped list filling a
 * grid.
 */
using ChatPointX.Helpers;
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class FileKeyPage : ContentPage, IDestructible
    {
        private FileKeyPage file_info_page;
        private PlatformDependentListView lstView;

        /// <summary>
        /// Registers the page and list in the name scope before building the layout and view-model
        /// bindings.
        /// </summary>
        private void InitializeComponent()
        {
            string Translate(string key) => (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

            var listView = new PlatformDependentListView();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("file_info_page", this);
            if (StyleId == null)
            {
                StyleId = "file_info_page";
            }
            nameScope.RegisterName("lstView", listView);
            if (listView.StyleId == null)
            {
                listView.StyleId = "lstView";
            }
            file_info_page = this;
            lstView = listView;

            Resources = new ResourceDictionary();
            Resources.Add("negator", new NegateBooleanConverter());

            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            Title = Translate("SearchKey");
            SetDynamicResource(StyleProperty, "ContentPageStyle");

            // Title bar
            var titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40d,
                Margin = new Thickness(1d),
                Spacing = 20d
            };

            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var lblHeader = new Label
            {
                Text = Translate("SearchKey"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18d,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            headerLayout.Children.Add(lblHeader);

            var lblSearchCount = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15d,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            lblSearchCount.SetBinding(Label.TextProperty, new Binding("IDs.Count", stringFormat: Translate("UpdateSearchKeyFileCountDisplay")));
            lblSearchCount.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IDs.Count"),
                Value = "1",
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            });
            headerLayout.Children.Add(lblSearchCount);
            titleLayout.Children.Add(headerLayout);

            var btnClear = new Button
            {
                Text = Translate("Clear"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.FromHex("#FFFFCC"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 13d
            };
            btnClear.SetBinding(Button.CommandProperty, new Binding("ClearCommand"));
            btnClear.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
            titleLayout.Children.Add(btnClear);

            var btnReset = new Button
            {
                Text = Translate("Undo"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.FromHex("#FFFFCC"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 13d
            };
            btnReset.SetBinding(Button.CommandProperty, new Binding("ResetCommand"));
            btnReset.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
            btnReset.SetBinding(VisualElement.IsEnabledProperty, new Binding("UpdateSearchKey"));
            titleLayout.Children.Add(btnReset);

            var btnSave = new Button
            {
                Text = Translate("Save"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.FromHex("#FFFF88"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15d
            };
            btnSave.SetBinding(Button.CommandProperty, new Binding("SaveCommand"));
            btnSave.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
            btnSave.SetBinding(VisualElement.IsEnabledProperty, new Binding("UpdateSearchKey"));
            titleLayout.Children.Add(btnSave);

            NavigationPage.SetTitleView(this, titleLayout);

            // Content
            var lstGrid = new Grid
            {
                ColumnSpacing = 5d,
                RowSpacing = 5d
            };
            lstGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            lstGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("100") });
            lstGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("GroupItems"));
            listView.SetDynamicResource(VisualElement.StyleProperty, "ListViewUnevenRowStyle");
            Grid.SetColumn(listView, 0);
            Grid.SetRow(listView, 0);
            Grid.SetColumnSpan(listView, 2);
            listView.IsGroupingEnabled = true;
            listView.SeparatorVisibility = SeparatorVisibility.None;

            var layoutHeader = new StackLayout();
            layoutHeader.SetDynamicResource(VisualElement.StyleProperty, "ContentPageStyle");

            var lblColumnTitle = new Label { Text = "" };
            lblColumnTitle.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            lblColumnTitle.XAlign = TextAlignment.Center;
            lblColumnTitle.YAlign = TextAlignment.Center;
            lblColumnTitle.Font = Font.SystemFontOfSize(13d, FontAttributes.Bold);
            lblColumnTitle.HeightRequest = 1d;
            layoutHeader.Children.Add(lblColumnTitle);

            var activityIndicator = new ActivityIndicator
            {
                Color = Color.Blue,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 80d
            };
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            layoutHeader.Children.Add(activityIndicator);

            listView.Header = layoutHeader;
            listView.GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate);
            listView.ItemTemplate = new DataTemplate(CreateItemContent);

            var itemTappedBehavior = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ItemTappedCommand"));
            listView.Behaviors.Add(itemTappedBehavior);

            listView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };

            lstGrid.Children.Add(listView);
            Content = lstGrid;
        }
    }
}
