/*
 * Builds the Contacts page entirely in code, with Prism autowiring the view model that every
 * binding path here resolves against. Toolbar items, the item-tap behavior and the invitation
 * dialog buttons forward to that view model's commands. A grouped, row-recycling list shows
 * GroupItems under header labels toggled by IsLoading, IsRecordNotFound and
 * IsRecordNotFoundByFilter. A translucent overlay, visible while IsInvitationModalOpened is true,
 * presents SelectedInvitation and passes it to the accept and reject commands. Resources must be
 * filled before any image binding, since the dialog and each list row fetch the "transformer"
 * converter from them.
 */
using ChatPointX.i18n;
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChatPointX.Helpers;

namespace ChatPointX.Views
{
    public partial class Contacts : ContentPage
    {
        /// <summary>
        /// Assigned in InitializeComponent, so it is null until that method has run.
        /// </summary>
        private ListView lstView;

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "negator", new NegateBooleanConverter() },
                { "transformer", new FFImageTransformationConverter() }
            };
            ViewModelLocator.SetAutowireViewModel(this, true);
            this.SetBinding(TitleProperty, "Title");
            SetDynamicResource(StyleProperty, "ContentPageStyle");

            var addContactItem = new ToolbarItem
            {
                Text = Translate("AddContact"),
                IconImageSource = "cp_add_contact_w.png",
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            addContactItem.SetBinding(MenuItem.CommandProperty, "GoToAddContactCommand");
            ToolbarItems.Add(addContactItem);

            var searchItem = new ToolbarItem
            {
                Text = Translate("Search"),
                IconImageSource = "cp_search_w.png",
                Priority = 1,
                Order = ToolbarItemOrder.Primary
            };
            searchItem.SetBinding(MenuItem.CommandProperty, "GoToSearchCommand");
            ToolbarItems.Add(searchItem);

            var settingsItem = new ToolbarItem
            {
                Text = Translate("Settings"),
                IconImageSource = "cp_settings_w.png",
                Priority = 2,
                Order = ToolbarItemOrder.Primary
            };
            settingsItem.SetBinding(MenuItem.CommandProperty, "GoToSettingsCommand");
            ToolbarItems.Add(settingsItem);

            var rootGrid = new Grid();
            rootGrid.SetDynamicResource(StyleProperty, "ListViewStyle");
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            lstView = new ListView(ListViewCachingStrategy.RecycleElement);
            lstView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "GroupItems");
            lstView.SetDynamicResource(StyleProperty, "ListViewStyle");
            lstView.BackgroundColor = Color.Transparent;
            lstView.IsGroupingEnabled = true;
            lstView.HasUnevenRows = true;

            var header = new StackLayout { Padding = new Thickness(0, 0, 0, 0) };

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
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 100
            };
            loadingLabel.SetBinding(Label.TextProperty, "LocalizedMessage_LoadingMessage");
            loadingLabel.SetDynamicResource(StyleProperty, "ListViewHeaderLabelStyle");
            loadingLabel.SetBinding(IsVisibleProperty, "IsLoading");
            header.Children.Add(loadingLabel);

            var noContactsLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 100,
                Margin = new Thickness(5)
            };
            noContactsLabel.SetBinding(Label.TextProperty, "LocalizedMessage_NoContactsMessage");
            noContactsLabel.SetDynamicResource(StyleProperty, "ListViewHeaderLabelStyle");
            noContactsLabel.SetBinding(IsVisibleProperty, "IsRecordNotFound");
            header.Children.Add(noContactsLabel);

            var notFoundLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 100,
                Margin = new Thickness(5)
            };
            notFoundLabel.SetBinding(Label.TextProperty, "LocalizedMessage_ContactNotFound");
            notFoundLabel.SetDynamicResource(StyleProperty, "ListViewHeaderLabelStyle");
            notFoundLabel.SetBinding(IsVisibleProperty, "IsRecordNotFoundByFilter");
            header.Children.Add(notFoundLabel);

            lstView.Header = header;
            lstView.GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate);
            lstView.ItemTemplate = new DataTemplate(LoadItemTemplate);

            var itemTappedBehavior = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
            lstView.Behaviors.Add(itemTappedBehavior);

            lstView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };
            rootGrid.Children.Add(lstView);

            var invitationOverlay = new ContentView
            {
                BackgroundColor = new Color(0.8, 0.8, 0.8, 0.8),
                Padding = new Thickness(0)
            };
            Grid.SetRowSpan(invitationOverlay, 1);
            invitationOverlay.SetBinding(IsVisibleProperty, "IsInvitationModalOpened");
            AbsoluteLayout.SetLayoutBounds(invitationOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(invitationOverlay, AbsoluteLayoutFlags.All);
            var closeOverlayTap = new TapGestureRecognizer();
            closeOverlayTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseInvitationCommand");
            invitationOverlay.GestureRecognizers.Add(closeOverlayTap);

            var dialogHolder = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 50, 0, 0)
            };
            dialogHolder.GestureRecognizers.Add(new TapGestureRecognizer());

            var dialogFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#555555"),
                BorderColor = Color.FromHex("#555555"),
                CornerRadius = 8,
                Padding = new Thickness(5)
            };

            var dialogContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                WidthRequest = 300,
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
            closeButton.SetBinding(Button.CommandProperty, "CloseInvitationCommand");
            titleBar.Children.Add(closeButton);
            dialogContent.Children.Add(titleBar);

            var infoGrid = new Grid
            {
                BackgroundColor = Color.FromHex("#777777"),
                Margin = new Thickness(2)
            };
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var invitationImage = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 120,
                HeightRequest = 120,
                Margin = new Thickness(20),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = "cp_user_unknown.png",
                LoadingPlaceholder = "cp_user_unknown.png",
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 1
            };
            Grid.SetColumn(invitationImage, 0);
            Grid.SetColumnSpan(invitationImage, 2);
            invitationImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "SelectedInvitation.ImageSource");
            invitationImage.SetBinding(FFImageLoading.Forms.CachedImage.TransformationsProperty,
                new Binding("SelectedInvitation.ImageSource", converter: (IValueConverter)Resources["transformer"]));
            infoGrid.Children.Add(invitationImage);

            infoGrid.Children.Add(new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Translate("UserName"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(3)
            }, 0, 1);

            infoGrid.Children.Add(new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Translate("CompanyName"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(3)
            }, 0, 2);

            infoGrid.Children.Add(new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Text = Translate("InvitationDate"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(3)
            }, 0, 3);

            var groupNameLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Margin = new Thickness(3),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            groupNameLabel.SetBinding(Label.TextProperty, "SelectedInvitation.GroupName");
            infoGrid.Children.Add(groupNameLabel, 1, 1);

            var descriptionLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Margin = new Thickness(3),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            descriptionLabel.SetBinding(Label.TextProperty, "SelectedInvitation.Description");
            infoGrid.Children.Add(descriptionLabel, 1, 2);

            var createdDateLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Margin = new Thickness(3),
                MaxLines = 1
            };
            createdDateLabel.SetBinding(Label.TextProperty, "SelectedInvitation.CreatedDate");
            infoGrid.Children.Add(createdDateLabel, 1, 3);

            dialogContent.Children.Add(infoGrid);

            var buttonBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var acceptButton = new Button
            {
                Text = Translate("Accept"),
                FontSize = 16,
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFFF33"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            acceptButton.SetBinding(Button.CommandProperty, "AcceptInvitationCommand");
            acceptButton.SetBinding(Button.CommandParameterProperty, "SelectedInvitation");
            buttonBar.Children.Add(acceptButton);

            var rejectButton = new Button
            {
                Text = Translate("Reject"),
                FontSize = 16,
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFFF33"),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            rejectButton.SetBinding(Button.CommandProperty, "RejectInvitationCommand");
            rejectButton.SetBinding(Button.CommandParameterProperty, "SelectedInvitation");
            buttonBar.Children.Add(rejectButton);

            dialogContent.Children.Add(buttonBar);
            dialogFrame.Content = dialogContent;
            dialogHolder.Children.Add(dialogFrame);
            invitationOverlay.Content = dialogHolder;
            rootGrid.Children.Add(invitationOverlay);

            Content = rootGrid;
        }

        private static string Translate(string key)
        {
            // Runs the markup extension directly with a null service provider and casts its result
            // to string, so toolbar, label and button text can be localized outside XAML.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// A contact or invitation row: the person's picture, name, and company (with the state of
        /// an invitation sent).
        /// </summary>
        private object LoadItemTemplate()
        {
            var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var icon = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 64,
                HeightRequest = 64,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = "cp_user_unknown.png",
                LoadingPlaceholder = "cp_user_unknown.png",
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 1
            };
            icon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageSource");
            icon.SetBinding(FFImageLoading.Forms.CachedImage.TransformationsProperty,
                new Binding("ImageSource", converter: (IValueConverter)Resources["transformer"]));
            // Left 0, right 1, top 0, bottom 2 puts the 64-unit icon in column 0 across both rows,
            // beside the 40-unit name row and the flexible description row.
            grid.Children.Add(icon, 0, 1, 0, 2);

            var name = new Label();
            name.SetBinding(Label.TextProperty, "GroupName");
            name.SetDynamicResource(StyleProperty, "ViewCellHeaderLabelStyle");
            grid.Children.Add(name, 1, 0);

            var description = new Label { MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation };
            description.SetBinding(Label.TextProperty, "Description");
            description.SetDynamicResource(StyleProperty, "ViewCellContentLabelStyle");
            grid.Children.Add(description, 1, 1);

            return new ViewCell { View = grid };
        }

        private void ListView_Refreshing(object sender, EventArgs e)
        {
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }

        private void ListView_Scrolled(object sender, ScrolledEventArgs e) { }
    }
}
