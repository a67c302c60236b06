/*
 * Builds the search key admin page in code: a title bar where ShowFilter swaps the title and
 * buttons for a filter entry, a grouped list, and create-group and delete overlays.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.ViewModels;
using Plugin.CurrentActivity;
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class AdminSearchKeyPage : ContentPage, IDestructible
    {
        private AdminSearchKeyPage search_key_group_page;
        private Entry filter_bar;
        private ListView lstView;

        private static string Translate(string key)
        {
            // Resolves the key with no service provider, so the text is fixed when the page is
            // built.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Both overlays share the list's single grid cell and cover it when visible.
        /// </summary>
        private void InitializeComponent()
        {
            search_key_group_page = this;

            var negator = new NegateBooleanConverter();
            Resources = new ResourceDictionary();
            Resources.Add("negator", negator);
            ViewModelLocator.SetAutowireViewModel(this, true);
            Title = Translate("SearchKeyAdministration");
            SetDynamicResource(StyleProperty, "ContentPageStyle");

            // Title bar
            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
                Margin = new Thickness(1)
            };

            var titleLabel = new Label
            {
                Text = Translate("SearchKeyAdministration"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            titleLabel.SetBinding(IsVisibleProperty, new Binding("ShowFilter", converter: negator));
            titleView.Children.Add(titleLabel);

            filter_bar = new Entry
            {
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

            var hideFilterButton = new ImageButton
            {
                Source = "cp_cancel_w.png",
                BackgroundColor = Color.Transparent,
                HeightRequest = 30,
                Aspect = Aspect.AspectFit,
                CommandParameter = filter_bar
            };
            hideFilterButton.SetBinding(IsVisibleProperty, "ShowFilter");
            hideFilterButton.SetBinding(ImageButton.CommandProperty, "HideFilterCommand");
            titleView.Children.Add(hideFilterButton);

            var addGroupButton = new ImageButton
            {
                Source = "cp_add_key_group_w.png",
                BackgroundColor = Color.Transparent,
                HeightRequest = 30,
                Aspect = Aspect.AspectFit
            };
            addGroupButton.SetBinding(IsVisibleProperty, new Binding("ShowFilter", converter: negator));
            addGroupButton.SetBinding(ImageButton.CommandProperty, "ShowAddSearchKeyGroupCommand");
            titleView.Children.Add(addGroupButton);

            var showFilterButton = new ImageButton
            {
                Source = "cp_filter_w.png",
                BackgroundColor = Color.Transparent,
                HeightRequest = 30,
                Aspect = Aspect.AspectFit,
                CommandParameter = filter_bar,
                Margin = new Thickness(5)
            };
            showFilterButton.SetBinding(IsVisibleProperty, new Binding("ShowFilter", converter: negator));
            showFilterButton.SetBinding(ImageButton.CommandProperty, "ShowFilterCommand");
            titleView.Children.Add(showFilterButton);

            NavigationPage.SetTitleView(this, titleView);

            // Main grid
            var grid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 5
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            lstView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true
            };
            // The cells find the list by its name, as x:Name would register it.
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, new Xamarin.Forms.Internals.NameScope());
            ((Xamarin.Forms.Internals.INameScope)Xamarin.Forms.Internals.NameScope.GetNameScope(this)).RegisterName("lstView", lstView);
            lstView.SetBinding(ListView.ItemsSourceProperty, "GroupItems");
            lstView.SetDynamicResource(StyleProperty, "ListViewStyle");
            Grid.SetColumn(lstView, 0);
            Grid.SetRow(lstView, 0);
            Grid.SetColumnSpan(lstView, 1);

            var header = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0)
            };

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

            var loadingIndicator = new ActivityIndicator
            {
                Color = Color.Blue,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 80
            };
            loadingIndicator.SetBinding(IsVisibleProperty, "IsLoading");
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            header.Children.Add(loadingIndicator);

            var loadingLabel = new Label
            {
                Text = Translate("LoadingMessage"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 30
            };
            loadingLabel.SetDynamicResource(StyleProperty, "ListViewHeaderLabelStyle");
            loadingLabel.SetBinding(IsVisibleProperty, "IsLoading");
            header.Children.Add(loadingLabel);

            var notFoundLabel = new Label
            {
                Text = Translate("SearchKeywordsNotFound"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HeightRequest = 100,
                Margin = new Thickness(5)
            };
            notFoundLabel.SetDynamicResource(StyleProperty, "ListViewHeaderLabelStyle");
            notFoundLabel.SetBinding(IsVisibleProperty, "IsRecordNotFound");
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
            grid.Children.Add(lstView);

            // Create search key group overlay
            var editGroupOverlay = new ContentView
            {
                BackgroundColor = Color.FromHex("#CCCCCCCC"),
                Padding = new Thickness(0)
            };
            Grid.SetColumnSpan(editGroupOverlay, 1);
            editGroupOverlay.SetBinding(IsVisibleProperty, "IsEditSearchKeyGroupVisible");
            AbsoluteLayout.SetLayoutBounds(editGroupOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(editGroupOverlay, AbsoluteLayoutFlags.All);

            var editGroupHolder = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 100, 0, 0)
            };

            var editGroupFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#555555"),
                BorderColor = Color.FromHex("#555555"),
                OutlineColor = Color.FromHex("#555555"),
                CornerRadius = 8,
                Padding = new Thickness(5)
            };

            var editGroupContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                WidthRequest = 250,
                BackgroundColor = Color.Transparent
            };

            var editGroupTitle = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFFFFF"),
                Text = Translate("CreateSearchKeyGroup"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5)
            };
            editGroupContent.Children.Add(editGroupTitle);

            var groupNameHolder = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromHex("#777777")
            };

            var groupNameEntry = new Entry
            {
                BackgroundColor = Color.FromHex("#DDDDDD"),
                TextColor = Color.FromHex("#000000"),
                Placeholder = Translate("SearchKeyGroupName"),
                PlaceholderColor = Color.FromHex("#888888"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2)
            };
            groupNameEntry.SetBinding(Entry.TextProperty, "NewSearchKeyGroupName");
            groupNameHolder.Children.Add(groupNameEntry);
            editGroupContent.Children.Add(groupNameHolder);

            var editGroupButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var confirmEditGroupButton = new Button
            {
                Text = Translate("OK"),
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            confirmEditGroupButton.SetBinding(Button.CommandProperty, "ConfirmEditSearchKeyGroupCommand");
            editGroupButtons.Children.Add(confirmEditGroupButton);

            var cancelEditGroupButton = new Button
            {
                Text = Translate("Cancel"),
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            cancelEditGroupButton.SetBinding(Button.CommandProperty, "CancelEditSearchKeyGroupCommand");
            editGroupButtons.Children.Add(cancelEditGroupButton);

            editGroupContent.Children.Add(editGroupButtons);
            editGroupFrame.Content = editGroupContent;
            editGroupHolder.Children.Add(editGroupFrame);
            editGroupOverlay.Content = editGroupHolder;
            grid.Children.Add(editGroupOverlay);

            // Delete search key overlay
            var deleteKeyOverlay = new ContentView
            {
                BackgroundColor = Color.FromHex("#C0808080"),
                Padding = new Thickness(10, 0)
            };
            Grid.SetColumnSpan(deleteKeyOverlay, 1);
            deleteKeyOverlay.SetBinding(IsVisibleProperty, "IsDeleteSearchKeyVisible");
            AbsoluteLayout.SetLayoutBounds(deleteKeyOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(deleteKeyOverlay, AbsoluteLayoutFlags.All);

            var deleteKeyHolder = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 50, 0, 0)
            };

            var deleteKeyFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#555555"),
                BorderColor = Color.Default,
                OutlineColor = Color.FromHex("#555555"),
                CornerRadius = 8,
                Padding = new Thickness(5)
            };

            var deleteKeyContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                WidthRequest = 250,
                BackgroundColor = Color.Transparent
            };

            var deleteKeyTitle = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFFFFF"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5)
            };
            deleteKeyTitle.SetBinding(Label.TextProperty, new Binding("DeleteSearchKeyTitle", stringFormat: "⚠\uFE0F  {0}"));
            deleteKeyContent.Children.Add(deleteKeyTitle);

            var deleteKeyMessage = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFFF33"),
                FontSize = 14,
                Margin = new Thickness(5)
            };
            deleteKeyMessage.SetBinding(Label.TextProperty, "DeleteSearchKeyMessage");
            deleteKeyContent.Children.Add(deleteKeyMessage);

            var confirmTextHolder = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#777777")
            };

            var confirmTextEntry = new Entry
            {
                Keyboard = Keyboard.Plain,
                BackgroundColor = Color.FromHex("#DDDDDD"),
                TextColor = Color.FromHex("#000000"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2)
            };
            confirmTextEntry.SetBinding(Entry.TextProperty, "DeleteSearchKeyConfirmText");
            confirmTextEntry.SetBinding(Entry.ReturnCommandProperty, "CheckDeleteSearchKeyConfirmTextCommand");

            var confirmTextChangedBehavior = new EventToCommandBehavior
            {
                EventName = "TextChanged"
            };
            confirmTextChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "CheckDeleteSearchKeyConfirmTextCommand");
            confirmTextEntry.Behaviors.Add(confirmTextChangedBehavior);

            confirmTextHolder.Children.Add(confirmTextEntry);
            deleteKeyContent.Children.Add(confirmTextHolder);

            var deleteKeyButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            var confirmDeleteButton = new Button
            {
                Text = Translate("Delete"),
                WidthRequest = 100,
                BackgroundColor = Color.Red,
                TextColor = Color.FromHex("#FFFF33"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            confirmDeleteButton.SetBinding(Button.CommandProperty, "ConfirmDeleteSearchKeyCommand");
            confirmDeleteButton.SetBinding(IsVisibleProperty, "IsDeleteSearchKeyConfirmButtonVisible");
            deleteKeyButtons.Children.Add(confirmDeleteButton);

            var cancelDeleteButton = new Button
            {
                Text = Translate("Cancel"),
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            cancelDeleteButton.SetBinding(Button.CommandProperty, "CancelDeleteSearchKeyCommand");
            deleteKeyButtons.Children.Add(cancelDeleteButton);

            deleteKeyContent.Children.Add(deleteKeyButtons);
            deleteKeyFrame.Content = deleteKeyContent;
            deleteKeyHolder.Children.Add(deleteKeyFrame);
            deleteKeyOverlay.Content = deleteKeyHolder;
            grid.Children.Add(deleteKeyOverlay);

            Content = grid;
        }
    }
}
