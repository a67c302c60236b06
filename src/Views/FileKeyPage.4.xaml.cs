using ChatPointX.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileKeyPage : ContentPage, Prism.Navigation.IDestructible
    {
        public FileKeyPage()
        {
            InitializeComponent();
        }

        public void Destroy()
        {
        }

        // Group header cell of the search key list.
        private ViewCell LoadGroupHeaderTemplate()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // A dynamic resource lets the style change at runtime and does not fail when the key
            // is absent.
            header.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
            Grid.SetColumn(header, 0);
            Grid.SetRow(header, 0);

            var tapGesture = new TapGestureRecognizer();
            // Inside a cell the binding context is the group item, so the command is reached
            // through the list view's BindingContext (the page view model). The group item itself
            // goes as the parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExpandCollapseSearchKeyGroupCommand", source: lstView));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            // The header tap toggles the group, while the buttons set a fixed state. A button tap
            // is handled by the button rather than also toggling through the header.
            header.GestureRecognizers.Add(tapGesture);

            var expandButton = CreateGroupHeaderButton("+");
            expandButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ExpandSearchKeyGroupCommand", source: lstView));
            expandButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            expandButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCollapsed"));
            header.Children.Add(expandButton);

            var collapseButton = CreateGroupHeaderButton("-");
            collapseButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CollapseSearchKeyGroupCommand", source: lstView));
            collapseButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // The collapse button reuses IsCollapsed through the "negator" converter, so exactly
            // one of + and - shows. If the key is absent, the converter is null and both buttons
            // show together.
            collapseButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCollapsed", converter: (IValueConverter)FindStaticResource("negator")));
            header.Children.Add(collapseButton);

            var groupNameLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                Margin = new Thickness(0, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            groupNameLabel.SetBinding(Label.TextProperty, new Binding("GroupName"));
            groupNameLabel.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
            header.Children.Add(groupNameLabel);

            grid.Children.Add(header);

            // A fixed cell height of 40 leaves room for the 38-high buttons.
            return new ViewCell
            {
                Height = 40,
                View = grid
            };
        }

        private static Button CreateGroupHeaderButton(string text)
        {
            return new Button
            {
                Text = text,
                BackgroundColor = Color.FromHex("#888888"),
                TextColor = Color.Black,
                CornerRadius = 0,
                FontSize = 15,
                WidthRequest = 22,
                HeightRequest = 38,
                Padding = new Thickness(2),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

        /// <summary>
        /// Looks in the page resources first, then the application resources, so a page entry
        /// overrides an app-wide one. Returns null when neither has the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
