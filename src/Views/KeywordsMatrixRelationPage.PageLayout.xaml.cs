/*
 * Builds the keywords-matrix relation page in code: a title bar, a search-key picker with previous
 * and next buttons, filter entries, a templated relation list and a chart overlay, all bound by
 * name to a view model that Prism wires up automatically.
 */
using Prism.Behaviors;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.Generic;
using ChatPointX.Helpers;
using Microcharts.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class KeywordsMatrixRelationPage : ContentPage, IDestructible
    {
        private KeywordsMatrixRelationPage keywords_matrix_relation_page;
        private Entry filter_bar;
        private Entry key_filter_entry;
        private ListView lstView;
        private ChartView chartView;

        /// <summary>
        /// Gets a localized string by calling the translate markup extension directly, with no
        /// service provider.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static Color BarColor => Color.FromHex("#552288");

        /// <summary>
        /// The chart overlay spans all three grid rows, so while IsChartVisible is true it covers
        /// the list, and tapping it runs HideChartCommand.
        /// </summary>
        private void InitializeComponent()
        {
            keywords_matrix_relation_page = this;

            var resources = new ResourceDictionary();
            resources.Add("negator", new NegateBooleanConverter());
            resources.Add("transformer", new FFImageTransformationConverter());
            Resources = resources;
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);

            // Title bar
            var titleBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 45,
                Margin = new Thickness(1),
                Spacing = 20
            };

            var cancelButton = new Button
            {
                Text = Translate("Cancel"),
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start
            };
            cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
            titleBar.Children.Add(cancelButton);

            var titleStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 2
            };

            var titleLabel = new Label
            {
                Text = Translate("KeywordsMatrixRelationships"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            titleLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding(".", source: Settings.Language),
                Value = "3",
                Setters = { new Setter { Property = Label.FontSizeProperty, Value = 13d } }
            });
            titleLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding(".", source: Settings.Language),
                Value = "5",
                Setters = { new Setter { Property = Label.FontSizeProperty, Value = 13d } }
            });
            titleStack.Children.Add(titleLabel);

            var groupNameLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex("#FFFF88"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 12
            };
            groupNameLabel.SetBinding(Label.TextProperty, "KeywordsMatrix.SearchKeyGroup.GroupName");
            titleStack.Children.Add(groupNameLabel);

            titleBar.Children.Add(titleStack);
            NavigationPage.SetTitleView(this, titleBar);

            // Main grid
            var mainGrid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 1
            };
            mainGrid.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Search key navigation
            var searchKeyContainer = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(5, 5, 5, 0)
            };
            Grid.SetColumn(searchKeyContainer, 0);
            Grid.SetRow(searchKeyContainer, 0);

            var searchKeyBar = new StackLayout { Orientation = StackOrientation.Horizontal };

            var previousButton = new Button
            {
                Text = " \u2B05\uFE0F ",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                WidthRequest = 32,
                HeightRequest = 40,
                Padding = new Thickness(0)
            };
            previousButton.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            previousButton.SetBinding(Button.CommandProperty, "PreviousCommand");
            previousButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");
            searchKeyBar.Children.Add(previousButton);

            var searchKeyPicker = new Picker
            {
                Title = Translate("SearchKey"),
                FontAttributes = FontAttributes.Bold,
                ItemDisplayBinding = new Binding("Key"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            searchKeyPicker.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            searchKeyPicker.SetBinding(Picker.ItemsSourceProperty, "SearchKeyList");
            searchKeyPicker.SetBinding(Picker.SelectedItemProperty, "SelectedSearchKey");
            searchKeyPicker.Focused += Picker_Focused;
            searchKeyPicker.Unfocused += Picker_Unfocused;
            var pickerFontSize = new OnPlatform<double>();
            pickerFontSize.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 14d });
            pickerFontSize.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 14d });
            searchKeyPicker.FontSize = (double)pickerFontSize;
            var searchKeyChangedBehavior = new EventToCommandBehavior { EventName = "SelectedIndexChanged" };
            searchKeyChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SelectedSearchKeyChanged");
            searchKeyPicker.Behaviors.Add(searchKeyChangedBehavior);
            searchKeyBar.Children.Add(searchKeyPicker);

            var nextButton = new Button
            {
                Text = " \u27A1\uFE0F ",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                WidthRequest = 32,
                HeightRequest = 40,
                Padding = new Thickness(0)
            };
            nextButton.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            nextButton.SetBinding(Button.CommandProperty, "NextCommand");
            nextButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");
            searchKeyBar.Children.Add(nextButton);

            searchKeyContainer.Children.Add(searchKeyBar);
            mainGrid.Children.Add(searchKeyContainer);

            // Toolbar and filters
            var toolGrid = new Grid
            {
                ColumnSpacing = 1,
                RowSpacing = 0,
                BackgroundColor = BarColor
            };
            Grid.SetRow(toolGrid, 1);
            toolGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            toolGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            toolGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            toolGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            toolGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var toolBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = BarColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                Spacing = 10
            };
            Grid.SetColumn(toolBar, 0);
            Grid.SetColumnSpan(toolBar, 3);

            toolBar.Children.Add(new Label
            {
                Text = Translate("RelationDistributions"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 0)
            });

            var chartButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = "cp_statistics_w.png",
                HeightRequest = 30,
                WidthRequest = 30,
                Padding = new Thickness(2),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 3, 0, 3)
            };
            chartButton.SetBinding(ImageButton.CommandProperty, "ShowChartCommand");
            toolBar.Children.Add(chartButton);

            var sortButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = "cp_sort_w.png",
                HeightRequest = 30,
                WidthRequest = 30,
                Padding = new Thickness(2),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 3, 0, 3)
            };
            sortButton.SetBinding(ImageButton.CommandProperty, "ShowSortCommand");
            toolBar.Children.Add(sortButton);

            var filterButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = "cp_filter_w.png",
                HeightRequest = 30,
                WidthRequest = 30,
                Padding = new Thickness(2),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 3, 0, 3)
            };
            filterButton.SetBinding(ImageButton.CommandProperty, "ShowFilterCommand");
            toolBar.Children.Add(filterButton);

            toolGrid.Children.Add(toolBar);

            var documentFilterBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = BarColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                Margin = new Thickness(3)
            };
            Grid.SetRow(documentFilterBar, 1);
            Grid.SetColumn(documentFilterBar, 0);
            Grid.SetColumnSpan(documentFilterBar, 2);
            documentFilterBar.SetBinding(VisualElement.IsVisibleProperty, "IsShowingFilter");

            filter_bar = new Entry
            {
                FontSize = 12,
                Placeholder = Translate("DocumentFilter"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            filter_bar.SetBinding(Entry.TextProperty, "DocumentFilter");
            filter_bar.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            filter_bar.SetBinding(Entry.ReturnCommandProperty, "ApplyFilterCommand");
            var documentFilterBehavior = new EventToCommandBehavior { EventName = "TextChanged" };
            documentFilterBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ApplyFilterCommand");
            filter_bar.Behaviors.Add(documentFilterBehavior);
            documentFilterBar.Children.Add(filter_bar);
            toolGrid.Children.Add(documentFilterBar);

            var keyFilterBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = BarColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                Margin = new Thickness(3)
            };
            Grid.SetRow(keyFilterBar, 1);
            Grid.SetColumn(keyFilterBar, 2);
            keyFilterBar.SetBinding(VisualElement.IsVisibleProperty, "IsShowingFilter");

            key_filter_entry = new Entry
            {
                FontSize = 12,
                Placeholder = Translate("QuantityFilter"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric
            };
            key_filter_entry.SetBinding(Entry.TextProperty, "KeyFilter");
            key_filter_entry.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            key_filter_entry.SetBinding(Entry.ReturnCommandProperty, "ApplyFilterCommand");
            var keyFilterBehavior = new EventToCommandBehavior { EventName = "TextChanged" };
            keyFilterBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ApplyFilterCommand");
            key_filter_entry.Behaviors.Add(keyFilterBehavior);
            keyFilterBar.Children.Add(key_filter_entry);
            toolGrid.Children.Add(keyFilterBar);

            mainGrid.Children.Add(toolGrid);

            // Relation list
            lstView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                IsGroupingEnabled = false,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 60
            };
            lstView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Items");
            lstView.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            Grid.SetColumn(lstView, 0);
            Grid.SetRow(lstView, 2);

            var listHeader = new StackLayout();
            listHeader.SetDynamicResource(VisualElement.StyleProperty, "ContentPageStyle");

            var spacerLabel = new Label
            {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 1
            };
            spacerLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            listHeader.Children.Add(spacerLabel);

            var notFoundLabel = new Label
            {
                Text = Translate("FileNotFound"),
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

            var loadingIndicator = new ActivityIndicator
            {
                Color = Color.Blue,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 80
            };
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            listHeader.Children.Add(loadingIndicator);

            lstView.Header = listHeader;

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new RelationCountCellTemplate();
            itemTemplateLoader.parentValues = new object[] { itemTemplate, lstView, mainGrid, this };
            itemTemplateLoader.root = this;
            ((Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            lstView.ItemTemplate = itemTemplate;

            var itemTappedBehavior = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
            lstView.Behaviors.Add(itemTappedBehavior);

            lstView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };

            mainGrid.Children.Add(lstView);

            // Chart overlay
            var chartOverlay = new ContentView
            {
                BackgroundColor = Color.FromHex("#88555555"),
                Padding = new Thickness(0)
            };
            Grid.SetColumnSpan(chartOverlay, 1);
            Grid.SetRowSpan(chartOverlay, 3);
            chartOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsChartVisible");
            var hideChartGesture = new TapGestureRecognizer();
            hideChartGesture.SetBinding(TapGestureRecognizer.CommandProperty, "HideChartCommand");
            chartOverlay.GestureRecognizers.Add(hideChartGesture);

            var chartGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
            chartGrid.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            chartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            chartGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var chartScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                BackgroundColor = Color.Transparent
            };

            chartView = new ChartView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
            chartView.SetBinding(VisualElement.WidthRequestProperty, "ChartWidth");
            chartScroll.Content = chartView;

            chartGrid.Children.Add(chartScroll);
            chartOverlay.Content = chartGrid;
            mainGrid.Children.Add(chartOverlay);

            Content = mainGrid;
        }
    }
}
