/*
 * Builds the group and contact selection page entirely in code, with every control bound to a view
 * model that Prism's locator attaches to the page. The title bar holds a heading with a filter
 * icon and a filter entry with a cancel icon, and the ShowFilter binding shows one of the two. Two
 * tab buttons and two grouped lists sit in the same grid area, and the IsGroupListVisible and
 * IsContactListVisible bindings decide which list is shown. List templates are built on demand by
 * small loader objects whose LoadDataTemplate is assigned as each DataTemplate's loader.
 */
using ChatPointX.Helpers;
using Prism.Behaviors;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views {

    public partial class GroupContactSelectionPage : ContentPage {

        /// <summary>
        /// The entry is also given as the CommandParameter of both filter icon taps, so the show
        /// and hide commands receive this control.
        /// </summary>
        private Entry filter_bar;
        private ListView lstView;
        private ListView lstViewContact;

        /// <summary>
        /// Turning on Prism's autowiring attaches the view model as the binding context, and every
        /// binding path below is looked up on it.
        /// </summary>
        private void InitializeComponent() {
            var negator = new NegateBooleanConverter();
            var resources = new ResourceDictionary();
            resources.Add("negator", negator);
            resources.Add("transformer", new FFImageTransformationConverter());
            Resources = resources;
            SetValue(ViewModelLocator.AutowireViewModelProperty, true);

            var titleBar = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
                Spacing = 10,
                Margin = new Thickness(5)
            };

            filter_bar = new Entry {
                StyleId = "filter_bar",
                BackgroundColor = Color.FromHex("#333333"),
                TextColor = Color.White,
                Placeholder = Translate("Filter"),
                PlaceholderColor = Color.FromHex("#aaaaaa"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            filter_bar.SetBinding(Entry.TextProperty, "FilterTerm");
            filter_bar.SetBinding(Entry.ReturnCommandProperty, "ApplyFilterCommand");
            filter_bar.SetBinding(VisualElement.IsVisibleProperty, "ShowFilter");
            var filterChangedBehavior = new EventToCommandBehavior { EventName = "TextChanged" };
            filterChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ApplyFilterCommand");
            filter_bar.Behaviors.Add(filterChangedBehavior);
            titleBar.Children.Add(filter_bar);

            var hideFilterImage = new Image {
                Source = "cp_cancel_w.png",
                HeightRequest = 30,
                Aspect = Aspect.AspectFit
            };
            hideFilterImage.SetBinding(VisualElement.IsVisibleProperty, "ShowFilter");
            var hideFilterTap = new TapGestureRecognizer { CommandParameter = filter_bar };
            hideFilterTap.SetBinding(TapGestureRecognizer.CommandProperty, "HideFilterCommand");
            hideFilterImage.GestureRecognizers.Add(hideFilterTap);
            titleBar.Children.Add(hideFilterImage);

            var titleStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFilter", converter: negator));

            var titleLabel = new Label {
                Text = Translate("SelectGroupContacts"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            titleStack.Children.Add(titleLabel);

            var showFilterImage = new Image {
                Source = "cp_filter_w.png",
                HeightRequest = 30,
                Aspect = Aspect.AspectFit
            };
            var showFilterTap = new TapGestureRecognizer { CommandParameter = filter_bar };
            showFilterTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowFilterCommand");
            showFilterImage.GestureRecognizers.Add(showFilterTap);
            titleStack.Children.Add(showFilterImage);
            titleBar.Children.Add(titleStack);

            NavigationPage.SetTitleView(this, titleBar);

            var grid = new Grid { RowSpacing = 0 };
            grid.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var tabGrid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#333333"),
                RowSpacing = 0
            };
            Grid.SetRow(tabGrid, 0);
            Grid.SetColumnSpan(tabGrid, 3);
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var allGroupsButton = CreateTabButton("AllGroups", "ShowGroupListCommand", "IsGroupListVisible");
            Grid.SetColumn(allGroupsButton, 0);
            tabGrid.Children.Add(allGroupsButton);

            var myContactsButton = CreateTabButton("MyContacts", "ShowContactListCommand", "IsContactListVisible");
            Grid.SetColumn(myContactsButton, 1);
            tabGrid.Children.Add(myContactsButton);

            grid.Children.Add(tabGrid);

            lstView = new ListView(ListViewCachingStrategy.RecycleElement) {
                StyleId = "lstView",
                BackgroundColor = Color.Transparent,
                IsGroupingEnabled = true,
                HasUnevenRows = true
            };
            Grid.SetRow(lstView, 1);
            Grid.SetColumnSpan(lstView, 3);
            lstView.SetBinding(ListView.ItemsSourceProperty, "GroupItems");
            lstView.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            lstView.SetBinding(VisualElement.IsVisibleProperty, "IsGroupListVisible");
            lstView.Header = CreateListHeader("GroupNotFound", "IsGroupNotFound");

            var groupHeaderTemplate = new DataTemplate();
            var groupHeaderLoader = new GroupHeaderTemplateLoader {
                parentValues = new object[] { groupHeaderTemplate, lstView, grid, this },
                root = this
            };
            ((IDataTemplate)groupHeaderTemplate).LoadTemplate = groupHeaderLoader.LoadDataTemplate;
            lstView.GroupHeaderTemplate = groupHeaderTemplate;

            var groupItemTemplate = new DataTemplate();
            var groupItemLoader = new GroupItemTemplateLoader {
                parentValues = new object[] { groupItemTemplate, lstView, grid, this },
                root = this
            };
            ((IDataTemplate)groupItemTemplate).LoadTemplate = groupItemLoader.LoadDataTemplate;
            lstView.ItemTemplate = groupItemTemplate;

            lstView.Behaviors.Add(CreateItemTappedBehavior());
            lstView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };
            grid.Children.Add(lstView);

            lstViewContact = new ListView(ListViewCachingStrategy.RecycleElement) {
                StyleId = "lstViewContact",
                BackgroundColor = Color.Transparent,
                IsGroupingEnabled = true,
                HasUnevenRows = true
            };
            Grid.SetRow(lstViewContact, 1);
            Grid.SetColumnSpan(lstViewContact, 3);
            lstViewContact.SetBinding(ListView.ItemsSourceProperty, "ContactItems");
            lstViewContact.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            lstViewContact.SetBinding(VisualElement.IsVisibleProperty, "IsContactListVisible");
            lstViewContact.Header = CreateListHeader("ContactNotFound", "IsContactNotFound");

            var contactHeaderTemplate = new DataTemplate();
            var contactHeaderLoader = new ContactHeaderTemplateLoader {
                parentValues = new object[] { contactHeaderTemplate, lstViewContact, grid, this },
                root = this
            };
            ((IDataTemplate)contactHeaderTemplate).LoadTemplate = contactHeaderLoader.LoadDataTemplate;
            lstViewContact.GroupHeaderTemplate = contactHeaderTemplate;

            var contactItemTemplate = new DataTemplate();
            var contactItemLoader = new ContactItemTemplateLoader {
                parentValues = new object[] { contactItemTemplate, lstViewContact, grid, this },
                root = this
            };
            ((IDataTemplate)contactItemTemplate).LoadTemplate = contactItemLoader.LoadDataTemplate;
            lstViewContact.ItemTemplate = contactItemTemplate;

            lstViewContact.Behaviors.Add(CreateItemTappedBehavior());
            lstViewContact.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };
            grid.Children.Add(lstViewContact);

            var applyButton = CreateLinkButton("Apply", "ConfirmCommand");
            Grid.SetColumn(applyButton, 0);
            Grid.SetRow(applyButton, 2);
            grid.Children.Add(applyButton);

            var resetButton = CreateLinkButton("Reset", "ResetCommand");
            Grid.SetColumn(resetButton, 1);
            Grid.SetRow(resetButton, 2);
            grid.Children.Add(resetButton);

            var cancelButton = CreateLinkButton("Cancel", "CancelCommand");
            Grid.SetColumn(cancelButton, 2);
            Grid.SetRow(cancelButton, 2);
            grid.Children.Add(cancelButton);

            Content = grid;
        }

        /// <summary>
        /// Calls the translation markup extension directly with a null service provider to get the
        /// localized text for a key outside XAML.
        /// </summary>
        private static string Translate(string key) {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static Button CreateTabButton(string textKey, string commandPath, string activePath) {
            var button = new Button {
                Text = Translate(textKey),
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Padding = new Thickness(5),
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            button.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            button.SetBinding(Button.CommandProperty, commandPath);
            // While the bound flag equals "true", the tab text turns yellow to mark the active
            // tab, and it returns to white when the flag is false.
            var activeTrigger = new DataTrigger(typeof(Button)) {
                Binding = new Binding(activePath),
                Value = "true"
            };
            activeTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.FromHex("#cccc11") });
            button.Triggers.Add(activeTrigger);
            return button;
        }

        /// <summary>
        /// The header scrolls with its list: a 1-unit-high empty label, then a localized not-found
        /// message that shows only while the bound flag is true.
        /// </summary>
        private static StackLayout CreateListHeader(string notFoundKey, string notFoundPath) {
            var header = new StackLayout { Padding = new Thickness(0, 0, 0, 0) };

            var spacerLabel = new Label {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 1
            };
            spacerLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            header.Children.Add(spacerLabel);

            var notFoundLabel = new Label {
                Text = Translate(notFoundKey),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 100,
                Margin = new Thickness(5)
            };
            notFoundLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            notFoundLabel.SetBinding(VisualElement.IsVisibleProperty, notFoundPath);
            header.Children.Add(notFoundLabel);

            return header;
        }

        /// <summary>
        /// EventArgsParameterPath "Item" sends the tapped row's data item to ItemTappedCommand
        /// instead of the event args, and each list gets its own instance.
        /// </summary>
        private static EventToCommandBehavior CreateItemTappedBehavior() {
            var behavior = new EventToCommandBehavior {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
            return behavior;
        }

        /// <summary>
        /// Builds one of the Apply, Reset or Cancel buttons in the bottom row, bound to the named
        /// command.
        /// </summary>
        private static Button CreateLinkButton(string textKey, string commandPath) {
            var button = new Button {
                BackgroundColor = Color.Transparent,
                Text = Translate(textKey),
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = 16
            };
            button.SetDynamicResource(VisualElement.StyleProperty, "LinkButtonStyle");
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        /// <summary>Section headers of the group list: the owner's or the frequently used section's name.</summary>
        private sealed class GroupHeaderTemplateLoader {
            /// <summary>
            /// Holds the template, its list, the grid and the page, in that order, as set by
            /// InitializeComponent.
            /// </summary>
            public object[] parentValues;
            public GroupContactSelectionPage root;

            /// <summary>
            /// Both header loaders build their headers through the same LoadGroupHeaderTemplate.
            /// </summary>
            public object LoadDataTemplate() => LoadGroupHeaderTemplate();
        }

        /// <summary>Rows of the group list (GroupContactSelectionPage.GroupRow.xaml.cs).</summary>
        private sealed class GroupItemTemplateLoader {
            public object[] parentValues;
            public GroupContactSelectionPage root;

            /// <summary>
            /// Creates a new GroupCellTemplate on every load and passes it the same parentValues.
            /// </summary>
            public object LoadDataTemplate() => new GroupCellTemplate { parentValues = parentValues }.LoadDataTemplate();
        }

        /// <summary>Section headers of the contact list: the company's or the frequently used section's name.</summary>
        private sealed class ContactHeaderTemplateLoader {
            public object[] parentValues;
            public GroupContactSelectionPage root;

            public object LoadDataTemplate() => LoadGroupHeaderTemplate();
        }

        /// <summary>Rows of the contact list (GroupContactSelectionPage.ContactRow.xaml.cs).</summary>
        private sealed class ContactItemTemplateLoader {
            public object[] parentValues;
            public GroupContactSelectionPage root;

            /// <summary>
            /// Calls through root, so root must be set before the list asks for its first row
            /// template.
            /// </summary>
            public object LoadDataTemplate() => root.CreateGroupContactCell();
        }
    }
}
