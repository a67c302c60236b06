/*
 * Builds the search-key detail page's whole visual tree in code. It has a title bar with a save
 * button, a header with the key's group and name, a row of three checkboxes that pick the key
 * type, and three settings panels that share one grid row. Each panel's visibility is bound to its
 * own type flag, so the panel whose flag is true is the one shown. All string binding paths
 * resolve against the page's BindingContext, which Prism's view-model locator assigns. Static
 * helpers translate resource keys and build the repeated label and checkbox blocks.
 */
using ChatPointX.Helpers;
using Prism.Behaviors;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
	public partial class AdminSearchKeyDetailPage : Xamarin.Forms.ContentPage, Prism.Navigation.IDestructible
	{
		private void InitializeComponent ()
		{
			// The page field points at the page itself, and StyleId falls back to the same name
			// only when no StyleId was set.
			seach_key_detail_page = this;
			if (StyleId == null) StyleId = "seach_key_detail_page";
			// RecycleElement reuses cell instances as rows scroll, so each cell must take all its
			// state from its BindingContext rather than keep per-row data of its own.
			lstView = new ListView (ListViewCachingStrategy.RecycleElement);
			if (lstView.StyleId == null) lstView.StyleId = "lstView";
			// The cells find the list by its name, as x:Name would register it.
			Xamarin.Forms.Internals.NameScope.SetNameScope (this, new Xamarin.Forms.Internals.NameScope ());
			((Xamarin.Forms.Internals.INameScope)Xamarin.Forms.Internals.NameScope.GetNameScope (this)).RegisterName ("lstView", lstView);

			// Registers the converter under the key "negator" so elements and templates in this
			// page's tree can look it up by that key.
			Resources = new ResourceDictionary ();
			Resources.Add ("negator", new NegateBooleanConverter ());
			// With autowiring on, Prism resolves a view model by naming convention and assigns it
			// as BindingContext. Every path such as "SearchKey.Key" below is read from that
			// object.
			SetValue (ViewModelLocator.AutowireViewModelProperty, true);
			Title = Translate ("SearchKeyDetails");
			// A dynamic resource is looked up in the application's resources at runtime and
			// follows any later change to that entry.
			this.SetDynamicResource (VisualElement.StyleProperty, "ContentPageStyle");

			// Title bar
			var titleLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 40d,
				Margin = new Thickness (1)
			};
			// MiddleTruncation keeps both ends of a long title visible inside the 40-unit bar.
			var titleLabel = new Label {
				Text = Translate ("SearchKeyDetails"),
				FontAttributes = FontAttributes.Bold,
				FontSize = 18d,
				TextColor = Color.White,
				LineBreakMode = LineBreakMode.MiddleTruncation,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			titleLayout.Children.Add (titleLabel);
			var saveButton = new Button {
				Text = Translate ("Save"),
				BackgroundColor = Color.Transparent,
				TextColor = Color.FromHex ("#FFFF88"),
				FontAttributes = FontAttributes.Bold,
				FontSize = 15d
			};
			// The save button runs SaveSearchKeyCommand and is shown only while IsEditable is
			// true.
			saveButton.SetBinding (Button.CommandProperty, "SaveSearchKeyCommand");
			saveButton.SetBinding (VisualElement.IsVisibleProperty, "IsEditable");
			titleLayout.Children.Add (saveButton);
			// SetTitleView replaces the navigation bar's title area with this layout, which takes
			// effect only when the page is hosted in a NavigationPage.
			NavigationPage.SetTitleView (this, titleLayout);

			// Three rows: the header and the type selector size to their content, and row 2 takes
			// the remaining height. The free-text, list and relation panels are all placed in row
			// 2.
			var mainGrid = new Grid {
				ColumnSpacing = 5d,
				RowSpacing = 10d,
				Padding = new Thickness (0)
			};
			mainGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			mainGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });

			// Group and key name
			var headerGrid = new Grid {
				ColumnSpacing = 5d,
				RowSpacing = 10d,
				Padding = new Thickness (10, 10, 10, 5)
			};
			// The header holds the read-only group name in row 0 and the editable key name in row
			// 1.
			Grid.SetColumn (headerGrid, 0);
			Grid.SetRow (headerGrid, 0);
			headerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			headerGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			headerGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			var groupLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn (groupLayout, 0);
			Grid.SetRow (groupLayout, 0);
			Grid.SetColumnSpan (groupLayout, 1);
			groupLayout.Children.Add (CreateFieldLabel ("SearchKeyGroup"));
			var groupNameLabel = new Label {
				TextColor = Color.FromHex ("#666666"),
				Margin = new Thickness (5, 0, 0, 0),
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// Label text binds one way by default, so the group name is display only.
			groupNameLabel.SetBinding (Label.TextProperty, "SearchKey.SearchKeyGroupName");
			groupLayout.Children.Add (groupNameLabel);
			headerGrid.Children.Add (groupLayout);

			var nameLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn (nameLayout, 0);
			Grid.SetRow (nameLayout, 1);
			Grid.SetColumnSpan (nameLayout, 1);
			nameLayout.Children.Add (CreateFieldLabel ("SearchKeyName"));
			var keyEntry = new Entry {
				Keyboard = Keyboard.Text,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// Entry text binds two way by default, so typing writes straight back to
			// SearchKey.Key.
			keyEntry.SetBinding (Entry.TextProperty, "SearchKey.Key");
			keyEntry.SetDynamicResource (VisualElement.StyleProperty, "EntryStyle");
			nameLayout.Children.Add (keyEntry);
			headerGrid.Children.Add (nameLayout);
			mainGrid.Children.Add (headerGrid);

			// Key type selection
			var typeGrid = new Grid {
				ColumnSpacing = 5d,
				RowSpacing = 5d,
				Padding = new Thickness (10, 5, 10, 5)
			};
			typeGrid.SetDynamicResource (VisualElement.BackgroundColorProperty, "alternate_background_color_2");
			Grid.SetColumn (typeGrid, 0);
			Grid.SetRow (typeGrid, 1);
			typeGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			typeGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			typeGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			// The three options land in columns 0, 1 and 2. For example, column 1 shows
			// "ListofValues" and its checkbox is bound to SearchKey.IsComboType.
			typeGrid.Children.Add (CreateOptionGrid ("FreeText", "SearchKey.IsBasicType", 0));
			typeGrid.Children.Add (CreateOptionGrid ("ListofValues", "SearchKey.IsComboType", 1));
			typeGrid.Children.Add (CreateOptionGrid ("Relations", "SearchKey.IsRelationType", 2));
			mainGrid.Children.Add (typeGrid);

			// Free text settings
			var basicGrid = new Grid {
				ColumnSpacing = 5d,
				RowSpacing = 12d,
				Padding = new Thickness (10)
			};
			Grid.SetColumn (basicGrid, 0);
			Grid.SetRow (basicGrid, 2);
			// The free-text settings are visible only while IsBasicType is true.
			basicGrid.SetBinding (VisualElement.IsVisibleProperty, "SearchKey.IsBasicType");
			// A fixed 120-unit column holds the labels, and the star column gives the rest of the
			// width to the inputs.
			basicGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (120) });
			basicGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			basicGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			basicGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			basicGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			var dataTypeLabel = CreateFieldLabel ("DataType");
			Grid.SetRow (dataTypeLabel, 0);
			Grid.SetColumn (dataTypeLabel, 0);
			basicGrid.Children.Add (dataTypeLabel);

			// Each item in DataTypeList is displayed through its Value property.
			var dataTypePicker = new Picker {
				ItemDisplayBinding = new Binding ("Value"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow (dataTypePicker, 0);
			Grid.SetColumn (dataTypePicker, 1);
			dataTypePicker.SetBinding (Picker.ItemsSourceProperty, "SearchKey.DataTypeList");
			dataTypePicker.SetDynamicResource (VisualElement.StyleProperty, "EntryStyle");
			// SelectedItem is bound two way, so picking an entry writes that item back to
			// DataTypeKeyValueItem.
			dataTypePicker.SetBinding (Picker.SelectedItemProperty, "SearchKey.DataTypeKeyValueItem", BindingMode.TwoWay);
			dataTypePicker.Focused += Picker_Focused;
			dataTypePicker.Unfocused += Picker_Unfocused;
			basicGrid.Children.Add (dataTypePicker);

			var maxLengthLabel = CreateFieldLabel ("MaxLength");
			Grid.SetRow (maxLengthLabel, 1);
			Grid.SetColumn (maxLengthLabel, 0);
			basicGrid.Children.Add (maxLengthLabel);

			var maxLengthEntry = new Entry {
				Keyboard = Keyboard.Numeric,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow (maxLengthEntry, 1);
			Grid.SetColumn (maxLengthEntry, 1);
			// The numeric keyboard only limits what the user can type; the entry's text still
			// binds to FieldLength as a string.
			maxLengthEntry.SetBinding (Entry.TextProperty, "SearchKey.FieldLength");
			maxLengthEntry.SetDynamicResource (VisualElement.StyleProperty, "EntryStyle");
			maxLengthEntry.Behaviors.Add (new MaximumAmountEntryBehavior { MaximumAmount = 50d });
			basicGrid.Children.Add (maxLengthEntry);

			var multilineLabel = CreateFieldLabel ("Multiline");
			Grid.SetRow (multilineLabel, 2);
			Grid.SetColumn (multilineLabel, 0);
			basicGrid.Children.Add (multilineLabel);

			var multilineSwitch = new Switch {
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow (multilineSwitch, 2);
			Grid.SetColumn (multilineSwitch, 1);
			multilineSwitch.SetBinding (Switch.IsToggledProperty, "SearchKey.IsMultiline");
			basicGrid.Children.Add (multilineSwitch);
			mainGrid.Children.Add (basicGrid);

			// List of values
			var comboGrid = new Grid {
				BackgroundColor = Color.FromHex ("#FFFF33"),
				ColumnSpacing = 5d,
				RowSpacing = 5d,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn (comboGrid, 0);
			Grid.SetRow (comboGrid, 2);
			// The list-of-values panel is visible only while IsComboType is true.
			comboGrid.SetBinding (VisualElement.IsVisibleProperty, "SearchKey.IsComboType");
			comboGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			comboGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });

			lstView.SetBinding (ListView.ItemsSourceProperty, "SearchKey.ValueList");
			lstView.SetDynamicResource (VisualElement.StyleProperty, "ListViewStyle");
			// With HasUnevenRows off, every row is exactly 40 units high whatever its content.
			lstView.RowHeight = 40;
			Grid.SetColumn (lstView, 0);
			Grid.SetRow (lstView, 0);
			Grid.SetColumnSpan (lstView, 1);
			lstView.HasUnevenRows = false;
			lstView.IsGroupingEnabled = false;

			var headerLayout = new StackLayout {
				Padding = new Thickness (0)
			};
			var notFoundLabel = new Label {
				Text = Translate ("UserNotFound"),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Font = Font.SystemFontOfSize (13, FontAttributes.Bold),
				HeightRequest = 100d,
				Margin = new Thickness (5),
				IsVisible = false
			};
			notFoundLabel.SetDynamicResource (VisualElement.StyleProperty, "ListViewHeaderLabelStyle");
			headerLayout.Children.Add (notFoundLabel);
			// The header layout sits above the first row and scrolls together with the rows.
			lstView.Header = headerLayout;

			// The loader must exist before the DataTemplate because its LoadDataTemplate method is
			// the template's factory. The factory runs once for each cell the list creates.
			var itemTemplateLoader = new SearchKeyLovCellTemplate { root = this };
			var itemTemplate = new DataTemplate (itemTemplateLoader.LoadDataTemplate);
			// The array is filled after the template is built, because it contains the template
			// itself. It is still set before ItemTemplate is assigned, so it is in place before
			// any cell is created.
			itemTemplateLoader.parentValues = new object[] { itemTemplate, lstView, comboGrid, mainGrid, this };
			lstView.ItemTemplate = itemTemplate;

			// On each ItemTapped event, the event args' Item property, which is the tapped row's
			// data object, is passed as the parameter to ItemTappedCommand.
			var itemTappedBehavior = new EventToCommandBehavior {
				EventName = "ItemTapped",
				EventArgsParameterPath = "Item"
			};
			itemTappedBehavior.SetBinding (EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
			lstView.Behaviors.Add (itemTappedBehavior);

			var footerGrid = new Grid {
				ColumnSpacing = 5d,
				RowSpacing = 5d,
				Margin = new Thickness (10, 10, 0, 0),
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			footerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			// The footer has one row fixed at 120 units, which leaves space below the small add
			// button.
			footerGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (120) });
			var addValueButton = new Button {
				Text = "+",
				BackgroundColor = Color.FromHex ("#5555AA"),
				CornerRadius = 10,
				HeightRequest = 25d,
				WidthRequest = 25d,
				TextColor = Color.White,
				FontSize = 18d,
				Padding = new Thickness (3),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			Grid.SetColumn (addValueButton, 0);
			// The command is read explicitly from the list's BindingContext, the page's view
			// model, so it does not depend on the footer's own inherited context.
			addValueButton.SetBinding (Button.CommandProperty, new Binding ("BindingContext.AddSearchKeyLovCommand", source: lstView));
			footerGrid.Children.Add (addValueButton);
			lstView.Footer = footerGrid;
			// The list fills the panel's only cell, as set by its row and column above.
			comboGrid.Children.Add (lstView);
			mainGrid.Children.Add (comboGrid);

			// Relations
			var relationGrid = new Grid {
				ColumnSpacing = 5d,
				RowSpacing = 5d,
				Padding = new Thickness (5, 10, 5, 10),
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn (relationGrid, 0);
			Grid.SetRow (relationGrid, 2);
			// The relations panel is visible only while IsRelationType is true, and it holds just
			// a centred caption.
			relationGrid.SetBinding (VisualElement.IsVisibleProperty, "SearchKey.IsRelationType");
			relationGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			relationGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
			var relationLabel = CreateFieldLabel ("DataRelationshipWithOtherDocuments");
			relationLabel.HorizontalOptions = LayoutOptions.Center;
			relationLabel.VerticalOptions = LayoutOptions.Start;
			Grid.SetRow (relationLabel, 0);
			Grid.SetColumn (relationLabel, 0);
			relationGrid.Children.Add (relationLabel);
			mainGrid.Children.Add (relationGrid);

			// Content is assigned last, once the whole tree is built.
			Content = mainGrid;
		}

		static string Translate (string key)
		{
			// Runs the translation markup extension directly so a resource key can be turned into
			// text outside XAML. It passes null for the service provider, since there is no XAML
			// context here, and casts the result to string.
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue (null);
		}

		/// <summary>
		/// Builds the bold caption used above or beside each field. The font is set locally, and
		/// local values take precedence over any font setter in LabelStyle.
		/// </summary>
		static Label CreateFieldLabel (string key)
		{
			var label = new Label {
				Text = Translate (key),
				Font = Font.SystemFontOfSize (14, FontAttributes.Bold),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			label.SetDynamicResource (VisualElement.StyleProperty, "LabelStyle");
			return label;
		}

		/// <summary>
		/// Places a label and a checkbox in the same cell, in row 0 of the given column, and binds
		/// the checkbox two way to checkedPath. The label's 30-unit left margin matches the
		/// checkbox's 30-unit width, so the text starts just right of the box instead of underneath
		/// it.
		/// </summary>
		static Grid CreateOptionGrid (string key, string checkedPath, int column)
		{
			var grid = new Grid ();
			Grid.SetRow (grid, 0);
			Grid.SetColumn (grid, column);

			var label = new Label {
				Text = Translate (key),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				Font = Font.SystemFontOfSize (13, FontAttributes.Bold),
				Margin = new Thickness (30, 0, 0, 0)
			};
			label.SetDynamicResource (VisualElement.StyleProperty, "LabelStyle");
			grid.Children.Add (label);

			var checkBox = new CheckBox {
				WidthRequest = 30d
			};
			checkBox.SetDynamicResource (VisualElement.StyleProperty, "CheckBoxStyle");
			checkBox.SetBinding (CheckBox.IsCheckedProperty, checkedPath);
			grid.Children.Add (checkBox);
			return grid;
		}
	}
}
