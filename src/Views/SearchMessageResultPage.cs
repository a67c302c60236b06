/*
 * Builds the search-result page in code: a title bar that swaps its label for a filter entry on
 * ShowFilter, a group/contact filter row, and a bound result list with status headers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation;
using ChatPointX.Helpers;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchMessageResultPage : ContentPage, IDestructible
    {
        private Entry filter_bar;
        private Grid MainGrid;
        private ListView lstView;

        private static string Translate(string key)
        {
            // Uses the markup extension outside XAML by calling ProvideValue with a null service
            // provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            var negator = new NegateBooleanConverter();

            Resources = new ResourceDictionary();
            Resources.Add("negator", negator);
            Resources.Add("transformer", new FFImageTransformationConverter());

            ViewModelLocator.SetAutowireViewModel(this, true);
            Title = Translate("SearchResult");
            SetDynamicResource(StyleProperty, "ContentPageStyle");

            // Title bar with the text filter
            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
                Spacing = 10,
                Margin = new Thickness(5)
            };

            var titleLabel = new Label
            {
                Text = Translate("SearchResult"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            titleLabel.SetBinding(IsVisibleProperty, new Binding("ShowFilter", converter: negator));
            titleView.Children.Add(titleLabel);

            filter_bar = new Entry
            {
                StyleId = "filter_bar",
                BackgroundColor = Color.FromHex("#333333"),
                TextColor = Color.FromHex("#FFFFFF"),
                Placeholder = Translate("Filter"),
                PlaceholderColor = Color.FromHex("#AAAAAA"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            filter_bar.SetBinding(Entry.TextProperty, "FilterTerm");
            filter_bar.SetBinding(Entry.ReturnCommandProperty, "ApplyFilterCommand");
            filter_bar.SetBinding(IsVisibleProperty, "ShowFilter");
            titleView.Children.Add(filter_bar);

            var cancelImage = new Image
            {
                Source = "cp_cancel_w.png",
                HeightRequest = 30,
                Aspect = Aspect.AspectFit
            };
            cancelImage.SetBinding(IsVisibleProperty, "ShowFilter");
            var cancelTap = new TapGestureRecognizer { CommandParameter = filter_bar };
            cancelTap.SetBinding(TapGestureRecognizer.CommandProperty, "HideFilterCommand");
            cancelImage.GestureRecognizers.Add(cancelTap);
            titleView.Children.Add(cancelImage);

            var filterImage = new Image
            {
                Source = "cp_filter_w.png",
                HeightRequest = 30,
                Aspect = Aspect.AspectFit
            };
            filterImage.SetBinding(IsVisibleProperty, new Binding("ShowFilter", converter: negator));
            var filterTap = new TapGestureRecognizer { CommandParameter = filter_bar };
            filterTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowFilterCommand");
            filterImage.GestureRecognizers.Add(filterTap);
            titleView.Children.Add(filterImage);

            NavigationPage.SetTitleView(this, titleView);

            // Main layout
            MainGrid = new Grid { StyleId = "MainGrid" };
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Group / contact filter row
            var groupFilterGrid = new Grid
            {
                BackgroundColor = Color.FromHex("#444444"),
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(1)
            };
            Grid.SetRow(groupFilterGrid, 0);
            groupFilterGrid.SetBinding(IsVisibleProperty, "IsGroupContactFilterVisible");
            groupFilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            groupFilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupFilterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            var groupsLabel = new Label
            {
                Text = Translate("Groups"),
                TextColor = Color.FromHex("#FFFFFF"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 5, 5, 5),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(groupsLabel, 0);
            groupFilterGrid.Children.Add(groupsLabel);

            var groupFilterButtonGrid = new Grid();
            Grid.SetRow(groupFilterButtonGrid, 0);
            Grid.SetColumn(groupFilterButtonGrid, 1);

            var groupFilterButton = new Button
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFFF33"),
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                Padding = new Thickness(2)
            };
            groupFilterButton.SetBinding(Button.TextProperty, "GroupContactFilter.Description");
            groupFilterButton.SetBinding(Button.CommandProperty, "ShowGroupContactFilterCommand");
            groupFilterButton.SetBinding(IsVisibleProperty, new Binding("IsLoading", converter: negator));
            groupFilterButtonGrid.Children.Add(groupFilterButton);
            groupFilterGrid.Children.Add(groupFilterButtonGrid);

            MainGrid.Children.Add(groupFilterGrid);

            // Result list
            lstView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = "lstView",
                HasUnevenRows = true,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(lstView, 1);
            lstView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Items");
            lstView.SetDynamicResource(StyleProperty, "ListViewUnevenRowStyle");
            lstView.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.RowAnimationsEnabledProperty, false);

            var header = new StackLayout { Margin = new Thickness(0) };

            var spacerLabel = new Label
            {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 1
            };
            spacerLabel.SetDynamicResource(StyleProperty, "ListViewHeaderLabelStyle");
            header.Children.Add(spacerLabel);

            var loadingLabel = new Label
            {
                Text = Translate("LoadingMessage"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 100
            };
            loadingLabel.SetDynamicResource(StyleProperty, "ListViewHeaderLabelStyle");
            loadingLabel.SetBinding(IsVisibleProperty, "IsLoading");
            header.Children.Add(loadingLabel);

            var notFoundLabel = new Label
            {
                Text = Translate("MessageNotFound"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 100
            };
            notFoundLabel.SetDynamicResource(StyleProperty, "ListViewHeaderLabelStyle");
            notFoundLabel.SetBinding(IsVisibleProperty, "IsMessageNotFound");
            header.Children.Add(notFoundLabel);

            lstView.Header = header;

            lstView.ItemTemplate = new DataTemplate(LoadResultItemTemplate);

            var itemTappedBehavior = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
            lstView.Behaviors.Add(itemTappedBehavior);

            lstView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };

            MainGrid.Children.Add(lstView);

            Content = MainGrid;
        }
    }
}
