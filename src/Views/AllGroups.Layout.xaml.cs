/*
 * Builds the AllGroups page in code. It registers converters, lets Prism wire the view model, and
 * binds three toolbar items, a grouped recycling ListView with status header labels and lazily
 * loaded templates, and an invitation overlay to view-model properties and commands. The overlay
 * shares the grid cell over the list and is shown while IsInvitationModalOpened is true.
 */
using System;
using ChatPointX.Helpers;
using FFImageLoading.Forms;
using Prism.Behaviors;
using Prism.Mvvm;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class AllGroups : ContentPage
    {
        private void InitializeComponent()
        {
            var negator = new NegateBooleanConverter();
            var transformer = new FFImageTransformationConverter();
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("negator", negator);
            resources.Add("transformer", transformer);

            SetValue(ViewModelLocator.AutowireViewModelProperty, true);
            SetBinding(Page.TitleProperty, new Binding("Title"));
            SetDynamicResource(VisualElement.StyleProperty, "ContentPageStyle");

            var addGroupItem = new ToolbarItem
            {
                Text = Translate("AddGroup"),
                IconImageSource = (ImageSource)new FileImageSourceConverter().ConvertFromInvariantString("cp_add_group_w.png"),
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            addGroupItem.SetBinding(MenuItem.CommandProperty, new Binding("GoToAddGroupCommand"));
            ToolbarItems.Add(addGroupItem);

            var searchItem = new ToolbarItem
            {
                Text = Translate("Search"),
                IconImageSource = (ImageSource)new FileImageSourceConverter().ConvertFromInvariantString("cp_search_w.png"),
                Priority = 1,
                Order = ToolbarItemOrder.Primary
            };
            searchItem.SetBinding(MenuItem.CommandProperty, new Binding("GoToSearchCommand"));
            ToolbarItems.Add(searchItem);

            var settingsItem = new ToolbarItem
            {
                Text = Translate("Settings"),
                IconImageSource = (ImageSource)new FileImageSourceConverter().ConvertFromInvariantString("cp_settings_w.png"),
                Priority = 2,
                Order = ToolbarItemOrder.Primary
            };
            settingsItem.SetBinding(MenuItem.CommandProperty, new Binding("GoToSettingsCommand"));
            ToolbarItems.Add(settingsItem);

            var rootGrid = new Grid();
            rootGrid.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var listView = new ListView(ListViewCachingStrategy.RecycleElement);
            lstView = listView;
            listView.SetBinding(ListView.ItemsSourceProperty, new Binding("GroupItems"));
            listView.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
            listView.BackgroundColor = Color.Transparent;
            listView.IsGroupingEnabled = true;
            listView.HasUnevenRows = true;

            var header = new StackLayout { Padding = new Thickness(0) };

            var spacerLabel = CreateHeaderLabel(1);
            spacerLabel.Text = "";
            header.Children.Add(spacerLabel);

            var loadingLabel = CreateHeaderLabel(100);
            loadingLabel.SetBinding(Label.TextProperty, new Binding("LocalizedMessage_LoadingMessage"));
            loadingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
            header.Children.Add(loadingLabel);

            var noGroupsLabel = CreateHeaderLabel(100);
            noGroupsLabel.SetBinding(Label.TextProperty, new Binding("LocalizedMessage_NoOtherChatGroupsMessage"));
            noGroupsLabel.Margin = new Thickness(5);
            noGroupsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRecordNotFound"));
            header.Children.Add(noGroupsLabel);

            var notFoundLabel = CreateHeaderLabel(100);
            notFoundLabel.SetBinding(Label.TextProperty, new Binding("LocalizedMessage_GroupNotFound"));
            notFoundLabel.Margin = new Thickness(5);
            notFoundLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRecordNotFoundByFilter"));
            header.Children.Add(notFoundLabel);

            listView.Header = header;

            var groupHeaderTemplate = new DataTemplate();
            var groupHeaderLoader = new GroupHeaderTemplateLoader
            {
                parentValues = new object[] { groupHeaderTemplate, listView, rootGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)groupHeaderTemplate).LoadTemplate = groupHeaderLoader.LoadDataTemplate;
            listView.GroupHeaderTemplate = groupHeaderTemplate;

            var itemTemplate = new DataTemplate();
            var itemLoader = new GroupItemTemplateLoader
            {
                parentValues = new object[] { itemTemplate, listView, rootGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = itemLoader.LoadDataTemplate;
            listView.ItemTemplate = itemTemplate;

            var itemTappedBehavior = new EventToCommandBehavior { EventName = "ItemTapped" };
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ItemTappedCommand"));
            itemTappedBehavior.EventArgsParameterPath = "Item";
            listView.Behaviors.Add(itemTappedBehavior);

            listView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };
            rootGrid.Children.Add(listView);

            var invitationOverlay = new ContentView
            {
                BackgroundColor = Color.FromHex("#CCCCCCCC"),
                Padding = new Thickness(0)
            };
            Grid.SetRowSpan(invitationOverlay, 1);
            invitationOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInvitationModalOpened"));
            AbsoluteLayout.SetLayoutBounds(invitationOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(invitationOverlay, AbsoluteLayoutFlags.All);
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CloseInvitationCommand"));
            invitationOverlay.GestureRecognizers.Add(closeTap);

            var modalHolder = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 50, 0, 0)
            };
            modalHolder.GestureRecognizers.Add(new TapGestureRecognizer());

            var modalFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#555555"),
                BorderColor = Color.FromHex("#555555"),
                CornerRadius = 8f,
                Padding = new Thickness(5)
            };

            var modalContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                WidthRequest = 350,
                BackgroundColor = Color.Transparent
            };

            var titleBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            var titleLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Translate("Invitations"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5),
                HeightRequest = 30
            };
            titleBar.Children.Add(titleLabel);
            var closeButton = new Button
            {
                Text = "X",
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 30,
                HeightRequest = 30,
                Padding = new Thickness(2)
            };
            closeButton.SetBinding(Button.CommandProperty, new Binding("CloseInvitationCommand"));
            titleBar.Children.Add(closeButton);
            modalContent.Children.Add(titleBar);

            var detailsGrid = new Grid
            {
                BackgroundColor = Color.FromHex("#777777"),
                Margin = new Thickness(2)
            };
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            for (int row = 0; row < 6; row++)
            {
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var invitationImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 120,
                HeightRequest = 120,
                Margin = new Thickness(20),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true
            };
            Grid.SetColumn(invitationImage, 0);
            Grid.SetColumnSpan(invitationImage, 2);
            invitationImage.SetBinding(CachedImage.SourceProperty, new Binding("SelectedInvitation.ImageSource"));
            invitationImage.SetValue(CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_user_unknown.png"));
            invitationImage.SetValue(CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_user_unknown.png"));
            invitationImage.CacheDuration = TimeSpan.FromDays(7);
            invitationImage.RetryCount = 1;
            invitationImage.SetBinding(CachedImage.TransformationsProperty, new Binding("SelectedInvitation.ImageSource", converter: transformer));
            detailsGrid.Children.Add(invitationImage);

            detailsGrid.Children.Add(CreateCaptionLabel("Conference", 1));
            detailsGrid.Children.Add(CreateCaptionLabel("Conference_Host", 2));
            detailsGrid.Children.Add(CreateCaptionLabel("CompanyName", 3));
            detailsGrid.Children.Add(CreateCaptionLabel("InvitationDate", 4));

            var groupNameLabel = CreateValueLabel("SelectedInvitation.GroupName", 1, 2);
            groupNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
            detailsGrid.Children.Add(groupNameLabel);

            var ownerNameLabel = CreateValueLabel("SelectedInvitation.OwnerName", 2, 2);
            ownerNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
            detailsGrid.Children.Add(ownerNameLabel);

            var countLabel = CreateValueLabel("SelectedInvitation.CountDescription", 3, 2);
            countLabel.LineBreakMode = LineBreakMode.TailTruncation;
            detailsGrid.Children.Add(countLabel);

            var createdDateLabel = CreateValueLabel("SelectedInvitation.CreatedDate", 4, 1);
            detailsGrid.Children.Add(createdDateLabel);

            var descriptionPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Margin = new Thickness(0, 12, 0, 0)
            };
            Grid.SetColumn(descriptionPanel, 0);
            Grid.SetRow(descriptionPanel, 5);
            Grid.SetColumnSpan(descriptionPanel, 2);
            var emptyDescriptionTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("SelectedInvitation.Description"),
                Value = ""
            };
            emptyDescriptionTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            descriptionPanel.Triggers.Add(emptyDescriptionTrigger);

            var descriptionCaption = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Translate("Description"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(3)
            };
            descriptionPanel.Children.Add(descriptionCaption);

            var descriptionLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White
            };
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("SelectedInvitation.Description"));
            descriptionLabel.FontSize = 15;
            descriptionLabel.Margin = new Thickness(3);
            descriptionLabel.MaxLines = 3;
            descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
            descriptionPanel.Children.Add(descriptionLabel);

            detailsGrid.Children.Add(descriptionPanel);
            modalContent.Children.Add(detailsGrid);

            var actionBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var acceptButton = CreateActionButton("Accept", LayoutOptions.StartAndExpand);
            acceptButton.SetBinding(Button.CommandProperty, new Binding("AcceptInvitationCommand"));
            acceptButton.SetBinding(Button.CommandParameterProperty, new Binding("SelectedInvitation"));
            actionBar.Children.Add(acceptButton);

            var rejectButton = CreateActionButton("Reject", LayoutOptions.EndAndExpand);
            rejectButton.SetBinding(Button.CommandProperty, new Binding("RejectInvitationCommand"));
            rejectButton.SetBinding(Button.CommandParameterProperty, new Binding("SelectedInvitation"));
            actionBar.Children.Add(rejectButton);

            modalContent.Children.Add(actionBar);
            modalFrame.Content = modalContent;
            modalHolder.Children.Add(modalFrame);
            invitationOverlay.Content = modalHolder;
            rootGrid.Children.Add(invitationOverlay);

            Content = rootGrid;
        }

        private static string Translate(string key)
        {
            // Calls the markup extension directly with a null service provider and casts its
            // result to string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static Label CreateHeaderLabel(double heightRequest)
        {
            var label = new Label();
            label.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
            label.Font = Font.SystemFontOfSize(13, FontAttributes.Bold);
            label.HeightRequest = heightRequest;
            return label;
        }

        /// <summary>
        /// Captions go in column 0 and values from CreateValueLabel in column 1. Rows 1 to 4 pair
        /// them, since row 0 holds the image and row 5 the description.
        /// </summary>
        private static Label CreateCaptionLabel(string textKey, int row)
        {
            var label = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Translate(textKey),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(3)
            };
            Grid.SetColumn(label, 0);
            Grid.SetRow(label, row);
            return label;
        }

        private static Label CreateValueLabel(string path, int row, int maxLines)
        {
            var label = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White
            };
            Grid.SetColumn(label, 1);
            Grid.SetRow(label, row);
            label.SetBinding(Label.TextProperty, new Binding(path));
            label.Margin = new Thickness(3);
            // The name, host and count labels pass 2 and the date passes 1.
            label.MaxLines = maxLines;
            return label;
        }

        private static Button CreateActionButton(string textKey, LayoutOptions horizontalOptions)
        {
            return new Button
            {
                Text = Translate(textKey),
                FontSize = 16,
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFFF33"),
                HorizontalOptions = horizontalOptions
            };
        }
    }
}
