/*
 * Builds the cell for the group page's action list in code: a two-row grid with separator lines
 * above an icon and a text value, all bound to the cell's item. Tapping the cell runs
 * ListActionItemTappedCommand from the action list's binding context, with the item as parameter.
 * FindActionList reaches that list by looking up the name lstViewAction in the name scopes of
 * parentValues, so parentValues must be set before LoadDataTemplate runs.
 */
using Xamarin.Forms;
using XamEffects;

namespace ChatPointX.Views {
    
    
    /// <summary>
    /// GroupMainPage
    /// </summary>
    public partial class GroupMainPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible {

        private sealed partial class ActionItemTemplate {
        /// <summary>The elements the template's bindings look through for lstViewAction, nearest first.</summary>
        internal object[] parentValues;

        /// <summary>
        /// Each call builds a new ViewCell, and all bindings except the tap command resolve against
        /// that cell's item.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var grid = new Grid
            {
                ColumnSpacing = 0D,
                RowSpacing = 0D
            };
            grid.SetValue(TouchEffect.ColorProperty, Color.Orange);
            // The source is looked up once, when the cell is built, so the path is read from the
            // found list rather than from the item.
            grid.SetBinding(Commands.TapProperty, new Binding("BindingContext.ListActionItemTappedCommand", source: FindActionList()));
            // The path "." passes the whole bound item to the command.
            grid.SetBinding(Commands.TapParameterProperty, new Binding("."));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Row 0, 6 units high, holds both separator lines, and row 1, 45 units high, holds the
            // content; column 0 is a fixed 40 units for the icon.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

            var middleLine = new StackLayout
            {
                HeightRequest = 1D,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10D, 0D, 0D, 0D)
            };
            // This line is centred in row 0, spans both columns and has no visibility binding.
            Grid.SetRow(middleLine, 0);
            Grid.SetColumnSpan(middleLine, 2);
            middleLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            grid.Children.Add(middleLine);

            var headLine = new StackLayout
            {
                HeightRequest = 1D,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10D, 0D, 0D, 0D)
            };
            Grid.SetRow(headLine, 0);
            Grid.SetColumnSpan(headLine, 2);
            headLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            // The second line sits at the bottom of row 0 and shows only while the item's IsHead
            // is true.
            headLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHead"));
            grid.Children.Add(headLine);

            // A 24-unit square with corner radius 12 draws the button as a circle.
            var iconButton = new ImageButton
            {
                WidthRequest = 24D,
                HeightRequest = 24D,
                CornerRadius = 12,
                Padding = new Thickness(4D),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(iconButton, 1);
            Grid.SetColumn(iconButton, 0);
            iconButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            iconButton.SetBinding(ImageButton.SourceProperty, new Binding("Icon"));
            grid.Children.Add(iconButton);

            var valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(valueLabel, 1);
            Grid.SetColumn(valueLabel, 1);
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
            valueLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
            grid.Children.Add(valueLabel);

            return new ViewCell { View = grid };
        }

        private object FindActionList()
        {
            // Entries are checked nearest first, and the first name scope that knows lstViewAction
            // wins; entries that are not BindableObject are skipped, and null is returned when
            // nothing matches.
            foreach (var parent in parentValues)
            {
                if (parent is BindableObject bindable)
                {
                    var found = global::Xamarin.Forms.Internals.NameScope.GetNameScope(bindable)?.FindByName("lstViewAction");
                    if (found != null)
                        return found;
                }
            }
            return null;
        }
        }
    }
}
