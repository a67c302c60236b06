/*
 * Builds the member detail page in code: a filter title bar, a member header, a common-groups list
 * and a tap-to-close enlarged icon overlay, all bound to the autowired view model.
 */
using System;

using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChatPointX.Helpers;

namespace ChatPointX.Views
{
	public partial class UserDetailPage : Xamarin.Forms.ContentPage, IDestructible
	{
		private static string Translate(string key)
		{
			// Calls the markup extension directly with no service provider to get a localized
			// string outside XAML.
			return (string)new TranslateExtension { Text = key }.ProvideValue(null);
		}

		/// <summary>
		/// The enlarged icon view spans all three rows and is added to pageGrid last, so it draws
		/// over the header and the list when shown.
		/// </summary>
		private void InitializeComponent()
		{
			var transformer = new FFImageTransformationConverter();
			Resources = new ResourceDictionary();
			Resources.Add("negator", new NegateBooleanConverter());
			Resources.Add("transformer", transformer);

			ViewModelLocator.SetAutowireViewModel(this, true);
			Title = Translate("UserDetail");
			this.SetDynamicResource(VisualElement.StyleProperty, "ContentPageStyle");

			// Title bar with the page title and the group filter
			var titleBar = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 40,
				Spacing = 10,
				Margin = new Thickness(5)
			};

			group_name_label = new Label
			{
				Text = Translate("UserDetail"),
				BackgroundColor = Color.Transparent,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold
			};
			var hideTitleTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("ShowFilter"),
				Value = "True"
			};
			hideTitleTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
			group_name_label.Triggers.Add(hideTitleTrigger);
			titleBar.Children.Add(group_name_label);

