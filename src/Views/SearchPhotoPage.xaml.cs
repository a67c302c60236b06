/*
 * Builds the photo search page in code: toolbar commands, group filter, a search box with a
 * floating hint list, a result list, and an upgrade panel shown only when photo search is not
 * allowed.
 */
using ChatPointX.Helpers;
using Prism.Behaviors;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class SearchPhotoPage : global::Xamarin.Forms.ContentPage
    {
        private ToolbarItem Reset;
        private ToolbarItem Search;
        private Entry SearchTextEntry;
        private ListView lstView;
        private ListView lstViewSearchHint;

        /// <summary>
        /// The hint list shares grid row 2 with the result list and is added after it, so it draws
        /// over the results while visible.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            resources.Add("negator", new NegateBooleanConverter());
            resources.Add("transformer", new FFImageTransformationConverter());
            Resources = resources;
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            Title = TranslateText("Photo");
            SetDynamicResource(VisualElement.StyleProperty, "ContentPageStyle");

            Reset = new ToolbarItem
            {
                Text = TranslateText("Reset"),
                IconImageSource = "cp_reset_w.png",
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            Reset.SetBinding(MenuItem.CommandProperty, "ResetCommand");
            ToolbarItems.Add(Reset);

            Search = new ToolbarItem
            {
                Text = TranslateText("Search"),
                IconImageSource = "cp_play_w.png",
                Priority = 1,
                Order = ToolbarItemOrder.Primary
            };
            Search.SetBinding(MenuItem.CommandProperty, "SearchCommand");
            ToolbarItems.Add(Search);

            var mainGrid = new Grid();
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Group filter bar
            var groupGrid = new Grid
            {
                BackgroundColor = Color.FromHex("#444444"),
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(1)
            };
            Grid.SetRow(groupGrid, 0);
            groupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            groupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            var groupsLabel = new Label
            {
                Text = TranslateText("Groups"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 5, 5, 5),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(groupsLabel, 0);
            groupGrid.Children.Add(groupsLabel);

            var groupFilterGrid = new Grid();
            Grid.SetRow(groupFilterGrid, 0);
            Grid.SetColumn(groupFilterGrid, 1);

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
            groupFilterGrid.Children.Add(groupFilterButton);
            groupGrid.Children.Add(groupFilterGrid);
            mainGrid.Children.Add(groupGrid);

            // Search input
            var searchGrid = new Grid
            {
                ColumnSpacing = 0,
                Margin = new Thickness(10, 10, 10, 0)
            };
            Grid.SetColumn(searchGrid, 0);
            Grid.SetRow(searchGrid, 1);
            searchGrid.SetBinding(VisualElement.IsVisibleProperty, "IsPhotoSearchAllowed");
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            SearchTextEntry = new Entry
            {
                Placeholder = TranslateText("InputSearchText"),
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(SearchTextEntry, 0);
            Grid.SetRow(SearchTextEntry, 0);
            SearchTextEntry.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            SearchTextEntry.SetBinding(Entry.TextProperty, "SearchText");

            var focusedBehavior = new EventToCommandBehavior { EventName = "Focused" };
            focusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SearchTextEntryFocusedCommand");
            SearchTextEntry.Behaviors.Add(focusedBehavior);

            var unfocusedBehavior = new EventToCommandBehavior { EventName = "Unfocused" };
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SearchTextEntryUnfocusedCommand");
            SearchTextEntry.Behaviors.Add(unfocusedBehavior);

            var textChangedBehavior = new EventToCommandBehavior { EventName = "TextChanged" };
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SearchTextEntryTextChangedCommand");
            SearchTextEntry.Behaviors.Add(textChangedBehavior);
            searchGrid.Children.Add(SearchTextEntry);

            var exactMatchFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.LightBlue,
                HasShadow = false,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(exactMatchFrame, 1);
            Grid.SetColumnSpan(exactMatchFrame, 2);
            Grid.SetRow(exactMatchFrame, 0);
            searchGrid.Children.Add(exactMatchFrame);

            var exactMatchLabel = new Label
            {
                Text = TranslateText("ExactMatch"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 12,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(exactMatchLabel, 1);
            Grid.SetRow(exactMatchLabel, 0);
            exactMatchLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            searchGrid.Children.Add(exactMatchLabel);

            var exactMatchCheckBox = new CheckBox
            {
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(exactMatchCheckBox, 2);
            Grid.SetRow(exactMatchCheckBox, 0);
            exactMatchCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSearchExactMatch");
            var themeTrigger = new DataTrigger(typeof(CheckBox))
            {
                Binding = new Binding(Binding.SelfPath, source: Settings.Theme),
                Value = "2"
            };
            themeTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = Color.FromHex("#ffaa66") });
            exactMatchCheckBox.Triggers.Add(themeTrigger);
            searchGrid.Children.Add(exactMatchCheckBox);
            mainGrid.Children.Add(searchGrid);

            // Result list
            lstView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                RowHeight = 300,
                HasUnevenRows = false
            };
            Grid.SetColumn(lstView, 0);
            Grid.SetRow(lstView, 2);
            Grid.SetRowSpan(lstView, 2);
            lstView.SetBinding(ListView.ItemsSourceProperty, "Items");
            lstView.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            lstView.SetBinding(VisualElement.IsVisibleProperty, "IsPhotoSearchAllowed");

            var listHeader = new StackLayout { Padding = new Thickness(0, 0, 0, 0) };

            var headerSpacerLabel = new Label
            {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 1
            };
            headerSpacerLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            listHeader.Children.Add(headerSpacerLabel);

            var loadingLabel = new Label
            {
                Text = TranslateText("LoadingMessage"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 100
            };
            loadingLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            loadingLabel.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            listHeader.Children.Add(loadingLabel);

            var notFoundLabel = new Label
            {
                Text = TranslateText("PhotoNotFound"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 100,
                Margin = new Thickness(5)
            };
            notFoundLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            notFoundLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRecordNotFound");
            listHeader.Children.Add(notFoundLabel);
            lstView.Header = listHeader;

            lstView.ItemTemplate = new DataTemplate(CreatePhotoItemCell);

            var itemTappedBehavior = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
            lstView.Behaviors.Add(itemTappedBehavior);
            lstView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };
            mainGrid.Children.Add(lstView);

            // Search hint list
            lstViewSearchHint = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.White,
                Opacity = 0.85,
                RowHeight = 38,
                Margin = new Thickness(10, 0, 10, 10),
                HasUnevenRows = false
            };
            Grid.SetColumn(lstViewSearchHint, 0);
            Grid.SetRow(lstViewSearchHint, 2);
            lstViewSearchHint.SetBinding(ListView.ItemsSourceProperty, "SearchHintItems");
            lstViewSearchHint.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            lstViewSearchHint.SetBinding(VisualElement.HeightRequestProperty, "SearchHintListHeight");
            lstViewSearchHint.SetBinding(VisualElement.IsVisibleProperty, "ShowSearchHint");

            lstViewSearchHint.ItemTemplate = new DataTemplate(CreateSearchHintCell);

            var hintTappedBehavior = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            hintTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SearchHintItemTappedCommand");
            lstViewSearchHint.Behaviors.Add(hintTappedBehavior);
            lstViewSearchHint.Footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 10
            };
            mainGrid.Children.Add(lstViewSearchHint);

            // Upgrade prompt
            var upgradePanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5, 0, 5, 0)
            };
            Grid.SetColumn(upgradePanel, 0);
            Grid.SetRow(upgradePanel, 0);
            Grid.SetRowSpan(upgradePanel, 4);
            upgradePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPhotoSearchAllowed", converter: (IValueConverter)resources["negator"]));

            var photoImage = new FFImageLoading.Forms.CachedImage
            {
                BackgroundColor = Color.FromHex("#666666"),
                Aspect = Aspect.AspectFill,
                WidthRequest = 32,
                HeightRequest = 32,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                Source = ImageSource.FromFile("cp_photo_w.png")
            };
            photoImage.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
            upgradePanel.Children.Add(photoImage);

            var upgradeTitleLabel = new Label
            {
                Text = TranslateText("UpgradeToProPlan"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap
            };
            upgradeTitleLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            upgradePanel.Children.Add(upgradeTitleLabel);

            var upgradeTextLabel = new Label
            {
                Text = TranslateText("EnjoyPhotoSearch"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap
            };
            upgradeTextLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            upgradePanel.Children.Add(upgradeTextLabel);

            var upgradeButton = new Button
            {
                Text = TranslateText("Upgrade"),
                WidthRequest = 130,
                BackgroundColor = Color.FromHex("#666666"),
                TextColor = Color.FromHex("#FFFF33"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0)
            };
            upgradeButton.SetBinding(Button.CommandProperty, "UpgradeDomainCommand");
            upgradeButton.SetBinding(VisualElement.IsVisibleProperty, "ShowUpgradeIcon");
            upgradePanel.Children.Add(upgradeButton);
            mainGrid.Children.Add(upgradePanel);

            Content = mainGrid;
        }

        private static string TranslateText(string key)
        {
            // Runs the translation markup extension directly, with no service provider, to get the
            // text for the key.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
