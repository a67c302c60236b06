/*
 * Builds the page's views in code: a title bar that swaps between a filter entry and a title with
 * a filter icon, plus an always-shown sort icon, then a list above three command buttons, all
 * bound to the binding context.
 */
#pragma warning disable 1591

using ChatPointX.Helpers;
using Prism.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ChatPointX.Views {
    public partial class DocumentSelectionPage : ContentPage, global::Prism.Navigation.IDestructible {

        private Entry filter_bar;
        private ListView lstView;

        private void InitializeComponent() {
            var entry = new Entry();
            var listView = new ListView(ListViewCachingStrategy.RecycleElement);

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("filter_bar", entry);
            if (entry.StyleId == null)
                entry.StyleId = "filter_bar";
            nameScope.RegisterName("lstView", listView);
            if (listView.StyleId == null)
                listView.StyleId = "lstView";
            filter_bar = entry;
            lstView = listView;

            var resources = new ResourceDictionary();
            resources.Add("negator", new NegateBooleanConverter());
            resources.Add("transformer", new FFImageTransformationConverter());
            Resources = resources;

            var titleView = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40d,
                Spacing = 10d,
                Margin = new Thickness(5d)
            };

            entry.SetBinding(Entry.TextProperty, new Binding("FilterTerm"));
            entry.BackgroundColor = Color.FromHex("#333333");
            entry.TextColor = Color.White;
            entry.Placeholder = (string)new TranslateExtension { Text = "Filter" }.ProvideValue(null);
            entry.PlaceholderColor = Color.FromHex("#AAAAAA");
            entry.HorizontalOptions = LayoutOptions.FillAndExpand;
            entry.VerticalOptions = LayoutOptions.FillAndExpand;
            entry.SetBinding(Entry.ReturnCommandProperty, new Binding("ApplyFilterCommand"));
            entry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFilter"));
            var textChangedBehavior = new EventToCommandBehavior { EventName = "TextChanged" };
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ApplyFilterCommand"));
            entry.Behaviors.Add(textChangedBehavior);
            titleView.Children.Add(entry);

            var closeImage = new Image {
                Source = ImageSource.FromFile("cp_cancel_w.png"),
                HeightRequest = 30d,
                Aspect = Aspect.AspectFit
            };
            closeImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFilter"));
            var closeTap = new TapGestureRecognizer { CommandParameter = entry };
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("HideFilterCommand"));
            closeImage.GestureRecognizers.Add(closeTap);
            titleView.Children.Add(closeImage);

            var headerLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            headerLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFilter", converter: (IValueConverter)Resources["negator"]));

            var titleLabel = new Label {
                Text = (string)new TranslateExtension { Text = "SelectDocuments" }.ProvideValue(null),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18d,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            headerLayout.Children.Add(titleLabel);

            var filterImage = new Image {
                Source = ImageSource.FromFile("cp_filter_w.png"),
                HeightRequest = 30d,
                Aspect = Aspect.AspectFit
            };
            var filterTap = new TapGestureRecognizer { CommandParameter = entry };
            filterTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowFilterCommand"));
            filterImage.GestureRecognizers.Add(filterTap);
            headerLayout.Children.Add(filterImage);
            titleView.Children.Add(headerLayout);

            var sortImage = new Image {
                Source = ImageSource.FromFile("cp_sort_w.png"),
                HeightRequest = 30d,
                Aspect = Aspect.AspectFit
            };
            var sortTap = new TapGestureRecognizer { CommandParameter = entry };
            sortTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowSortCommand"));
            sortImage.GestureRecognizers.Add(sortTap);
            titleView.Children.Add(sortImage);

            NavigationPage.SetTitleView(this, titleView);

            var grid = new Grid { RowSpacing = 0d };
            grid.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            Grid.SetRow(listView, 1);
            Grid.SetColumnSpan(listView, 3);
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("Items"));
            listView.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            listView.RowHeight = 60;
            listView.BackgroundColor = Color.Transparent;
            listView.IsGroupingEnabled = false;
            listView.HasUnevenRows = true;

            var listHeader = new StackLayout { Padding = new Thickness(0d, 0d, 0d, 0d) };
            var spacerLabel = new Label {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Font = Font.SystemFontOfSize(13, FontAttributes.Bold),
                HeightRequest = 1d
            };
            spacerLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            listHeader.Children.Add(spacerLabel);

            var fileNotFoundLabel = new Label {
                Text = (string)new TranslateExtension { Text = "FileNotFound" }.ProvideValue(null)
            };
            fileNotFoundLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            fileNotFoundLabel.HorizontalTextAlignment = TextAlignment.Center;
            fileNotFoundLabel.VerticalTextAlignment = TextAlignment.Center;
            fileNotFoundLabel.Font = Font.SystemFontOfSize(13, FontAttributes.Bold);
            fileNotFoundLabel.HeightRequest = 100d;
            fileNotFoundLabel.Margin = new Thickness(5d);
            fileNotFoundLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFileNotFound"));
            listHeader.Children.Add(fileNotFoundLabel);
            listView.Header = listHeader;

            var templateLoader = new DocumentCellTemplate();
            var itemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { itemTemplate, listView, grid, this };
            templateLoader.root = this;
            listView.ItemTemplate = itemTemplate;

            var itemTappedBehavior = new EventToCommandBehavior {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ItemTappedCommand"));
            listView.Behaviors.Add(itemTappedBehavior);

            listView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };
            grid.Children.Add(listView);

            grid.Children.Add(CreateLinkButton(0, "Apply", "ConfirmCommand"));
            grid.Children.Add(CreateLinkButton(1, "Reset", "ResetCommand"));
            grid.Children.Add(CreateLinkButton(2, "Cancel", "CancelCommand"));

            Content = grid;
        }

        /// <summary>
        /// Row 2 is the first 50-unit row below the list, and row 3 is left without children.
        /// </summary>
        private static Button CreateLinkButton(int column, string textKey, string commandPath) {
            var button = new Button { BackgroundColor = Color.Transparent };
            Grid.SetColumn(button, column);
            Grid.SetRow(button, 2);
            button.SetDynamicResource(VisualElement.StyleProperty, "LinkButtonStyle");
            button.Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null);
            button.HorizontalOptions = LayoutOptions.Fill;
            button.FontSize = 16d;
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            return button;
        }
    }
}
