/*
 * Builds in code the cell for one row of the lstView_Exp list: a name entry above an expression
 * entry, up and down arrow buttons, and a remove button. The entries bind their text to the row
 * item's Key and Value. Every command binds through lstView_Exp's BindingContext and receives the
 * row item as its parameter. Each cell must therefore be created after lstView_Exp is assigned.
 */
using ChatPointX.Helpers;
using Prism.Behaviors;
using Xamarin.Forms;

namespace ChatPointX.Views {
    
    
    /// <summary>
    /// KeywordsMatrixMathExpressionPage
    /// </summary>
    public partial class KeywordsMatrixMathExpressionPage : ContentPage, Prism.Navigation.IDestructible {

        /// <summary>
        /// Shared accent colour: the remove button's background and the arrow buttons' text colour.
        /// </summary>
        private static readonly Color RowAccentColor = Color.FromHex("#7777BB");

        /// <summary>
        /// Builds a new cell with new controls on each call, so no control is shared between rows.
        /// </summary>
        private ViewCell CreateExpressionItemCell() {
            var cell = new ViewCell { Height = 40d };

            var grid = new Grid {
                ColumnSpacing = 0d,
                RowSpacing = 0d,
                Margin = new Thickness(10d, 0d, 0d, 0d),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The star column takes whatever width the fixed 60 and 40 columns leave. For example,
            // a 360-wide row minus the 10 left margin gives the entries 360 - 10 - 60 - 40 = 250.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60d) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });
            // Two 40-high rows stack the name entry over the expression entry.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40d) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40d) });

            var keyEntry = new Entry {
                Placeholder = (string)new TranslateExtension { Text = "Name" }.ProvideValue(null),
                FontSize = 13d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            // Entry.Text binds two-way by default, so edits are written back to the item's Key.
            keyEntry.SetBinding(Entry.TextProperty, new Binding("Key"));
            // A dynamic resource lets the style follow later changes to the "EntryStyle" resource.
            keyEntry.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            Grid.SetRow(keyEntry, 0);
            Grid.SetColumn(keyEntry, 0);
            Grid.SetColumnSpan(keyEntry, 1);
            // Each entry gets its own behavior instance from CreateUpdateBehavior.
            keyEntry.Behaviors.Add(CreateUpdateBehavior());
            grid.Children.Add(keyEntry);

            var valueEntry = new Entry {
                Placeholder = (string)new TranslateExtension { Text = "MathematicalExpression_Placeholder" }.ProvideValue(null),
                FontSize = 13d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Bold,
                Keyboard = Keyboard.Plain
            };
            valueEntry.SetBinding(Entry.TextProperty, new Binding("Value"));
            valueEntry.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            Grid.SetRow(valueEntry, 1);
            Grid.SetColumn(valueEntry, 0);
            Grid.SetColumnSpan(valueEntry, 1);
            valueEntry.Behaviors.Add(CreateUpdateBehavior());
            grid.Children.Add(valueEntry);

            var moveButtons = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Spacing = 0d
            };
            Grid.SetRow(moveButtons, 0);
            Grid.SetColumn(moveButtons, 1);
            // Spans both rows so the arrows sit beside the name and the expression together.
            Grid.SetRowSpan(moveButtons, 2);
            moveButtons.Children.Add(CreateMoveButton("\u25B2", "BindingContext.MoveUpCommand"));
            moveButtons.Children.Add(CreateMoveButton("\u25BC", "BindingContext.MoveDownCommand"));
            grid.Children.Add(moveButtons);

            var removeButton = new ImageButton {
                Source = ImageSource.FromFile("cp_remove_w.png"),
                BackgroundColor = RowAccentColor,
                CornerRadius = 10,
                HeightRequest = 30d,
                WidthRequest = 25d,
                Aspect = Aspect.AspectFit,
                Padding = new Thickness(3d),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(removeButton, 0);
            Grid.SetColumn(removeButton, 2);
            Grid.SetRowSpan(removeButton, 2);
            // The cell's own BindingContext is the row item, so the command is looked up on the
            // list view's BindingContext instead.
            removeButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.RemoveCommand", source: lstView_Exp));
            // "." binds to the row item itself, telling the command which row to remove.
            removeButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            grid.Children.Add(removeButton);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Raises the view model's UpdateCommand with the row item on every TextChanged, so each
        /// keystroke in either entry triggers it.
        /// </summary>
        private EventToCommandBehavior CreateUpdateBehavior() {
            var behavior = new EventToCommandBehavior { EventName = "TextChanged" };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.UpdateCommand", source: lstView_Exp));
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            return behavior;
        }

        /// <summary>
        /// commandPath is resolved against lstView_Exp, so "BindingContext.MoveUpCommand" reaches
        /// the list's view model. Scale enlarges the drawn button without changing its layout size.
        /// </summary>
        private Button CreateMoveButton(string text, string commandPath) {
            var button = new Button {
                Text = text,
                BackgroundColor = Color.Transparent,
                TextColor = RowAccentColor,
                HeightRequest = 40d,
                WidthRequest = 20d,
                Padding = new Thickness(2d),
                Scale = 1.3,
                Margin = new Thickness(0d, 0d, 0d, 0d),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: lstView_Exp));
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            return button;
        }
    }
}
