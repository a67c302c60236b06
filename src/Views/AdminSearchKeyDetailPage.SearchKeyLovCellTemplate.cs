/*
 * Builds the visual tree for one row of a list of search-key values: an editable text entry, an
 * up/down arrow pair and a delete image button, laid out in a three-column grid inside a ViewCell.
 * Each control takes the row's item from its inherited BindingContext. The commands come from the
 * BindingContext of the element named "lstView", which FindReference looks up through the name
 * scopes in parentValues. Every command gets the row's item itself as its parameter, so the
 * list-level view model knows which value to update, move or remove. LoadDataTemplate builds a new
 * cell on every call, so no two rows share controls.
 */
using System;

namespace ChatPointX.Views
{
	public partial class AdminSearchKeyDetailPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
	{
		private sealed partial class SearchKeyLovCellTemplate
		{
			/// <summary>
			/// Creates and returns one complete ViewCell for a row. The bindings here set no Source
			/// for row data, so they resolve against whatever item the list assigns to the cell's
			/// BindingContext.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				var __cell1 = new global::Xamarin.Forms.ViewCell ();
				// The 40 here matches the grid's single 40-high row and the arrow buttons' 38
				// height plus 2 top margin, so the content fits the cell without clipping.
				__cell1.Height = 40;
				// With ColumnSpacing 0 the fixed columns take exactly 60 + 40 = 100 units, and the
				// star column gets the rest. For example, a 360-wide cell minus the 10 left margin
				// leaves 350, so the entry column is 250 wide.
				var __gridLayout1 = new global::Xamarin.Forms.Grid {
					ColumnSpacing = 0,
					RowSpacing = 5,
					Margin = new global::Xamarin.Forms.Thickness (10,0,0,0),
					VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
				};
				{
					var __valueColumn = new global::Xamarin.Forms.ColumnDefinition ();
					// The "*" width gives the value column all space the two fixed columns leave
					// over, so only this column grows or shrinks with the screen width.
					__valueColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*");
					__gridLayout1.ColumnDefinitions.Add (__valueColumn);
				}
				{
					var __arrowsColumn = new global::Xamarin.Forms.ColumnDefinition ();
					__arrowsColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("60");
					__gridLayout1.ColumnDefinitions.Add (__arrowsColumn);
				}
				{
					var __deleteColumn = new global::Xamarin.Forms.ColumnDefinition ();
					__deleteColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("40");
					__gridLayout1.ColumnDefinitions.Add (__deleteColumn);
				}
				{
					var __row3 = new global::Xamarin.Forms.RowDefinition ();
					__row3.Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("40");
					__gridLayout1.RowDefinitions.Add (__row3);
				}

				var __entry0 = new global::Xamarin.Forms.Entry ();
				var __binding0 = new global::Xamarin.Forms.Binding {
					Path = "Value"
				};
				// Entry.Text binds two-way by default, so text the user types is written straight
				// back to the item's Value property before any command runs.
				__entry0.SetBinding (global::Xamarin.Forms.Entry.TextProperty, __binding0);
				// A dynamic resource, unlike a static one, re-applies if the "EntryStyle" resource
				// is replaced later. Local values set below, such as FontSize, still take
				// precedence over the style.
				__entry0.SetDynamicResource (global::Xamarin.Forms.VisualElement.StyleProperty, "EntryStyle");
				global::Xamarin.Forms.Grid.SetRow (__entry0, 0);
				global::Xamarin.Forms.Grid.SetColumn (__entry0, 0);
				global::Xamarin.Forms.Grid.SetColumnSpan (__entry0, 1);
				__entry0.FontSize = (double)new global::Xamarin.Forms.FontSizeConverter ().ConvertFromInvariantString ("13");
				__entry0.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
				__entry0.VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;
				__entry0.FontAttributes = (global::Xamarin.Forms.FontAttributes)new global::Xamarin.Forms.FontAttributesConverter ().ConvertFromInvariantString ("Bold");
				// The return key, not each keystroke, triggers the update command. The command is
				// looked up on the named list's BindingContext, because the cell's own
				// BindingContext is the row item, which has no such command.
				var __binding3 = new global::Xamarin.Forms.Binding {
					Source = FindReference ("lstView"),
					Path = "BindingContext.UpdateSearchKeyLovCommand",
				};
				__entry0.SetBinding (global::Xamarin.Forms.Entry.ReturnCommandProperty, __binding3);
				// Path "." binds the whole row item, not one of its properties, so the command
				// receives the object to act on.
				var __binding4 = new global::Xamarin.Forms.Binding {
					Path = ".",
				};
				__entry0.SetBinding (global::Xamarin.Forms.Entry.ReturnCommandParameterProperty, __binding4);
				__gridLayout1.Children.Add (__entry0);

