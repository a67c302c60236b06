/*
 * Builds the template page in code: a title bar that swaps buttons for a filter entry, a list, an
 * edit panel and a help overlay, all bound to an auto-wired view model.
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
    public partial class ChatRoomProChatTextTemplateList : ContentPage, IDestructible
    {
        private Entry filter_bar;
        private ListView lstView;
        private XEditor MessageEditor;

        private void InitializeComponent()
        {
            string Translate(string key) => (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

            var negator = new NegateBooleanConverter();
            var counter = new CountBooleanConverter();
            var transformer = new FFImageTransformationConverter();

            var filterEntry = new Entry { StyleId = "filter_bar" };
            var templateListView = new ListView(ListViewCachingStrategy.RecycleElement) { StyleId = "lstView" };
            var messageEditor = new XEditor { StyleId = "MessageEditor" };

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("filter_bar", filterEntry);
            nameScope.RegisterName("lstView", templateListView);
            nameScope.RegisterName("MessageEditor", messageEditor);
            filter_bar = filterEntry;
            lstView = templateListView;
            MessageEditor = messageEditor;

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("negator", negator);
            resources.Add("counter", counter);
            resources.Add("transformer", transformer);

            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            Title = Translate("Messages");
            SetDynamicResource(VisualElement.StyleProperty, "ContentPageStyle");

            // Title view: caption with add/filter buttons, or the filter entry
            var titleViewGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
                Margin = new Thickness(1)
            };

            var headerBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            headerBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFilter", converter: negator));

            var titleLabel = new Label
            {
                Text = Translate("ChatTemplate"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            headerBar.Children.Add(titleLabel);

            var addImage = new Image { Source = "cp_add_w.png", HeightRequest = 30, Aspect = Aspect.AspectFit };
            var addTap = new TapGestureRecognizer { CommandParameter = filterEntry };
            addTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddCommand");
            addImage.GestureRecognizers.Add(addTap);
            headerBar.Children.Add(addImage);

            var filterImage = new Image { Source = "cp_filter_w.png", HeightRequest = 30, Aspect = Aspect.AspectFit };
            var filterTap = new TapGestureRecognizer { CommandParameter = filterEntry };
            filterTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowFilterCommand");
            filterImage.GestureRecognizers.Add(filterTap);
            headerBar.Children.Add(filterImage);

            titleViewGrid.Children.Add(headerBar);

            var filterBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            filterBar.SetBinding(VisualElement.IsVisibleProperty, "ShowFilter");

            filterEntry.SetBinding(Entry.TextProperty, "FilterTerm");
            filterEntry.BackgroundColor = Color.FromHex("#333333");
            filterEntry.TextColor = Color.White;
            filterEntry.Placeholder = Translate("Filter");
            filterEntry.PlaceholderColor = Color.FromHex("#AAAAAA");
            filterEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            filterEntry.VerticalOptions = LayoutOptions.FillAndExpand;
            filterEntry.SetBinding(Entry.ReturnCommandProperty, "ApplyFilterCommand");
            filterBar.Children.Add(filterEntry);

            var cancelFilterImage = new Image { Source = "cp_cancel_w.png", HeightRequest = 30, Aspect = Aspect.AspectFit };
            var cancelFilterTap = new TapGestureRecognizer { CommandParameter = filterEntry };
            cancelFilterTap.SetBinding(TapGestureRecognizer.CommandProperty, "HideFilterCommand");
            cancelFilterImage.GestureRecognizers.Add(cancelFilterTap);
            filterBar.Children.Add(cancelFilterImage);

            titleViewGrid.Children.Add(filterBar);
            NavigationPage.SetTitleView(this, titleViewGrid);

            // Page content
            var contentGrid = new Grid { RowSpacing = 0 };
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            templateListView.SetBinding(ListView.ItemsSourceProperty, "ChatTextTemplateList");
            templateListView.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            templateListView.RowHeight = 90;
            templateListView.BackgroundColor = Color.FromHex("#AAAAAA");
            Grid.SetRow(templateListView, 0);
            Grid.SetRowSpan(templateListView, 2);
            Grid.SetColumnSpan(templateListView, 1);
            templateListView.SeparatorVisibility = SeparatorVisibility.None;

            var listHeader = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            listHeader.Children.Add(new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 1
            });
            var headerSpacer = new BoxView { BackgroundColor = Color.Transparent };
            headerSpacer.SetBinding(VisualElement.HeightRequestProperty, "TemplateListHeaderHeight");
            headerSpacer.SetBinding(VisualElement.IsVisibleProperty, "ShowEdit");
            listHeader.Children.Add(headerSpacer);
            templateListView.Header = listHeader;

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new ChatTextTemplateCellTemplate
            {
                parentValues = new object[] { itemTemplate, templateListView, contentGrid, this },
                root = this
            };
            ((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            templateListView.ItemTemplate = itemTemplate;

            var listFooter = new StackLayout { HeightRequest = 20 };
            listFooter.Children.Add(new Label());
            templateListView.Footer = listFooter;

            contentGrid.Children.Add(templateListView);

            // Edit panel
            var editPanel = new StackLayout
            {
                BackgroundColor = Color.FromHex("#555555"),
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(editPanel, 0);
            editPanel.SetBinding(VisualElement.IsVisibleProperty, "ShowEdit");

            var editGrid = new Grid
            {
                RowSpacing = 5,
                ColumnSpacing = 1,
                Padding = new Thickness(5)
            };
            editGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            editGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            editGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            editGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            editGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            editGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var keyCaption = new Label
            {
                Text = Translate("ChatTemplate_Key"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetRow(keyCaption, 0);
            Grid.SetColumn(keyCaption, 0);
            editGrid.Children.Add(keyCaption);

            var keyEditStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(keyEditStack, 0);
            Grid.SetColumn(keyEditStack, 1);
            keyEditStack.SetBinding(VisualElement.IsVisibleProperty, "EditingChatTextTemplate.IsEditable");

            var textKeyEntry = new Entry
            {
                Keyboard = Keyboard.Plain,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            textKeyEntry.SetBinding(Entry.TextProperty, "EditingChatTextTemplate.TextKey");
            textKeyEntry.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            var invalidKeyTrigger = new DataTrigger(typeof(Entry))
            {
                Binding = new Binding("EditingChatTextTemplate.IsTextKeyValid"),
                Value = "false"
            };
            invalidKeyTrigger.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.FromHex("#ff2222") });
            textKeyEntry.Triggers.Add(invalidKeyTrigger);
            keyEditStack.Children.Add(textKeyEntry);

            var textKeyHelpButton = new ImageButton
            {
                Source = "cp_help.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            textKeyHelpButton.SetBinding(ImageButton.CommandProperty, "ShowTextKeyHelpCommand");
            keyEditStack.Children.Add(textKeyHelpButton);
            editGrid.Children.Add(keyEditStack);

            var textKeyLabel = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetRow(textKeyLabel, 0);
            Grid.SetColumn(textKeyLabel, 1);
            textKeyLabel.SetBinding(Label.TextProperty, "EditingChatTextTemplate.TextKey");
            textKeyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("EditingChatTextTemplate.IsEditable", converter: negator));
            editGrid.Children.Add(textKeyLabel);

            var valueCaption = new Label
            {
                Text = Translate("ChatTemplate_Value"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetRow(valueCaption, 1);
            Grid.SetColumn(valueCaption, 0);
            editGrid.Children.Add(valueCaption);

            Grid.SetRow(messageEditor, 1);
            Grid.SetColumn(messageEditor, 1);
            messageEditor.SetBinding(Editor.TextProperty, "EditingChatTextTemplate.TextValue");
            messageEditor.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            messageEditor.Keyboard = Keyboard.Chat;
            messageEditor.VerticalOptions = LayoutOptions.FillAndExpand;
            messageEditor.SetBinding(VisualElement.IsVisibleProperty, "EditingChatTextTemplate.IsEditable");
            var editorFocusBehavior = new EventToCommandBehavior { EventName = "Focused" };
            editorFocusBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "MessageEditorFocusCommand");
            messageEditor.Behaviors.Add(editorFocusBehavior);
            editGrid.Children.Add(messageEditor);

            var textValueScroll = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };
            Grid.SetRow(textValueScroll, 1);
            Grid.SetColumn(textValueScroll, 1);
            textValueScroll.SetBinding(VisualElement.IsVisibleProperty, new Binding("EditingChatTextTemplate.IsEditable", converter: negator));

            var textValueLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(5)
            };
            textValueLabel.SetBinding(Label.TextProperty, "EditingChatTextTemplate.TextValue");
            textValueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("EditingChatTextTemplate.IsEditable", converter: negator));
            textValueScroll.Content = textValueLabel;
            editGrid.Children.Add(textValueScroll);

            var publicCaption = new Label
            {
                Text = Translate("Public"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetRow(publicCaption, 2);
            Grid.SetColumn(publicCaption, 0);
            editGrid.Children.Add(publicCaption);

            var publicSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(publicSwitch, 2);
            Grid.SetColumn(publicSwitch, 1);
            publicSwitch.SetBinding(Switch.IsToggledProperty, "EditingChatTextTemplate.IsPublicType");
            publicSwitch.SetBinding(VisualElement.IsEnabledProperty, "EditingChatTextTemplate.IsEditable");
            editGrid.Children.Add(publicSwitch);

            var actionBar = new StackLayout
            {
                BackgroundColor = Color.FromHex("#333333"),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(actionBar, 3);
            Grid.SetColumnSpan(actionBar, 2);
            actionBar.SetBinding(VisualElement.IsVisibleProperty, "EditingChatTextTemplate.IsEditable");

            var saveButton = new Button
            {
                Text = Translate("Save"),
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = 15
            };
            saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
            actionBar.Children.Add(saveButton);

            var saveAndAddNextButton = new Button
            {
                Text = Translate("SaveAndAddNext"),
                WidthRequest = 150,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 15,
                IsVisible = false
            };
            saveAndAddNextButton.SetBinding(Button.CommandProperty, "SaveAndAddNextCommand");
            var newTemplateTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("EditingChatTextTemplate.ID"),
                Value = "0"
            };
            newTemplateTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            saveAndAddNextButton.Triggers.Add(newTemplateTrigger);
            actionBar.Children.Add(saveAndAddNextButton);

            var cancelButton = new Button
            {
                Text = Translate("Cancel"),
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 15
            };
            cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
            actionBar.Children.Add(cancelButton);

            editGrid.Children.Add(actionBar);
            editPanel.Children.Add(editGrid);

            editPanel.Children.Add(new StackLayout
            {
                BackgroundColor = Color.Black,
                HeightRequest = 3,
                Spacing = 0
            });
            contentGrid.Children.Add(editPanel);

            // Text key help overlay
            var helpOverlay = new ContentView
            {
                BackgroundColor = Color.FromHex("#CCCCCCCC"),
                Padding = new Thickness(0)
            };
            Grid.SetRowSpan(helpOverlay, 2);
            helpOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsTextKeyHelpVisible");
            AbsoluteLayout.SetLayoutBounds(helpOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(helpOverlay, AbsoluteLayoutFlags.All);

            var helpHolder = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 100, 0, 0)
            };

            var helpFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#666666"),
                BorderColor = Color.FromHex("#555555"),
                CornerRadius = 8,
                Padding = new Thickness(5)
            };

            var helpStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                WidthRequest = 250,
                BackgroundColor = Color.Transparent
            };

            helpStack.Children.Add(new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Translate("HelpText_ChatTextTemplateTextKey_1"),
                FontSize = 13,
                Margin = new Thickness(5)
            });

            helpStack.Children.Add(new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Translate("HelpText_ChatTextTemplateTextKey_2"),
                FontSize = 13,
                Margin = new Thickness(5)
            });

            helpStack.Children.Add(new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Translate("HelpText_ChatTextTemplateTextKey_3"),
                FontSize = 13,
                Margin = new Thickness(5)
            });

            var helpOkButton = new Button
            {
                Text = Translate("OK"),
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            helpOkButton.SetBinding(Button.CommandProperty, "HideTextKeyHelpCommand");
            helpStack.Children.Add(helpOkButton);

            helpFrame.Content = helpStack;
            helpHolder.Children.Add(helpFrame);
            helpOverlay.Content = helpHolder;
            contentGrid.Children.Add(helpOverlay);

            Content = contentGrid;
        }
    }
}
