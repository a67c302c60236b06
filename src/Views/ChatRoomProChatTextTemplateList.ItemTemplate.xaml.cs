/*
 * Builds the visual tree for one row of a list of chat text entries and returns it as a ViewCell.
 * LoadDataTemplate first finds the element named lstView through the parentValues chain and binds
 * the row's select and remove commands to that list's BindingContext, passing the row's item as
 * the parameter. It resolves a value converter the same way through FindResource. parentValues
 * must be filled before LoadDataTemplate runs, because both lookup helpers walk it.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ChatPointX.Helpers;

namespace ChatPointX.Views
{
	public partial class ChatRoomProChatTextTemplateList : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible {

		private sealed partial class ChatTextTemplateCellTemplate
		{
			/// <summary>The elements the row's bindings look through for lstView, nearest first.</summary>
			internal object[] parentValues;

			internal ChatRoomProChatTextTemplateList root;

			/// <summary>
			/// Nests ViewCell, ContentView and globalGrid. globalGrid holds the item grid and the
			/// remove button in the same cell, so the button sits over the top-right corner of the
			/// row.
			/// </summary>
			internal object LoadDataTemplate() {
				// Looked up once per row and shared by the three command bindings below.
				var listView = FindInParentScopes("lstView");

				var viewCellTemplateItem = new ViewCell();
				// A fresh NameScope on each cell keeps names created inside one row apart from the
				// page and from other rows.
				NameScope.SetNameScope(viewCellTemplateItem, new NameScope());

				var contentView = new ContentView();
				var tapGesture = new TapGestureRecognizer();
				// The row's own BindingContext is the item, so the command is read from the list
				// view's BindingContext. The "." binding then hands the whole item to the command.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectCommand", source: listView));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				contentView.GestureRecognizers.Add(tapGesture);

				var globalGrid = new Grid();
				// The same SelectCommand and item are also attached through the LongPressedEffect
				// properties, so a normal press on the grid reaches the same handler as a tap.
				globalGrid.SetBinding(LongPressedEffect.NormalPressCommandProperty, new Binding("BindingContext.SelectCommand", source: listView));
				globalGrid.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding("."));

				var layoutGridProItem = new Grid();
				layoutGridProItem.BackgroundColor = Color.FromRgb(170, 170, 170);
				layoutGridProItem.RowSpacing = 0;
				layoutGridProItem.Padding = new Thickness(0);
				layoutGridProItem.Margin = new Thickness(0, 0, 0, 0);
				layoutGridProItem.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// Two fixed rows give a 90-unit row: a 30-unit header and 60 units for the text.
				layoutGridProItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
				layoutGridProItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

				// Only iOS has a value set here.
				var touchColor = new OnPlatform<Color> { iOS = Color.Yellow };
				layoutGridProItem.SetValue(global::XamEffects.TouchEffect.ColorProperty, (Color)touchColor);

				// When Selected matches "True", the grey 170,170,170 background is replaced with
				// yellow.
				var selectedTrigger = new DataTrigger(typeof(Grid));
				selectedTrigger.Binding = new Binding("Selected");
				selectedTrigger.Value = "True";
				selectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Yellow });
				layoutGridProItem.Triggers.Add(selectedTrigger);

				var headerGrid = new Grid();
				Grid.SetColumn(headerGrid, 0);
				Grid.SetRow(headerGrid, 0);
				headerGrid.BackgroundColor = Color.FromRgb(119, 119, 119);
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// The 35-unit column matches the remove button's 35-unit width, so the header text
				// stays clear of the overlaid button.
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
				headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				var keyLabel = new Label();
				Grid.SetColumn(keyLabel, 0);
				keyLabel.SetBinding(Label.TextProperty, new Binding("Data.TextKey"));
				keyLabel.TextColor = Color.White;
				keyLabel.FontAttributes = FontAttributes.Bold;
				keyLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				keyLabel.VerticalOptions = LayoutOptions.FillAndExpand;
				keyLabel.VerticalTextAlignment = TextAlignment.Center;
				keyLabel.Margin = new Thickness(5, 0, 0, 0);
				headerGrid.Children.Add(keyLabel);

				var typeLabel = new Label();
				Grid.SetColumn(typeLabel, 1);
				typeLabel.SetBinding(Label.TextProperty, new Binding("Data.TypeDescription"));
				typeLabel.TextColor = Color.FromRgb(255, 255, 136);
				typeLabel.FontSize = 12;
				typeLabel.TextDecorations = TextDecorations.Underline;
				typeLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				typeLabel.VerticalOptions = LayoutOptions.FillAndExpand;
				typeLabel.VerticalTextAlignment = TextAlignment.Center;
				// typeLabel and userNameLabel share column 1, and IsEditable decides which of them
				// is meant to show.
				typeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsEditable"));
				headerGrid.Children.Add(typeLabel);

				var userNameLabel = new Label();
				Grid.SetColumn(userNameLabel, 1);
				Grid.SetColumnSpan(userNameLabel, 2);
				userNameLabel.SetBinding(Label.TextProperty, new Binding("Data.UserName"));
				userNameLabel.TextColor = Color.FromRgb(204, 238, 255);
				userNameLabel.FontSize = 12;
				userNameLabel.TextDecorations = TextDecorations.Underline;
				userNameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				userNameLabel.VerticalOptions = LayoutOptions.FillAndExpand;
				userNameLabel.VerticalTextAlignment = TextAlignment.Center;
				userNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
				// If no resource is found under negator, the converter is null and this label's
				// visibility follows IsEditable directly, just like typeLabel's.
				userNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsEditable", converter: FindResource("negator") as IValueConverter));
				headerGrid.Children.Add(userNameLabel);

				layoutGridProItem.Children.Add(headerGrid);

				var textValueLabel = new Label();
				Grid.SetRow(textValueLabel, 1);
				Grid.SetColumn(textValueLabel, 0);
				textValueLabel.SetBinding(Label.TextProperty, new Binding("Data.TextValue"));
				textValueLabel.Margin = new Thickness(8, 0, 8, 0);
				// An alpha of 128 out of 255 leaves the white about half transparent, so the grey
				// or yellow row colour shows through.
				textValueLabel.BackgroundColor = Color.FromRgba(255, 255, 255, 128);
				textValueLabel.TextColor = Color.FromRgb(34, 34, 34);
				// Three lines at size 14 are meant to fit the 60-unit text row.
				textValueLabel.MaxLines = 3;
				textValueLabel.FontSize = 14;
				layoutGridProItem.Children.Add(textValueLabel);

				globalGrid.Children.Add(layoutGridProItem);

				var removeButton = new Button();
				removeButton.Text = "X";
				removeButton.TextColor = Color.White;
				removeButton.BackgroundColor = Color.Transparent;
				removeButton.Padding = new Thickness(2);
				removeButton.WidthRequest = 35;
				removeButton.HeightRequest = 35;
				removeButton.HorizontalOptions = LayoutOptions.End;
				removeButton.VerticalOptions = LayoutOptions.Start;
				// The remove command comes from the list view's BindingContext and receives the
				// row's item. The button shows only while Data.IsEditable is true.
				removeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.RemoveCommand", source: listView));
				removeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				removeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsEditable"));
				globalGrid.Children.Add(removeButton);

				contentView.Content = globalGrid;
				viewCellTemplateItem.View = contentView;
				return viewCellTemplateItem;
			}

			/// <summary>
			/// Walks parentValues nearest first and skips entries that are not BindableObjects or
			/// have no NameScope. The first match wins, and null means no scope knows the name. If
			/// parentValues is null, the foreach throws.
			/// </summary>
			private object FindInParentScopes(string name) {
				foreach (var parent in parentValues)
				{
					var bindable = parent as BindableObject;
					if (bindable == null)
						continue;
					var scope = NameScope.GetNameScope(bindable);
					var found = scope?.FindByName(name);
					if (found != null)
						return found;
				}
				return null;
			}

			/// <summary>
			/// Checks each VisualElement's Resources in parentValues order, then falls back to the
			/// application's resources. It returns null when the key is found nowhere or
			/// Application.Current is null.
			/// </summary>
			private object FindResource(string key) {
				foreach (var parent in parentValues)
				{
					var element = parent as VisualElement;
					if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}
				var application = Application.Current;
				if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out var appValue))
					return appValue;
				return null;
			}
		}
	}
}