				// Only Grid.Row and Grid.Column are set here, so the stack keeps the default span
				// of one and sits entirely in the 60-wide middle column.
				var __arrowsStack = new global::Xamarin.Forms.StackLayout {
					Orientation = global::Xamarin.Forms.StackOrientation.Horizontal,
				};
				global::Xamarin.Forms.Grid.SetRow (__arrowsStack, 0);
				global::Xamarin.Forms.Grid.SetColumn (__arrowsStack, 1);
				{
					var __moveUpButton = new global::Xamarin.Forms.Button {
					};
					__moveUpButton.SetValue (global::Xamarin.Forms.Button.TextProperty, "▲");
					__moveUpButton.SetValue (global::Xamarin.Forms.Button.BackgroundColorProperty, global::Xamarin.Forms.Color.Transparent);
					// The same color is reused for the down arrow text and the delete button
					// background, so a change to one should be mirrored in the others to keep the
					// row consistent.
					__moveUpButton.SetValue (global::Xamarin.Forms.Button.TextColorProperty, new global::Xamarin.Forms.Color (0.46666666865348816, 0.46666666865348816, 0.7333333492279053, 1));
					// A height of 38 plus the 2-unit top margin set below adds up to the 40-high
					// row.
					__moveUpButton.SetValue (global::Xamarin.Forms.VisualElement.HeightRequestProperty, Convert.ToDouble ("38", global::System.Globalization.CultureInfo.InvariantCulture));
					__moveUpButton.SetValue (global::Xamarin.Forms.VisualElement.WidthRequestProperty, Convert.ToDouble ("20", global::System.Globalization.CultureInfo.InvariantCulture));
					__moveUpButton.SetValue (global::Xamarin.Forms.Button.PaddingProperty, new global::Xamarin.Forms.Thickness (2));
					// Scale 1.3 enlarges only the rendered glyph; layout still reserves 20 x 38.
					// Two 20-wide buttons therefore fit in the 60-wide column together with the
					// stack's spacing.
					__moveUpButton.SetValue (global::Xamarin.Forms.VisualElement.ScaleProperty, Convert.ToDouble ("1.3", global::System.Globalization.CultureInfo.InvariantCulture));
					__moveUpButton.SetValue (global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness (0, 2, 0, 0));
					// The up arrow uses EndAndExpand and the down arrow uses StartAndExpand, so
					// the pair is pushed toward each other and meets near the middle of the
					// column.
					__moveUpButton.SetValue (global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.EndAndExpand);
					__moveUpButton.SetValue (global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
					var __binding5 = new global::Xamarin.Forms.Binding {
						Source = FindReference ("lstView"),
						Path = "BindingContext.MoveUpSearchKeyLovCommand",
					};
					__moveUpButton.SetBinding (global::Xamarin.Forms.Button.CommandProperty, __binding5);
					var __binding6 = new global::Xamarin.Forms.Binding {
						Path = ".",
					};
					__moveUpButton.SetBinding (global::Xamarin.Forms.Button.CommandParameterProperty, __binding6);
					__arrowsStack.Children.Add (__moveUpButton);
				}
				{
					var __moveDownButton = new global::Xamarin.Forms.Button {
					};
					__moveDownButton.SetValue (global::Xamarin.Forms.Button.TextProperty, "▼");
					__moveDownButton.SetValue (global::Xamarin.Forms.Button.BackgroundColorProperty, global::Xamarin.Forms.Color.Transparent);
					__moveDownButton.SetValue (global::Xamarin.Forms.Button.TextColorProperty, new global::Xamarin.Forms.Color (0.46666666865348816, 0.46666666865348816, 0.7333333492279053, 1));
					__moveDownButton.SetValue (global::Xamarin.Forms.VisualElement.HeightRequestProperty, Convert.ToDouble ("38", global::System.Globalization.CultureInfo.InvariantCulture));
					__moveDownButton.SetValue (global::Xamarin.Forms.VisualElement.WidthRequestProperty, Convert.ToDouble ("20", global::System.Globalization.CultureInfo.InvariantCulture));
					__moveDownButton.SetValue (global::Xamarin.Forms.Button.PaddingProperty, new global::Xamarin.Forms.Thickness (2));
					__moveDownButton.SetValue (global::Xamarin.Forms.VisualElement.ScaleProperty, Convert.ToDouble ("1.3", global::System.Globalization.CultureInfo.InvariantCulture));
					__moveDownButton.SetValue (global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness (0, 2, 0, 0));
					__moveDownButton.SetValue (global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
					__moveDownButton.SetValue (global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
					// Shares the lookup pattern of the up arrow. Only the command name differs,
					// and the row item is again passed as the parameter.
					var __binding7 = new global::Xamarin.Forms.Binding {
						Source = FindReference ("lstView"),
						Path = "BindingContext.MoveDownSearchKeyLovCommand",
					};
					__moveDownButton.SetBinding (global::Xamarin.Forms.Button.CommandProperty, __binding7);
					var __binding8 = new global::Xamarin.Forms.Binding {
						Path = ".",
					};
					__moveDownButton.SetBinding (global::Xamarin.Forms.Button.CommandParameterProperty, __binding8);
					__arrowsStack.Children.Add (__moveDownButton);
				}
				__gridLayout1.Children.Add (__arrowsStack);
				{
					// The delete control is an ImageButton rather than a Button, so it shows the
					// bundled image instead of text and sits alone in the 40-wide right column.
					var __deleteButton = new global::Xamarin.Forms.ImageButton {
					};
					global::Xamarin.Forms.Grid.SetRow (__deleteButton, 0);
					global::Xamarin.Forms.Grid.SetColumn (__deleteButton, 2);
					__deleteButton.SetValue (global::Xamarin.Forms.ImageButton.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter ().ConvertFromInvariantString ("cp_remove_w.png"));
					__deleteButton.SetValue (global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Color (0.46666666865348816, 0.46666666865348816, 0.7333333492279053, 1));
					__deleteButton.SetValue (global::Xamarin.Forms.ImageButton.CornerRadiusProperty, Convert.ToInt32 ("10", global::System.Globalization.CultureInfo.InvariantCulture));
					__deleteButton.SetValue (global::Xamarin.Forms.VisualElement.HeightRequestProperty, Convert.ToDouble ("30", global::System.Globalization.CultureInfo.InvariantCulture));
					__deleteButton.SetValue (global::Xamarin.Forms.VisualElement.WidthRequestProperty, Convert.ToDouble ("25", global::System.Globalization.CultureInfo.InvariantCulture));
					// AspectFit with 3 units of padding scales the image to fit inside the 25 x 30
					// request without cropping.
					__deleteButton.SetValue (global::Xamarin.Forms.ImageButton.AspectProperty, global::Xamarin.Forms.Aspect.AspectFit);
					__deleteButton.SetValue (global::Xamarin.Forms.ImageButton.PaddingProperty, new global::Xamarin.Forms.Thickness (3));
					__deleteButton.SetValue (global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
					__deleteButton.SetValue (global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
					var __binding9 = new global::Xamarin.Forms.Binding {
						Source = FindReference ("lstView"),
						Path = "BindingContext.DeleteSearchKeyLovCommand",
					};
					__deleteButton.SetBinding (global::Xamarin.Forms.ImageButton.CommandProperty, __binding9);
					var __binding10 = new global::Xamarin.Forms.Binding {
						Path = ".",
					};
					__deleteButton.SetBinding (global::Xamarin.Forms.ImageButton.CommandParameterProperty, __binding10);
					__gridLayout1.Children.Add (__deleteButton);
				}
				// The grid becomes the cell's only view. Its children were added in order, so the
				// delete button is the last one drawn.
				__cell1.View = __gridLayout1;
				return __cell1;
			}

			/// <summary>
			/// Returns the first element registered under the given name in any name scope found
			/// among parentValues. Entries that are not BindableObjects, or that have no name
			/// scope, are skipped.
			/// </summary>
			object FindReference (string name)
			{
				// The search stops at the first match, so when several scopes hold the same name,
				// the order of parentValues decides which element wins.
				foreach (var parent in parentValues) {
					var bindable = parent as global::Xamarin.Forms.BindableObject;
					if (bindable == null)
						continue;
					var scope = global::Xamarin.Forms.Internals.NameScope.GetNameScope (bindable);
					if (scope == null)
						continue;
					var found = scope.FindByName (name);
					if (found != null)
						return found;
				}
				// Reached when parentValues is empty or no scope knows the name. The calling
				// bindings then receive a null Source.
				return null;
			}
		}
	}
}
