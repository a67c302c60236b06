/*
 * Builds the account directory screen entirely in code: a title bar that switches between a
 * caption and a filter box, a list of accounts inside a framed card over a background image, and a
 * bottom bar for signing in another account. All changing state comes through bindings to the view
 * model that Prism's locator attaches: ShowFilter, FilterTerm, Items, IsLoading, IsRecordNotFound
 * and the filter, tap and sign-in commands. The constructor runs InitializeComponent once, and it
 * fills Resources before any control reads the negator converter from it. The nested loader builds
 * list rows on demand, and Destroy detaches the custom title view when Prism tears the page down.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation;
using ChatPointX.Helpers;
using ChatPointX.i18n;

namespace ChatPointX.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccountDirectoryPage : ContentPage, IDestructible
	{
		private AccountDirectoryPage user_list_page;
		/// <summary>
		/// Kept as a field because the same Entry instance is handed to both filter buttons as
		/// their command parameter.
		/// </summary>
		private Entry filter_bar;
		private ListView lstView;

		public AccountDirectoryPage ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Resolves a localized string outside XAML by calling the markup extension's ProvideValue
		/// directly, with no service provider, and casting the result to string.
		/// </summary>
		private static string Translate (string key)
		{
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue (null);
		}

		private void InitializeComponent ()
		{
			user_list_page = this;

			// The dictionary is replaced before anything else, because the visibility bindings
			// below look up the negator converter here by key.
			Resources = new ResourceDictionary ();
			Resources.Add ("negator", new NegateBooleanConverter ());
			Resources.Add ("transformer", new FFImageTransformationConverter ());

			var loginBoxFrameStyle = new Style (typeof (Frame));
			loginBoxFrameStyle.Setters.Add (new Setter { Property = Frame.CornerRadiusProperty, Value = 10f });
			// An eight-digit hex value is read alpha first, so the card is partly see-through over
			// the background image.
			loginBoxFrameStyle.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#aaeeeeee") });
			loginBoxFrameStyle.Setters.Add (new Setter { Property = Frame.OutlineColorProperty, Value = Color.FromHex ("#213123") });
			loginBoxFrameStyle.Setters.Add (new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness (10) });
			loginBoxFrameStyle.Setters.Add (new Setter { Property = View.MarginProperty, Value = new Thickness (10, 10, 10, 20) });
			loginBoxFrameStyle.Setters.Add (new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
			Resources.Add ("LoginBoxFrameStyle", loginBoxFrameStyle);

			var loginLogoStyle = new Style (typeof (Button));
			loginLogoStyle.Setters.Add (new Setter { Property = Button.TextColorProperty, Value = Color.FromHex ("#332288") });
			loginLogoStyle.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
			loginLogoStyle.Setters.Add (new Setter { Property = Button.FontProperty, Value = Font.SystemFontOfSize (18, FontAttributes.Bold) });
			Resources.Add ("LoginLogoStyle", loginLogoStyle);

			// Prism's locator resolves the view model for this page and sets it as BindingContext,
			// which every binding below depends on.
			SetValue (ViewModelLocator.AutowireViewModelProperty, true);
			Title = Translate ("Account");
			// ContentPageStyle is not defined in this page's Resources, so a dynamic lookup finds
			// it in an ancestor dictionary, such as the application's, and follows later changes.
			SetDynamicResource (StyleProperty, "ContentPageStyle");

			var titleView = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 40,
				Margin = new Thickness (1)
			};

			var titleLabel = new Label {
				Text = Translate ("Account"),
				FontAttributes = FontAttributes.Bold,
				FontSize = 18,
				TextColor = Color.White,
				LineBreakMode = LineBreakMode.MiddleTruncation,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			// The negator inverts ShowFilter, so the caption and the show button appear only while
			// the filter box and hide button are hidden, and the reverse.
			titleLabel.SetBinding (IsVisibleProperty, new Binding ("ShowFilter", converter: (IValueConverter)Resources["negator"]));
			titleView.Children.Add (titleLabel);

			filter_bar = new Entry {
				BackgroundColor = Color.FromHex ("#333333"),
				TextColor = Color.FromHex ("#ffffff"),
				Placeholder = Translate ("Filter"),
				PlaceholderColor = Color.FromHex ("#aaaaaa"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Entry.Text binds two-way by default, so typing updates FilterTerm, and pressing
			// return runs ApplyFilterCommand.
			filter_bar.SetBinding (Entry.TextProperty, "FilterTerm");
			filter_bar.SetBinding (Entry.ReturnCommandProperty, "ApplyFilterCommand");
			filter_bar.SetBinding (IsVisibleProperty, "ShowFilter");
			titleView.Children.Add (filter_bar);

			var hideFilterButton = new ImageButton {
				Source = "cp_cancel_w.png",
				BackgroundColor = Color.Transparent,
				HeightRequest = 30,
				Aspect = Aspect.AspectFit,
				CommandParameter = filter_bar
			};
			hideFilterButton.SetBinding (IsVisibleProperty, "ShowFilter");
			hideFilterButton.SetBinding (ImageButton.CommandProperty, "HideFilterCommand");
			titleView.Children.Add (hideFilterButton);

			var showFilterButton = new ImageButton {
				Source = "cp_filter_w.png",
				BackgroundColor = Color.Transparent,
				HeightRequest = 30,
				Aspect = Aspect.AspectFit,
				CommandParameter = filter_bar,
				Margin = new Thickness (5)
			};
			showFilterButton.SetBinding (IsVisibleProperty, new Binding ("ShowFilter", converter: (IValueConverter)Resources["negator"]));
			showFilterButton.SetBinding (ImageButton.CommandProperty, "ShowFilterCommand");
			titleView.Children.Add (showFilterButton);

			NavigationPage.SetTitleView (this, titleView);

			var grid = new Grid {
				ColumnSpacing = 0,
				RowSpacing = 5
			};
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
			// The star row takes whatever height remains after the fixed 80-unit row for the
			// bottom bar.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (80) });

			var background = new Image {
				Source = "login_bg.jpg",
				Aspect = Aspect.AspectFill
			};
			Grid.SetColumn (background, 0);
			Grid.SetRow (background, 0);
			// Spanning both rows and being added first puts the image behind both the card and the
			// bottom bar.
			Grid.SetRowSpan (background, 2);
			grid.Children.Add (background);

			var frame = new Frame {
				Style = loginBoxFrameStyle,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn (frame, 0);
			Grid.SetRow (frame, 0);
			Grid.SetColumnSpan (frame, 1);

			// With exactly two items the card stops filling the row and is fixed at 300 high and
			// centred; two rows at 85 each take 170 of that, with the rest left for the header and
			// welcome button.
			var twoItemsTrigger = new DataTrigger (typeof (Frame)) {
				Binding = new Binding ("Items.Count"),
				Value = "2"
			};
			twoItemsTrigger.Setters.Add (new Setter { Property = HeightRequestProperty, Value = 300d });
			twoItemsTrigger.Setters.Add (new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
			frame.Triggers.Add (twoItemsTrigger);

			// With one item the card shrinks to 180; with any other count neither trigger applies
			// and the card fills the star row.
			var oneItemTrigger = new DataTrigger (typeof (Frame)) {
				Binding = new Binding ("Items.Count"),
				Value = "1"
			};
			oneItemTrigger.Setters.Add (new Setter { Property = HeightRequestProperty, Value = 180d });
			oneItemTrigger.Setters.Add (new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
			frame.Triggers.Add (oneItemTrigger);

			var frameContent = new StackLayout {
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var welcomeButton = new Button ();
			welcomeButton.SetValue (Button.ImageProperty, (FileImageSource)"cp_chatpoint.png");
			welcomeButton.Text = Translate ("LoginWelcomeMsg");
			welcomeButton.Style = loginLogoStyle;
			welcomeButton.HorizontalOptions = LayoutOptions.Center;
			frameContent.Children.Add (welcomeButton);

			// RecycleElement reuses row cells while scrolling, so a row's content must come only
			// from its bindings, which the loader's cells do.
			lstView = new ListView (ListViewCachingStrategy.RecycleElement);
			lstView.SetBinding (ListView.ItemsSourceProperty, "Items");
			lstView.SetDynamicResource (StyleProperty, "ListViewStyle");
			lstView.BackgroundColor = Color.Transparent;
			// Uneven rows are off, so every row is exactly 85 high regardless of its content.
			lstView.RowHeight = 85;
			lstView.HasUnevenRows = false;

			// Status messages live in the list header, so they scroll with the list and show above
			// any rows.
			var header = new StackLayout {
				Padding = new Thickness (0, 0, 0, 0)
			};

			var spacerLabel = new Label { Text = "" };
			spacerLabel.SetDynamicResource (StyleProperty, "ListViewHeaderLabelStyle");
			spacerLabel.HorizontalTextAlignment = TextAlignment.Center;
			spacerLabel.VerticalTextAlignment = TextAlignment.Center;
			spacerLabel.Font = Font.SystemFontOfSize (13, FontAttributes.Bold);
			spacerLabel.HeightRequest = 1;
			header.Children.Add (spacerLabel);

			var loadingLabel = new Label { Text = Translate ("LoadingMessage") };
			loadingLabel.SetDynamicResource (StyleProperty, "ListViewHeaderLabelStyle");
			loadingLabel.HorizontalTextAlignment = TextAlignment.Center;
			loadingLabel.VerticalTextAlignment = TextAlignment.Center;
			loadingLabel.Font = Font.SystemFontOfSize (13, FontAttributes.Bold);
			loadingLabel.HeightRequest = 100;
			// Shown only while IsLoading is true; the not-found label below follows
			// IsRecordNotFound the same way, and both can be visible at once if both are true.
			loadingLabel.SetBinding (IsVisibleProperty, "IsLoading");
			header.Children.Add (loadingLabel);

			var notFoundLabel = new Label { Text = Translate ("UserNotFound") };
			notFoundLabel.SetDynamicResource (StyleProperty, "ListViewHeaderLabelStyle");
			notFoundLabel.HorizontalTextAlignment = TextAlignment.Center;
			notFoundLabel.VerticalTextAlignment = TextAlignment.Center;
			notFoundLabel.Font = Font.SystemFontOfSize (13, FontAttributes.Bold);
			notFoundLabel.HeightRequest = 100;
			notFoundLabel.Margin = new Thickness (5);
			notFoundLabel.SetBinding (IsVisibleProperty, "IsRecordNotFound");
			header.Children.Add (notFoundLabel);

			lstView.Header = header;

			var itemTemplate = new DataTemplate ();
			var itemTemplateLoader = new ItemTemplateLoader ();
			itemTemplateLoader.parentValues = new object[] { itemTemplate, lstView, frameContent, frame, grid, this };
			itemTemplateLoader.root = this;
			((IDataTemplate)itemTemplate).LoadTemplate = new Func<object> (itemTemplateLoader.LoadDataTemplate);
			lstView.ItemTemplate = itemTemplate;

			// On ItemTapped, Prism's behavior takes the event args' Item property, the tapped
			// account object, and passes it to ItemTappedCommand.
			var itemTappedBehavior = new EventToCommandBehavior {
				EventName = "ItemTapped",
				EventArgsParameterPath = "Item"
			};
			itemTappedBehavior.SetBinding (EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
			lstView.Behaviors.Add (itemTappedBehavior);

			lstView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };

			frameContent.Children.Add (lstView);
			frame.Content = frameContent;
			grid.Children.Add (frame);

			var bottomBar = new StackLayout {
				BackgroundColor = Color.FromHex ("#666666"),
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn (bottomBar, 0);
			Grid.SetRow (bottomBar, 1);

			var signInButton = new Button { Text = Translate ("SignInNewAccount") };
			signInButton.SetDynamicResource (StyleProperty, "LinkButtonStyle");
			signInButton.TextColor = Color.FromHex ("#ffffaa");
			signInButton.BorderColor = Color.FromHex ("#666666");
			signInButton.FontAttributes = FontAttributes.Bold;
			signInButton.FontSize = 18;
			signInButton.BorderWidth = 1;
			signInButton.CornerRadius = 0;
			signInButton.Padding = new Thickness (20);
			signInButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			signInButton.VerticalOptions = LayoutOptions.StartAndExpand;
			// Values set directly on the button override matching setters from LinkButtonStyle,
			// since local values take precedence over style values.
			signInButton.SetBinding (Button.CommandProperty, "SignInAccountCommand");
			bottomBar.Children.Add (signInButton);

			grid.Children.Add (bottomBar);

			Content = grid;
		}

		void IDestructible.Destroy ()
		{
			// Clearing the title view detaches it from the page when Prism calls Destroy while
			// removing the page from navigation.
			NavigationPage.SetTitleView (this, null);
		}

		/// <summary>
		/// Builds one row of the account list: the company, and who is signed in to it.
		/// </summary>
		private sealed class ItemTemplateLoader
		{
			internal object[] parentValues;
			internal AccountDirectoryPage root;

			/// <summary>
			/// Builds a new cell each time it is called: a bold company line and a smaller user
			/// line, with both texts supplied by bindings.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				var company = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
				company.SetBinding (Label.TextProperty, "CompanyName");
				var user = new Label { FontSize = 13 };
				// The three values are joined by the format, so UserName "U", LoginName "l" and
				// CompanyCode "c" display as "U (l@c)".
				user.SetBinding (Label.TextProperty, new MultiBinding {
					Bindings = { new Binding ("UserName"), new Binding ("LoginName"), new Binding ("CompanyCode") },
					StringFormat = "{0} ({1}@{2})"
				});
				return new ViewCell { View = new StackLayout { Padding = new Thickness (5), Children = { company, user } } };
			}
		}
	}
}