			filter_bar = new Entry
			{
				BackgroundColor = Color.Transparent,
				TextColor = Color.White,
				Placeholder = Translate("Filter"),
				PlaceholderColor = Color.FromHex("#AAAAAA"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			filter_bar.SetBinding(Entry.TextProperty, "FilterTerm");
			filter_bar.SetBinding(Entry.ReturnCommandProperty, "ApplyFilterCommand");
			filter_bar.SetBinding(VisualElement.IsVisibleProperty, "ShowFilter");
			titleBar.Children.Add(filter_bar);

			var cancelFilterButton = new ImageButton
			{
				BackgroundColor = Color.Transparent,
				Source = "cp_cancel_w.png",
				HeightRequest = 30,
				WidthRequest = 30,
				Aspect = Aspect.AspectFit
			};
			cancelFilterButton.SetBinding(VisualElement.IsVisibleProperty, "ShowFilter");
			cancelFilterButton.SetBinding(ImageButton.CommandProperty, "HideFilterCommand");
			cancelFilterButton.CommandParameter = filter_bar;
			titleBar.Children.Add(cancelFilterButton);

			NavigationPage.SetTitleView(this, titleBar);

			// Page layout
			var pageGrid = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0
			};
			pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(122) });
			pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
			pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			// Member header
			var headerGrid = new Grid();
			Grid.SetRow(headerGrid, 0);
			Grid.SetColumn(headerGrid, 0);
			Grid.SetColumnSpan(headerGrid, 1);
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
			headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var iconBackground = new Button
			{
				WidthRequest = 88,
				HeightRequest = 88,
				CornerRadius = 44,
				BackgroundColor = Color.FromHex("#AAAAAA"),
				Opacity = 0.6,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(iconBackground, 0);
			Grid.SetColumn(iconBackground, 1);
			Grid.SetColumnSpan(iconBackground, 1);
			iconBackground.SetBinding(Button.CommandProperty, "ShowIconViewCommand");
			headerGrid.Children.Add(iconBackground);

			var userIcon = new CachedImage
			{
				Aspect = Aspect.AspectFill,
				WidthRequest = 80,
				HeightRequest = 80,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				DownsampleToViewSize = true,
				ErrorPlaceholder = ImageSource.FromFile("cp_user_unknown.png"),
				LoadingPlaceholder = ImageSource.FromFile("cp_user_unknown.png"),
				CacheDuration = TimeSpan.FromDays(7),
				RetryCount = 1
			};
			Grid.SetRow(userIcon, 0);
			Grid.SetColumn(userIcon, 1);
			Grid.SetColumnSpan(userIcon, 1);
			userIcon.SetBinding(CachedImage.SourceProperty, "GroupMember.UserIconImageSource");
			userIcon.SetBinding(CachedImage.TransformationsProperty, new Binding("GroupMember.UserIconImageSource", converter: transformer));
			headerGrid.Children.Add(userIcon);

			var iconOverlay = new Button
			{
				WidthRequest = 88,
				HeightRequest = 88,
				CornerRadius = 44,
				BackgroundColor = Color.FromHex("#AAAAAA"),
				Opacity = 0.1,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(iconOverlay, 0);
			Grid.SetColumn(iconOverlay, 1);
			Grid.SetColumnSpan(iconOverlay, 1);
			iconOverlay.SetBinding(Button.CommandProperty, "ShowIconViewCommand");
			headerGrid.Children.Add(iconOverlay);

			var memberInfo = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness(10, 10, 5, 5),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Spacing = Device.RuntimePlatform == Device.Android ? 3 : Device.RuntimePlatform == Device.iOS ? 5 : 0
			};
			Grid.SetRow(memberInfo, 0);
			Grid.SetColumn(memberInfo, 0);
			Grid.SetColumnSpan(memberInfo, 1);

			var userNameLabel = new Label
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			userNameLabel.SetBinding(Label.TextProperty, "GroupMember.UserName");
			userNameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
			memberInfo.Children.Add(userNameLabel);

			var userTypeLabel = new Label
			{
				FontSize = 14,
				Margin = new Thickness(5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			userTypeLabel.SetBinding(Label.TextProperty, "GroupMember.UserType");
			userTypeLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
			memberInfo.Children.Add(userTypeLabel);

			var emailLabel = new Label
			{
				FontSize = 14,
				Margin = new Thickness(5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				MaxLines = 2
			};
			emailLabel.SetBinding(Label.TextProperty, "GroupMember.Email");
			emailLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
			memberInfo.Children.Add(emailLabel);

			var searchLinks = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(1, 0, 0, 0),
				Spacing = 1
			};

			var documentsIcon = new ImageButton
			{
				Source = "cp_document_w.png",
				Aspect = Aspect.AspectFit,
				HeightRequest = 30,
				WidthRequest = 30,
				CornerRadius = 15,
				Padding = new Thickness(5),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			documentsIcon.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
			documentsIcon.SetBinding(ImageButton.CommandProperty, "SearchFileCommand");
			searchLinks.Children.Add(documentsIcon);

			var documentsButton = new Button
			{
				Text = Translate("Documents"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			documentsButton.SetDynamicResource(VisualElement.StyleProperty, "LinkButtonStyle");
			documentsButton.SetBinding(Button.CommandProperty, "SearchFileCommand");
			searchLinks.Children.Add(documentsButton);

			var messagesIcon = new ImageButton
			{
				Source = "cp_recent_w.png",
				Aspect = Aspect.AspectFit,
				HeightRequest = 30,
				WidthRequest = 30,
				CornerRadius = 15,
				Padding = new Thickness(5),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10, 0, 0, 0)
			};
			messagesIcon.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
			messagesIcon.SetBinding(ImageButton.CommandProperty, "SearchMessageCommand");
			searchLinks.Children.Add(messagesIcon);

			var messagesButton = new Button
			{
				Text = Translate("Messages"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			messagesButton.SetDynamicResource(VisualElement.StyleProperty, "LinkButtonStyle");
			messagesButton.SetBinding(Button.CommandProperty, "SearchMessageCommand");
			searchLinks.Children.Add(messagesButton);

			memberInfo.Children.Add(searchLinks);
			headerGrid.Children.Add(memberInfo);
			pageGrid.Children.Add(headerGrid);

			// Common groups header
			var groupsHeader = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			groupsHeader.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
			Grid.SetColumn(groupsHeader, 0);
			Grid.SetRow(groupsHeader, 1);
			Grid.SetColumnSpan(groupsHeader, 1);

			var groupsLabel = new Label
			{
				Text = Translate("Groups"),
				FontAttributes = FontAttributes.Bold,
				FontSize = 16,
				Margin = new Thickness(10, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			groupsLabel.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
			groupsHeader.Children.Add(groupsLabel);

			var showFilterButton = new ImageButton
			{
				BackgroundColor = Color.Transparent,
				Source = "cp_filter_w.png",
				HeightRequest = 30,
				WidthRequest = 30,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(1, 2, 1, 2)
			};
			showFilterButton.SetBinding(ImageButton.CommandProperty, "ShowFilterCommand");
			showFilterButton.CommandParameter = filter_bar;
			groupsHeader.Children.Add(showFilterButton);

			pageGrid.Children.Add(groupsHeader);

			// Common groups list
			lstView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				RowHeight = 50
			};
			lstView.SetBinding(ListView.ItemsSourceProperty, "CommonGroupItems");
			lstView.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
			Grid.SetColumn(lstView, 0);
			Grid.SetRow(lstView, 2);
			Grid.SetColumnSpan(lstView, 1);

			var listHeader = new StackLayout
			{
				Margin = new Thickness(0, 0, 0, 0)
			};

			var headerSpacer = new Label
			{
				Text = "",
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = 13,
				HeightRequest = 1
			};
			headerSpacer.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
			listHeader.Children.Add(headerSpacer);

			var notFoundLabel = new Label
			{
				Text = Translate("GroupNotFound"),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = 13,
				HeightRequest = 100
			};
			notFoundLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
			notFoundLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRecordNotFound");
			listHeader.Children.Add(notFoundLabel);

			lstView.Header = listHeader;

			var itemTemplateLoader = new ItemTemplateLoader();
			var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
			itemTemplateLoader.parentValues = new object[] { itemTemplate, lstView, pageGrid, this };
			itemTemplateLoader.root = this;
			lstView.ItemTemplate = itemTemplate;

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

			pageGrid.Children.Add(lstView);

			// Enlarged member icon
			var iconView = new ContentView
			{
				BackgroundColor = Color.FromHex("#C0808080"),
				Padding = new Thickness(0)
			};
			Grid.SetRowSpan(iconView, 3);
			iconView.SetBinding(VisualElement.IsVisibleProperty, "IsIconViewVisible");
			AbsoluteLayout.SetLayoutBounds(iconView, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(iconView, AbsoluteLayoutFlags.All);

			var hideIconViewTap = new TapGestureRecognizer();
			hideIconViewTap.SetBinding(TapGestureRecognizer.CommandProperty, "HideIconViewCommand");
			iconView.GestureRecognizers.Add(hideIconViewTap);

			var iconViewContainer = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 50, 0, 0)
			};
			iconViewContainer.GestureRecognizers.Add(new TapGestureRecognizer());

			var iconFrame = new Frame
			{
				BackgroundColor = Color.FromHex("#555555"),
				BorderColor = Color.FromHex("#555555"),
				CornerRadius = 8,
				Padding = new Thickness(5)
			};

			var iconPanel = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				WidthRequest = 300,
				BackgroundColor = Color.Transparent
			};

			var iconTitleBar = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent
			};

			var iconUserNameLabel = new Label
			{
				BackgroundColor = Color.Transparent,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness(5),
				HeightRequest = 30
			};
			iconUserNameLabel.SetBinding(Label.TextProperty, "GroupMember.UserName");
			iconTitleBar.Children.Add(iconUserNameLabel);

			var closeIconViewButton = new Button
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
			closeIconViewButton.SetBinding(Button.CommandProperty, "HideIconViewCommand");
			iconTitleBar.Children.Add(closeIconViewButton);

			iconPanel.Children.Add(iconTitleBar);

			var largeIconGrid = new Grid
			{
				BackgroundColor = Color.FromHex("#777777"),
				Margin = new Thickness(2)
			};
			largeIconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			largeIconGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var largeUserIcon = new CachedImage
			{
				Aspect = Aspect.AspectFit,
				WidthRequest = 300,
				HeightRequest = 300,
				Margin = new Thickness(5),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				DownsampleToViewSize = true,
				ErrorPlaceholder = ImageSource.FromFile("cp_user_unknown.png"),
				LoadingPlaceholder = ImageSource.FromFile("cp_user_unknown.png"),
				CacheDuration = TimeSpan.FromDays(7),
				RetryCount = 1
			};
			largeUserIcon.SetBinding(CachedImage.SourceProperty, "GroupMember.UserIconImageSource");
			largeIconGrid.Children.Add(largeUserIcon);

			iconPanel.Children.Add(largeIconGrid);
			iconFrame.Content = iconPanel;
			iconViewContainer.Children.Add(iconFrame);
			iconView.Content = iconViewContainer;
			pageGrid.Children.Add(iconView);

			Content = pageGrid;
		}
	}
}
