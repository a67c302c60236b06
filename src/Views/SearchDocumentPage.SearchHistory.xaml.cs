/*
 * Builds, in code, the list cell for each search history entry. The cell is a fixed-height grid
 * holding a swipe view: swiping reveals Rename and Delete buttons on the right side and the
 * entry's description on the left, and the body shows either an inline rename editor or a tappable
 * name badge. Data bindings use the row's own item, while command and width bindings read the
 * history list control's BindingContext; that control is found by name in the name scopes of
 * parentValues. LoadDataTemplate is the entry point, and parentValues should be set before it
 * runs, or the name and resource lookups return null.
 */
using ChatPointX.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class SearchDocumentPage : ContentPage
    {
        private sealed partial class SearchHistoryItemTemplate
        {
            /// <summary>
            /// Objects from the enclosing XAML tree, searched in array order by FindReference and
            /// FindResource; null is allowed and makes both lookups skip straight to their
            /// fallbacks.
            /// </summary>
            internal object[] parentValues;

            private const string HistoryListName = "lstViewSearchHistory";
            /// <summary>
            /// These paths start with BindingContext because their binding source is the list
            /// control itself, so the command is read from the list's view model and not from the
            /// row item.
            /// </summary>
            private const string ItemTappedCommandPath = "BindingContext.SearchHistoryItemTappedCommand";
            private const string UpdateCommandPath = "BindingContext.UpdateSearchHistoryCommand";

            internal object LoadDataTemplate()
            {
                // Resolved once per cell and passed to every helper, so all source-bound bindings
                // in the cell share the same list control.
                var historyList = FindReference(HistoryListName);

                var cellGrid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The 50 row height matches the HeightRequest of the row content grid and the name
                // panel.
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });

                var swipeView = new SwipeView { Threshold = 0 };
                Grid.SetRow(swipeView, 0);
                Grid.SetColumn(swipeView, 0);
                // Actions go on the right side and the description on the left; the body stays in
                // place until a swipe reveals either set.
                swipeView.RightItems = CreateActionItems(historyList);
                swipeView.LeftItems = CreateDescriptionItems(historyList);
                swipeView.Content = CreateRowContent(historyList);

                cellGrid.Children.Add(swipeView);

                // Wrapped in a ViewCell because ListView item templates must produce cells.
                return new ViewCell { View = cellGrid };
            }

            /// <summary>
            /// Both buttons pass the row item as the command parameter, so the list's view model
            /// knows which entry to rename or delete.
            /// </summary>
            private static SwipeItems CreateActionItems(object historyList)
            {
                var actions = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.FromHex("#555555"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 45,
                    Spacing = 5
                };

                var renameButton = CreateActionButton("Rename");
                renameButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.RenameSearchHistoryCommand", source: historyList));
                renameButton.SetBinding(Button.CommandParameterProperty, ".");
                // Rename is shown only for saved searches; Delete has no visibility binding and so
                // appears for every entry.
                renameButton.SetBinding(VisualElement.IsVisibleProperty, "IsSavedSearch");
                actions.Children.Add(renameButton);

                var deleteButton = CreateActionButton("Delete");
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteSearchHistoryCommand", source: historyList));
                deleteButton.SetBinding(Button.CommandParameterProperty, ".");
                actions.Children.Add(deleteButton);

                // Reveal mode leaves the items open after the swipe so a button can be tapped; the
                // swipe alone runs nothing.
                var items = new SwipeItems { Mode = SwipeMode.Reveal };
                items.Add(new SwipeItemView { Content = actions });
                return items;
            }

            /// <summary>
            /// textKey is a translation key. The extension is asked for its value with a null
            /// service provider, and the result is cast to string for the button text.
            /// </summary>
            private static Button CreateActionButton(string textKey)
            {
                return new Button
                {
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null),
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.Yellow,
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5)
                };
            }

            private static SwipeItems CreateDescriptionItems(object historyList)
            {
                var descriptionLabel = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Margin = new Thickness(5)
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
                descriptionLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_2");
                // The width comes from the list's view model, so every row reveals a description
                // panel of the same width.
                descriptionLabel.SetBinding(VisualElement.WidthRequestProperty, new Binding("BindingContext.SwipeDescriptionWidth", source: historyList));

                var descriptionGrid = new Grid { HorizontalOptions = LayoutOptions.Start };
                descriptionGrid.Children.Add(descriptionLabel);

                var items = new SwipeItems { Mode = SwipeMode.Reveal };
                items.Add(new SwipeItemView { Content = descriptionGrid });
                return items;
            }

            /// <summary>
            /// Two columns: a star-sized column 0 for the rename panel and a fixed 100 column 1 for
            /// the name panel, which matches the 100 WidthRequest of each name label.
            /// </summary>
            private Grid CreateRowContent(object historyList)
            {
                var content = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    HeightRequest = 50
                };
                content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                content.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
                content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                content.Children.Add(CreateRenamePanel(historyList));
                content.Children.Add(CreateNamePanel(historyList));

                return content;
            }

            private static StackLayout CreateRenamePanel(object historyList)
            {
                var renamePanel = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                Grid.SetColumn(renamePanel, 0);
                // The whole rename panel appears only while the row item's IsRenaming is true.
                renamePanel.SetBinding(VisualElement.IsVisibleProperty, "IsRenaming");
                renamePanel.GestureRecognizers.Add(new TapGestureRecognizer());

                var nameEntry = new Entry
                {
                    FontSize = 12,
                    HeightRequest = 45,
                    MaxLength = 35,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                Grid.SetColumn(nameEntry, 0);
                nameEntry.SetBinding(Entry.TextProperty, "Name");
                nameEntry.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
                // Pressing return in the entry and tapping the confirm button both run the same
                // update command with the row item, so either commits the edited Name.
                nameEntry.SetBinding(Entry.ReturnCommandProperty, new Binding(UpdateCommandPath, source: historyList));
                nameEntry.SetBinding(Entry.ReturnCommandParameterProperty, ".");
                // Enabled and visible both follow IsRenaming, so the entry cannot take input once
                // the row leaves rename mode.
                nameEntry.SetBinding(VisualElement.IsEnabledProperty, "IsRenaming");
                nameEntry.SetBinding(VisualElement.IsVisibleProperty, "IsRenaming");
                renamePanel.Children.Add(nameEntry);

                var confirmButton = new Button
                {
                    Text = ">",
                    FontSize = 14,
                    HeightRequest = 45,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 5, 0),
                    Padding = new Thickness(2)
                };
                Grid.SetColumn(confirmButton, 0);
                confirmButton.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
                confirmButton.SetBinding(Button.CommandProperty, new Binding(UpdateCommandPath, source: historyList));
                confirmButton.SetBinding(Button.CommandParameterProperty, ".");
                confirmButton.SetBinding(VisualElement.IsVisibleProperty, "IsRenaming");
                renamePanel.Children.Add(confirmButton);

                return renamePanel;
            }

            /// <summary>
            /// Two stacked labels share this panel. The saved label, with a green highlight, shows
            /// when IsSavedSearch is true. The grey one binds the same flag through the resource
            /// stored under the key negator, so for example IsSavedSearch true shows only the saved
            /// label.
            /// </summary>
            private StackLayout CreateNamePanel(object historyList)
            {
                var namePanel = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    HeightRequest = 50
                };
                Grid.SetColumn(namePanel, 1);
                // The panel and each label carry their own tap recognizer, so a tap on the panel
                // or on a label runs the item-tapped command with the row item.
                namePanel.GestureRecognizers.Add(CreateItemTappedGesture(historyList));

                var savedLabel = CreateNameLabel(historyList, "#449933");
                savedLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSavedSearch");
                namePanel.Children.Add(savedLabel);

                var recentLabel = CreateNameLabel(historyList, "#666666");
                // If no resource is found under that key, or it is not an IValueConverter, the as
                // cast yields null and the binding gets no converter.
                recentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSavedSearch", converter: FindResource("negator") as IValueConverter));
                namePanel.Children.Add(recentLabel);

                return namePanel;
            }

            /// <summary>
            /// highlightColor is used twice: as the first stop of the default gradient, and as the
            /// solid fill applied while the row item is loaded.
            /// </summary>
            private static Label CreateNameLabel(object historyList, string highlightColor)
            {
                var label = new Label
                {
                    BackgroundColor = Color.FromHex("#555555"),
                    TextColor = Color.FromHex("#FFFF33"),
                    FontSize = 11,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 100,
                    HeightRequest = 45,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(2),
                    Background = new LinearGradientBrush
                    {
                        StartPoint = new Point(0.5, 0),
                        EndPoint = new Point(1, 1),
                        GradientStops =
                        {
                            new GradientStop(Color.FromHex(highlightColor), 0.1f),
                            new GradientStop(Color.Black, 0.9f)
                        }
                    }
                };
                label.SetBinding(Label.TextProperty, "Name");
                // Sets the corner radius attached property declared by RoundCornersEffect to 5 on
                // this label.
                label.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
                label.GestureRecognizers.Add(CreateItemTappedGesture(historyList));

                // The trigger compares the bound IsLoaded value with the string True; while it
                // matches, the setter swaps the gradient for a solid highlight brush, and the
                // gradient returns when it stops matching.
                var loadedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsLoaded"),
                    Value = "True"
                };
                loadedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundProperty,
                    Value = new SolidColorBrush(Color.FromHex(highlightColor))
                });
                label.Triggers.Add(loadedTrigger);

                return label;
            }

            /// <summary>
            /// Returns a new recognizer on every call, bound to the item-tapped command on the
            /// list's view model, with the row item as its parameter.
            /// </summary>
            private static TapGestureRecognizer CreateItemTappedGesture(object historyList)
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(ItemTappedCommandPath, source: historyList));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                return tap;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first named element found in the name
            /// scope of any BindableObject. Entries that are not bindable, or that have no name
            /// scope, are skipped, and the result is null when nothing matches or parentValues is
            /// null.
            /// </summary>
            private object FindReference(string name)
            {
                if (parentValues == null)
                    return null;

                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        // The name scope is read through the Xamarin.Forms.Internals API; the
                        // null-conditional operator handles elements that have no scope attached.
                        var found = Xamarin.Forms.Internals.NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }

            /// <summary>
            /// Looks up a resource in the Resources of the first VisualElement in parentValues that
            /// has the key, then in the application's resources, and returns null if neither has
            /// it.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var value in parentValues)
                    {
                        if (value is VisualElement element && element.Resources.TryGetValue(key, out var resource))
                            return resource;
                    }
                }

                // Application.Current is checked because it can be null, and then only the
                // page-tree lookup above can succeed.
                var application = Application.Current;
                if (application != null && application.Resources.TryGetValue(key, out var applicationResource))
                    return applicationResource;

                return null;
            }
        }
    }
}
