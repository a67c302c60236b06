/*
 * Builds the change-history page in code: a title bar, a sort and filter toolbar, a filter entry
 * that can be shown or hidden, and a history list, each bound by property name to an auto-wired
 * view model.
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
    public partial class KeywordsMatrixHistoryPage : ContentPage, IDestructible
    {
        private KeywordsMatrixHistoryPage keywords_matrix__history_page;
        private Entry filter_bar;
        private ListView lstView;

        /// <summary>
        /// Resolves a localization key by calling the markup extension directly, with no service
        /// provider.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Registers the page, filter entry and list in the page's name scope before building the
        /// layout.
        /// </summary>
        private void InitializeComponent()
        {
            var negator = new NegateBooleanConverter();
            var resources = new ResourceDictionary();

            filter_bar = new Entry();
            lstView = new ListView(ListViewCachingStrategy.RecycleElement);
            keywords_matrix__history_page = this;

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("keywords_matrix__history_page", this);
            if (StyleId == null)
            {
                StyleId = "keywords_matrix__history_page";
            }
            nameScope.RegisterName("filter_bar", filter_bar);
            if (filter_bar.StyleId == null)
            {
                filter_bar.StyleId = "filter_bar";
            }
            nameScope.RegisterName("lstView", lstView);
            if (lstView.StyleId == null)
            {
                lstView.StyleId = "lstView";
            }

            Resources = resources;
            resources.Add("negator", negator);
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);

            var titleBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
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

            var titleLabel = new Label
            {
                Text = Translate("RecentChangeHistory"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            titleBar.Children.Add(titleLabel);

            var undoButton = new Button
            {
                Text = Translate("Undo"),
                BackgroundColor = Color.Transparent,
                TextColor = Color.Yellow,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            undoButton.SetBinding(VisualElement.IsVisibleProperty, "IsChanged");
            undoButton.SetBinding(Button.CommandProperty, "UndoCommand");
            titleBar.Children.Add(undoButton);

            NavigationPage.SetTitleView(this, titleBar);

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var toolBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = new Color(0.3333333432674408, 0.13333334028720856, 0.5333333611488342, 1.0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                Spacing = 10
            };
            Grid.SetRow(toolBar, 0);

            var selectedLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 0)
            };
            selectedLabel.SetBinding(Label.TextProperty, new Binding("SelectedRowsCount", stringFormat: Translate("ItemsSelected")));
            var noSelectionTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("KeywordsMatrix.SelectedRows.Count"),
                Value = "0"
            };
            noSelectionTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false
            });
            selectedLabel.Triggers.Add(noSelectionTrigger);
            toolBar.Children.Add(selectedLabel);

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

            grid.Children.Add(toolBar);

            var filterLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = new Color(0.3333333432674408, 0.13333334028720856, 0.5333333611488342, 1.0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                Margin = new Thickness(0)
            };
            Grid.SetRow(filterLayout, 1);
            filterLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowingFilter");

            filter_bar.SetBinding(Entry.TextProperty, "Filter");
            filter_bar.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            filter_bar.Placeholder = Translate("Filter");
            filter_bar.HorizontalOptions = LayoutOptions.FillAndExpand;
            filter_bar.VerticalOptions = LayoutOptions.FillAndExpand;
            filter_bar.Margin = new Thickness(3);
            filter_bar.SetBinding(Entry.ReturnCommandProperty, "ApplyFilterCommand");
            var textChangedBehavior = new EventToCommandBehavior
            {
                EventName = "TextChanged"
            };
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ApplyFilterCommand");
            filter_bar.Behaviors.Add(textChangedBehavior);
            filterLayout.Children.Add(filter_bar);

            grid.Children.Add(filterLayout);

            Grid.SetRow(lstView, 2);
            lstView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "HistoryItems");
            lstView.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            lstView.RowHeight = 100;
            lstView.HasUnevenRows = false;

            var header = new StackLayout();
            header.SetDynamicResource(VisualElement.StyleProperty, "ContentPageStyle");

            var spacerLabel = new Label
            {
                Text = ""
            };
            spacerLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            spacerLabel.HorizontalTextAlignment = TextAlignment.Center;
            spacerLabel.VerticalTextAlignment = TextAlignment.Center;
            spacerLabel.FontAttributes = FontAttributes.Bold;
            spacerLabel.FontSize = 13;
            spacerLabel.HeightRequest = 1;
            header.Children.Add(spacerLabel);

            var noHistoryLabel = new Label
            {
                Text = Translate("NoChangeHistory")
            };
            noHistoryLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            noHistoryLabel.HorizontalTextAlignment = TextAlignment.Center;
            noHistoryLabel.VerticalTextAlignment = TextAlignment.Center;
            noHistoryLabel.FontAttributes = FontAttributes.Bold;
            noHistoryLabel.FontSize = 13;
            noHistoryLabel.HeightRequest = 100;
            noHistoryLabel.Margin = new Thickness(5);
            noHistoryLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRecordNotFound");
            header.Children.Add(noHistoryLabel);

            lstView.Header = header;

            lstView.ItemTemplate = new DataTemplate(new HistoryItemTemplate().LoadDataTemplate);

            var itemTappedBehavior = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
            lstView.Behaviors.Add(itemTappedBehavior);

            lstView.Footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            grid.Children.Add(lstView);

            Content = grid;
        }
    }
}
